/*
 * Subscription data for a client tenant: a read model with plan, billing period, limits, current
 * usage and two computed status helpers, plus a change payload for setting the same terms. Both
 * computed properties read DateTime.UtcNow, so their value shifts with the clock and is never
 * stored.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class TenantSubscriptionDto
{
    public int Id { get; set; }
    public int ClientTenantId { get; set; }
    public string ClientCode { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public string PlanCode { get; set; } = string.Empty;
    public string PlanName { get; set; } = string.Empty;
    public string Status { get; set; } = "Trial";
    public string BillingCycle { get; set; } = "Trial";
    public string Currency { get; set; } = "INR";
    public decimal? Amount { get; set; }
    public DateTime StartsAt { get; set; }
    public DateTime? EndsAt { get; set; }
    public DateTime? GraceEndsAt { get; set; }
    public bool AutoRenew { get; set; }
    public bool CancelAtPeriodEnd { get; set; }
    public DateTime? CancelledAt { get; set; }
    public string CancellationReason { get; set; } = string.Empty;
    public int MaxOutlets { get; set; }
    public int MaxUsers { get; set; }
    public int MaxDevicesPerOutlet { get; set; }
    public int OutletCount { get; set; }
    public int UserCount { get; set; }
    public int RegisteredDeviceCount { get; set; }
    public string ExternalReference { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
    public List<SubscriptionFeatureDto> Features { get; set; } = [];
    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = [];
    /// <summary>
    /// Whole days until EndsAt, rounded up and never below zero; null when there is no end date.
    /// For example, 2.1 days left gives 3 and a past end gives 0. An Unspecified EndsAt is treated
    /// as local time by ToUniversalTime.
    /// </summary>
    public int? DaysRemaining =>
        EndsAt is null
            ? null
            : Math.Max(0, (int)Math.Ceiling((EndsAt.Value.ToUniversalTime() - DateTime.UtcNow).TotalDays));
    /// <summary>
    /// True for Trial or Active regardless of dates; GracePeriod or PastDue stay true until
    /// GraceEndsAt passes, or indefinitely when it is null; any other status gives false. The
    /// string matches are case-sensitive.
    /// </summary>
    public bool IsOperational =>
        Status is "Trial" or "Active" ||
        (Status is "GracePeriod" or "PastDue" &&
         (GraceEndsAt is null || GraceEndsAt.Value.ToUniversalTime() >= DateTime.UtcNow));
}

/// <summary>
/// Change payload with nullable dates and limits, unlike the read model, where they are required.
/// </summary>
public class SubscriptionChangeDto
{
    public int ClientTenantId { get; set; }
    /// <summary>
    /// PlanCode defaults to upper-case "TRIAL" while Status uses "Trial", the spelling
    /// IsOperational matches.
    /// </summary>
    public string PlanCode { get; set; } = "TRIAL";
    public string Status { get; set; } = "Trial";
    public string BillingCycle { get; set; } = "Trial";
    public string Currency { get; set; } = "INR";
    public decimal? Amount { get; set; }
    public DateTime? StartsAt { get; set; }
    public DateTime? EndsAt { get; set; }
    public DateTime? GraceEndsAt { get; set; }
    public bool AutoRenew { get; set; }
    public bool CancelAtPeriodEnd { get; set; }
    public int? MaxOutlets { get; set; }
    public int? MaxUsers { get; set; }
    public int? MaxDevicesPerOutlet { get; set; }
    public List<SubscriptionAppEntitlementDto> AppEntitlements { get; set; } = [];
    public string Reason { get; set; } = string.Empty;
    public string ExternalReference { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}
