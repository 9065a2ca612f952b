using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// Durable command fact for a jobsheet-prefix change. Using the outlet fact
/// fence keeps its effective time exact across new and recovered devices,
/// including after branch-wide compaction makes an older source hub unavailable.
/// </summary>
public sealed record OutletJobsheetSeriesSnapshotDto(
    JobsheetSeriesSettings Before,
    JobsheetSeriesSettings After);
