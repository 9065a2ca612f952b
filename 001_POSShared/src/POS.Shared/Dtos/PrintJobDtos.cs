/*
 * Plain data shapes for print-job traffic, with no behaviour of their own: a claim request and a
 * status update that each carry a bridge name, a purge result reporting a deleted count, retention
 * settings with an optional outlet, the job record itself, and a bridge heartbeat. String members
 * start as empty strings and list members as empty lists, so a freshly built instance holds no
 * null in them unless a caller or deserializer sets one.
 */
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
    /// <summary>
    /// A null outlet id is allowed here, on the job and on the heartbeat, so code reading it must
    /// handle the no-outlet case.
    /// </summary>
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    /// <summary>
    /// A new settings object starts at 24 printed hours, 7 failed days, 5000 rows and cleanup
    /// enabled; these are initializer values only, with no range attribute, so zero or negative
    /// values pass through this type unchanged.
    /// </summary>
    public int PrintedRetentionHours { get; set; } = 24;
    public int FailedRetentionDays { get; set; } = 7;
    public int MaxRows { get; set; } = 5000;
    public bool AutoCleanupEnabled { get; set; } = true;
    public DateTime UpdatedAt { get; set; }
}

public class PrintJobDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public int? PrintRouteId { get; set; }
    public string PrintType { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public string CounterName { get; set; } = string.Empty;
    public string TextContent { get; set; } = string.Empty;
    public string HtmlContent { get; set; } = string.Empty;
    public string DispatchTarget { get; set; } = string.Empty;
    /// <summary>
    /// Copies starts at 1 rather than the int default of 0.
    /// </summary>
    public int Copies { get; set; } = 1;
    public string Status { get; set; } = string.Empty;
    public string ClaimedBy { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class PrintJobStatusUpdateDto
{
    public string Status { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string BridgeName { get; set; } = string.Empty;
}

public class PrintBridgeHeartbeatDto
{
    public int? OutletId { get; set; }
    public string BridgeName { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = string.Empty;
    public string Mode { get; set; } = string.Empty;
    public int PollSeconds { get; set; }
    public List<string> LocalPrinters { get; set; } = new();
    public List<string> AllowedTargets { get; set; } = new();
    public string DefaultPrinterName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public int? CurrentJobId { get; set; }
    public string LastError { get; set; } = string.Empty;
    public string CurrentTarget { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
