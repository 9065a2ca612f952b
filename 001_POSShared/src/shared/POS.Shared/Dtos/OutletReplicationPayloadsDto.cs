/*
 * Declares plain data shapes with no behavior. A replication batch groups ordered table changes,
 * each holding optional before and after JSON, and a receipt acknowledges it with the batch id and
 * a sequence. A feature snapshot pairs per-hub checkpoints with serialized table rows. Two mutable
 * classes hold a stock adjustment and a recurring rule row.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public sealed record OutletReplicationChange(
    long Sequence,
    string Table,
    string SchemaHash,
    string? BeforeJson,
    string? AfterJson);

/// <summary>
/// Record equality compares Changes by list reference, so two batches with identical change
/// contents but separate lists are not equal.
/// </summary>
public sealed record OutletReplicationBatch(
    Guid Id,
    long PreviousSequence,
    long LastSequence,
    List<OutletReplicationChange> Changes);

public sealed record OutletReplicationReceipt(Guid BatchId, long LastSequence);

public sealed record OutletFeatureTableSnapshot(
    string Table,
    string SchemaHash,
    string RowsJson,
    string ContentHash);

public sealed record OutletFeatureCheckpoint(string HubId, long Sequence);

public sealed record OutletFeatureSnapshot(
    int Version,
    int ClientTenantId,
    int OutletId,
    List<OutletFeatureCheckpoint> Checkpoints,
    List<OutletFeatureTableSnapshot> Tables);

public sealed class OutletStockAdjustmentSnapshotDto
{
    public Guid OperationId { get; set; }
    public int EffectsVersion { get; set; }
    public int BeforeQuantity { get; set; }
    public int AfterQuantity { get; set; }
    public int ReservedQuantity { get; set; }
    /// <summary>
    /// The null-forgiving default leaves Units null at runtime until a caller or deserializer
    /// assigns it.
    /// </summary>
    public OutletStockUnitSelection Units { get; set; } = null!;
    public List<OutletStockUnitChange> UnitChanges { get; set; } = [];
    public StockMovement Movement { get; set; } = new();
}

public sealed class OutletRecurringRuleRow
{
    public Guid SyncId { get; set; }
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal Amount { get; set; }
    public string PaymentAccountCode { get; set; } = "";
    public string ExpenseAccountCode { get; set; } = "";
    public string Frequency { get; set; } = "";
    public DateTime NextRunDate { get; set; }
    public DateTime? EndDate { get; set; }
    public string PartyName { get; set; } = "";
    public bool AutoPost { get; set; }
    public bool IsActive { get; set; }
    public string Note { get; set; } = "";
    public DateTime? LastPostedAt { get; set; }
    public DateTime? LastAttemptAt { get; set; }
    public int FailureCount { get; set; }
    public string LastError { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
