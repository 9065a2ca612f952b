/*
 * Describes the platform-wide fleet view and maintenance scheduling. The dashboard holds
 * fleet-wide counts and a list of tenants, each with its own hub counts, hubs and app
 * entitlements. Maintenance comes in two shapes: a status shape that adds active, warning and
 * countdown fields, and an update shape holding only the settable schedule and message.
 */
namespace POS.Shared.Dtos;

public sealed class PlatformFleetDashboardDto
{
    public DateTime GeneratedAtUtc { get; set; }
    public string CurrentHubVersion { get; set; } = string.Empty;
    public int TenantCount { get; set; }
    public int ActiveTenantCount { get; set; }
    public int HubCount { get; set; }
    public int OnlineHubCount { get; set; }
    public int AttentionHubCount { get; set; }
    public int OutdatedHubCount { get; set; }
    /// <summary>
    /// These two totals are long while the other counts are int.
    /// </summary>
    public long PendingUploadCount { get; set; }
    public long FailedOperationCount { get; set; }
    public int RegisteredAppCount { get; set; }
    public int OnlineAppCount { get; set; }
    public List<PlatformFleetTenantDto> Tenants { get; set; } = new();
}

public sealed class PlatformFleetTenantDto
{
    public int ClientTenantId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ClientCode { get; set; } = string.Empty;
    public string BusinessProfileCode { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public string SubscriptionStatus { get; set; } = string.Empty;
    public string SubscriptionPlanName { get; set; } = string.Empty;
    public int OutletCount { get; set; }
    public int HubCount { get; set; }
    public int OnlineHubCount { get; set; }
    public int AttentionHubCount { get; set; }
    public int OutdatedHubCount { get; set; }
    public List<PlatformFleetHubDto> Hubs { get; set; } = new();
    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = new();
}

public sealed class PlatformMaintenanceStatusDto
{
    public bool IsEnabled { get; set; }
    public bool IsScheduled { get; set; }
    public bool IsActive { get; set; }
    public bool IsWarningActive { get; set; }
    public DateTime? StartsAtUtc { get; set; }
    public DateTime? EndsAtUtc { get; set; }
    public DateTime? WarningStartsAtUtc { get; set; }
    /// <summary>
    /// Defaults to 60 minutes here and in the update shape.
    /// </summary>
    public int AdvanceNoticeMinutes { get; set; } = 60;
    /// <summary>
    /// Schedule entries carry a time-zone name, defaulting to Asia/Kolkata, while the start and end
    /// fields are named as UTC.
    /// </summary>
    public string ScheduleTimeZone { get; set; } = "Asia/Kolkata";
    public string Message { get; set; } = "GaldaNo will be temporarily unavailable while scheduled maintenance is completed.";
    public bool NotifyImmediately { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    /// <summary>
    /// Whole-second countdowns held as long; nothing here computes them, so they hold whatever the
    /// sender set.
    /// </summary>
    public long SecondsUntilStart { get; set; }
    public long SecondsUntilEnd { get; set; }
    public bool ShouldNotify { get; set; }
}

/// <summary>
/// Unlike the status shape, Message defaults to empty and there are no derived flags, countdowns or
/// update time.
/// </summary>
public sealed class PlatformMaintenanceUpdateDto
{
    public bool IsEnabled { get; set; }
    public DateTime? StartsAtUtc { get; set; }
    public DateTime? EndsAtUtc { get; set; }
    public int AdvanceNoticeMinutes { get; set; } = 60;
    public string ScheduleTimeZone { get; set; } = "Asia/Kolkata";
    public string Message { get; set; } = string.Empty;
    public bool NotifyImmediately { get; set; }
}
