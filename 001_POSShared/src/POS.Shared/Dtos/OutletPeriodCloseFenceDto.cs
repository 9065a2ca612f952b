namespace POS.Shared.Dtos;

/// <summary>
/// The device's exact source fence when it closed accounting. Apply only
/// legacy/feature rows at or below those same pair checkpoints; the close row
/// itself crossed in the same validated upload and cannot be its own authority.
/// </summary>
public sealed record OutletPeriodCloseFenceDto(
    Guid CloseOperationId,
    long LegacyCheckpoint,
    long FeatureCheckpoint);
