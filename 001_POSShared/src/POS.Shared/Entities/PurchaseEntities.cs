/*
 * Models purchasing. A purchase order owns its lines. A purchase return is tied to a goods receipt
 * note and a supplier, and owns return lines that each point back to one receipt note line. Every
 * line names a product and an optional variant by key, with matching nullable navigation
 * properties. The Lines lists start empty rather than null, so callers can add to them without a
 * null check.
 */
namespace POS.Shared.Entities;

public class PurchaseOrder
{
    public int Id { get; set; }
    public int SupplierId { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();

    public Supplier? Supplier { get; set; }
    public List<PurchaseOrderLine> Lines { get; set; } = new();
}

public class PurchaseOrderLine
{
    public int Id { get; set; }
    public int PurchaseOrderId { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public PurchaseOrder? PurchaseOrder { get; set; }
    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}

public class PurchaseReturn
{
    public int Id { get; set; }
    public int GoodsReceiptNoteId { get; set; }
    public int SupplierId { get; set; }

    public GoodsReceiptNote? GoodsReceiptNote { get; set; }
    public Supplier? Supplier { get; set; }
    public List<PurchaseReturnLine> Lines { get; set; } = new();
}

public class PurchaseReturnLine
{
    public int Id { get; set; }
    public int PurchaseReturnId { get; set; }
    public int GoodsReceiptNoteLineId { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public PurchaseReturn? PurchaseReturn { get; set; }
    public GoodsReceiptNoteLine? GoodsReceiptNoteLine { get; set; }
    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}

public class Supplier
{
    public int Id { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
}
