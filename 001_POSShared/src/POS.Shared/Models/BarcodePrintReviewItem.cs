/*
 * Carries one barcode label row for review before printing: label, product, barcode, selling price
 * and a quantity.
 */
namespace POS.Shared.Models;

public class BarcodePrintReviewItem
{
    public string LabelName { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public decimal SellingPrice { get; set; }
    public int Quantity { get; set; }
}
