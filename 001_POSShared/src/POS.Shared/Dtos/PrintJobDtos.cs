namespace POS.Shared.Dtos;

public class PrintJobClaimRequestDto
{
    public string BridgeName { get; set; } = string.Empty;
}

public class PrintJobPurgeResultDto
{
    public int Deleted { get; set; }
}

public class PrintJobRetentionSettingsDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public int PrintedRetentionHours { get; set; } = 24;
    public int FailedRetentionDays { get; set; } = 7;
    public int MaxRows { get; set; } = 5000;
    public bool AutoCleanupEnabled { get; set; } = true;
    public DateTime UpdatedAt { get; set; }
}
