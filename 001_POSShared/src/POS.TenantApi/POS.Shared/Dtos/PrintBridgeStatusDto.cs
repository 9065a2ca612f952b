/*
 * Describes print bridges and print jobs. A status record reports one bridge's machine, printers,
 * current job and timing. A job request carries one print's content and routing hints. The result
 * tells the caller whether the job was accepted, where it went and whether the browser must print
 * it instead.
 */
namespace POS.Shared.Dtos;

public class PrintBridgeStatusDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string BridgeName { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = string.Empty;
    public string Mode { get; set; } = string.Empty;
    public int PollSeconds { get; set; }
    public bool IsOnline { get; set; }
    public List<string> LocalPrinters { get; set; } = new();
    public List<string> AllowedTargets { get; set; } = new();
    public string DefaultPrinterName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public int? CurrentJobId { get; set; }
    public string LastError { get; set; } = string.Empty;
    public string CurrentTarget { get; set; } = string.Empty;
    public string LoggedInUserName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public DateTime LastSeenAt { get; set; }
    public DateTime? StoppedAt { get; set; }
    /// <summary>
    /// Kept as a separate field beside LastSeenAt rather than computed from it here.
    /// </summary>
    public int LastSeenAgeSeconds { get; set; }
}

public class PrintJobRequestDto
{
    public int? OutletId { get; set; }
    public string PrintType { get; set; } = "Receipt";
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// HTML and plain-text forms travel side by side, both starting empty.
    /// </summary>
    public string HtmlContent { get; set; } = string.Empty;
    public string TextContent { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = string.Empty;
    public string CounterName { get; set; } = string.Empty;
    public string IdempotencyKey { get; set; } = string.Empty;
    /// <summary>
    /// Category IDs start as an empty list.
    /// </summary>
    public List<int> CategoryIds { get; set; } = new();
}

public class PrintJobResultDto
{
    public int PrintJobId { get; set; }
    /// <summary>
    /// Defaults describe a pending, not yet accepted, single-copy job on an online bridge.
    /// </summary>
    public string ExecutionMode { get; set; } = "PrintBridge";
    public bool IsBridgeOnline { get; set; } = true;
    public bool IsAccepted { get; set; }
    public string Status { get; set; } = "Pending";
    public string Message { get; set; } = string.Empty;
    public string BridgeStatusMessage { get; set; } = string.Empty;
    /// <summary>
    /// Marks the case where the browser must print instead of the bridge.
    /// </summary>
    public bool RequiresBrowserPrint { get; set; }
    public string DispatchTarget { get; set; } = string.Empty;
    public int Copies { get; set; } = 1;
    public DateTime QueuedAt { get; set; }
    public PrintRouteDto? Route { get; set; }
}
