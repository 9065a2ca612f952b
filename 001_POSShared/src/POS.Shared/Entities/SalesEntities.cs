/*
 * Defines sales records: table orders with their items, parked bills with their items, and invoice
 * items and payments linked to an invoice by key. It also holds customers and two shift records
 * that carry only an Id. Each item class names a product and an optional variant. ParkedBill is
 * keyed by a Guid, so its items carry a Guid foreign key, while the other keys are integers. Item
 * lists start empty, not null, on construction.
 */
namespace POS.Shared.Entities;

public class TableOrder
{
    public int Id { get; set; }
    public int DiningTableId { get; set; }

    public DiningTable? DiningTable { get; set; }
    public List<TableOrderItem> Items { get; set; } = new();
}

public class TableOrderItem
{
    public int Id { get; set; }
    public int TableOrderId { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public TableOrder? TableOrder { get; set; }
    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}

public class ParkedBill
{
    public Guid Id { get; set; }

    public List<ParkedBillItem> Items { get; set; } = new();
}

public class ParkedBillItem
{
    public int Id { get; set; }
    public Guid ParkedBillId { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public ParkedBill? ParkedBill { get; set; }
    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}

public class Payment
{
    public int Id { get; set; }
    public int InvoiceId { get; set; }

    public Invoice? Invoice { get; set; }
}

public class InvoiceItem
{
    public int Id { get; set; }
    public int InvoiceId { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public Invoice? Invoice { get; set; }
    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}

public class Customer
{
    public int Id { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
}

public class ShiftSession
{
    public int Id { get; set; }
}

public class OutletShiftTemplate
{
    public int Id { get; set; }
}
