using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public sealed class OutletPurchaseOrderSnapshotDto
{
    /// <summary>
    /// Previous local device state for an amend. The outlet keeps its own local
    /// receipt/stock fence and applies this immutable before/after document only
    /// through the transaction-guarded purchase_order_amend operation.
    /// </summary>
    public PurchaseOrder? Before { get; set; }

    /// <summary>
    /// Immutable document image that originated on a device. The outlet
    /// allocates its own local ID and stores <see cref="Order"/>.SyncUuid as
    /// the distributed identity.
    /// </summary>
    public PurchaseOrder Order { get; set; } = new();
    public List<PurchaseOrderLine> Lines { get; set; } = [];

    /// <summary>
    /// Original normalized supplier UUID corresponding to
    /// <see cref="Order"/>.SupplierId. It is empty for a one-device supplier
    /// with no reviewed contact, and must never be translated through a
    /// foreign local supplier primary key.
    /// </summary>
    public Guid SupplierSyncId { get; set; }
    public static OutletPurchaseOrderSnapshotDto Capture(
        PurchaseOrder order,
        PurchaseOrder? before,
        Guid supplierSyncId) => new()
        {
            Before = before is null ? null : OutletSnapshotScalars.Copy(before),
            Order = OutletSnapshotScalars.Copy(order),
            SupplierSyncId = supplierSyncId,
            Lines = order.Lines.Select(OutletSnapshotScalars.Copy).ToList(),
        };
}
