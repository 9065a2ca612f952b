namespace POS.Shared.Dtos;

/// <summary>
/// The non-device-local value replayed between the two monotonic facts in a
/// clean-recovery marker's adjacent pair. Stable business values, never generated
/// local counters or physical ordering, are what cross this boundary.
/// </summary>
public sealed record OutletRecoveryCheckpointDto(
    long LegacySequence,
    Guid? LegacyOperationId,
    string? LegacyPayloadHash,
    long ReplicationSequence,
    Guid? ReplicationBatchId);
