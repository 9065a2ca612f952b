/*
 * Shapes a bill preview. The header model carries outlet, customer, service and payment labels, a
 * timestamp, counts, money totals and a GST flag. It owns a list of item models, and each item
 * holds a name, note, source, quantity, unit price, tax rate, tax amount and line total. All
 * strings and the item list default to empty, so a new preview renders without null checks. The
 * brand name is the only property with a non-empty default.
 */
namespace POS.Shared.Models;

public class CurrentBillPreviewModel
{
    public string BrandName { get; set; } = "Galdano";
    public string OutletName { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string CounterName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public DateTime PreviewedAt { get; set; }
    public int ItemCount { get; set; }
    public int LineCount { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal GrandTotal { get; set; }
    public decimal AmountPaid { get; set; }
    public decimal BalanceDue { get; set; }
    public bool GstEnabled { get; set; }
    public List<CurrentBillPreviewItemModel> Items { get; set; } = new();
}

public class CurrentBillPreviewItemModel
{
    public string Name { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
}
