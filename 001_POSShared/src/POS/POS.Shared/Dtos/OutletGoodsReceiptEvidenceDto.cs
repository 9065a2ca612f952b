/*
 * Holds a goods receipt as a before/after snapshot. The receipt, its lines, the supplier sync id
 * and the payment account code each appear twice, and the Before forms may be null or empty. Price
 * changes, stock movements, serials, batches and an optional purchase order snapshot travel with
 * it, and each serial and batch row is tied to a product and an optional variant.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public sealed class OutletGoodsReceiptSnapshotDto
{
    public GoodsReceiptNote? Before { get; set; }
    public GoodsReceiptNote Receipt { get; set; } = new();
    public List<GoodsReceiptNoteLine> BeforeLines { get; set; } = new();
    public List<GoodsReceiptNoteLine> Lines { get; set; } = new();
    public Guid SupplierSyncId { get; set; }
    public Guid? BeforeSupplierSyncId { get; set; }
    public string? PaymentAccountCode { get; set; }
    public string? BeforePaymentAccountCode { get; set; }
    public OutletPurchaseOrderSnapshotDto? PurchaseOrder { get; set; }
    public List<OutletReceiptPriceChange> Prices { get; set; } = new();
    public List<StockMovement> StockMovements { get; set; } = new();
    public List<OutletReceiptSerial> Serials { get; set; } = new();
    public List<OutletReceiptBatch> Batches { get; set; } = new();
    /// <summary>
    /// Keys are Guids, unlike the int product ids used by the price, serial and batch rows.
    /// </summary>
    public Dictionary<Guid, string> TrackingModes { get; set; } = new();
}

/// <summary>
/// Each row holds both the old and new cost and price for one product id and optional variant id,
/// so a change can be read off without the receipt lines.
/// </summary>
public sealed record OutletReceiptPriceChange(
    int ProductId,
    int? ProductVariantId,
    decimal BeforeCost,
    decimal BeforePrice,
    decimal Cost,
    decimal Price);

public sealed class OutletReceiptSerial
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string SerialNumber { get; set; } = "";
    public string Imei2 { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public sealed class OutletReceiptBatch
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string BatchNumber { get; set; } = "";
    public DateTime? ManufacturedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public int Quantity { get; set; }
    public int ReservedQuantity { get; set; }
    public decimal UnitCost { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
