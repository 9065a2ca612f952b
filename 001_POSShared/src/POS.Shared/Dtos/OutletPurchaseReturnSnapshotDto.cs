using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// Complete historical return document. The outlet allocates its own local return
/// id, repairs only the matching receipt/supplier foreign keys (by authored sync
/// identity and imported lines), and preserves immutable document values.
/// GoodsReceiptSyncId is stored as a Guid (never a local GR primary key);
/// receipt-line keys are the device receipt line Id for which the lines originated.
/// </summary>
public sealed class OutletPurchaseReturnSnapshotDto
{
    public PurchaseReturn Return { get; set; } = new();
    public Guid GoodsReceiptSyncId { get; set; }
    public Dictionary<int, Guid> ReceiptLineSyncIds { get; set; } = [];
    public List<PurchaseReturnLine> Lines { get; set; } = [];
    public List<StockMovement> StockMovements { get; set; } = [];
}
