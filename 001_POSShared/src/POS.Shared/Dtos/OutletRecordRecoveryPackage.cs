namespace POS.Shared.Dtos;

/// <summary>
/// Provider-owned record projection for an outlet whose monotonic fact stream
/// no longer contains its first durable sequence. The tenant check and stable key
/// allow another device with an original fact to continue upgrading the pair.
/// </summary>
public sealed class OutletRecordRecoveryPackage
{
    public int Version { get; set; } = 1;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = "";
    public long LegacySequence { get; set; }
    public long ReplicationSequence { get; set; }
    public DateTime CapturedAtUtc { get; set; }
    public List<OutletBootstrapTableDto> Tables { get; set; } = [];
}

public sealed class OutletRecordRecoveryAssessment
{
    public Dictionary<string, int> MissingStableRecords { get; set; } = [];
    public List<string> Conflicts { get; set; } = [];
    public List<string> RequiresAggregateContract { get; set; } = [];
}

public sealed class OutletRecordRecoveryResult
{
    public int AdvancedCounters { get; set; }
    public Dictionary<string, int> Updated { get; set; } = [];
    public Dictionary<string, int> Inserted { get; set; } = [];
    public List<string> Conflicts { get; set; } = [];
}
