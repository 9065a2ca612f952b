/*
 * Carries an outlet's reconciliation checkpoint (two sequence positions, named digest strings,
 * pending-work flag) and the status, check time and differences reported against it.
 */
namespace POS.Shared.Dtos;

public sealed class OutletReconciliationSnapshot
{
    /// <summary>
    /// New snapshots start at 3; a deserialized payload without this field keeps 3.
    /// </summary>
    public int Version { get; set; } = 3;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public long LegacySequence { get; set; }
    public long ReplicationSequence { get; set; }
    public Dictionary<string, string> Digests { get; set; } = [];
    public bool HasPendingWork { get; set; }
    public DateTime CapturedAtUtc { get; set; }
}

public sealed record OutletReconciliationResult(
    string Status,
    DateTime CheckedAtUtc,
    string[] Differences);
