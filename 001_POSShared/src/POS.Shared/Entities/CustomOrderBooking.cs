/*
 * Two record shapes for public custom ordering. CustomOrderBookingChannel holds one tenant
 * outlet's ordering rules, delivery pricing inputs, setup-readiness flags, photo limits and
 * JSON-encoded catalogues. CustomOrderPublicSubmission stores one incoming request against a
 * channel through BookingChannelId, keeping the raw payload as JSON alongside a request hash, a
 * status and an optional import time.
 */
namespace POS.Shared.Entities;

public sealed class CustomOrderBookingChannel
{
    /// <summary>
    /// No default is assigned, so a new channel's Id is Guid.Empty until the caller sets it, unlike
    /// a submission's Id.
    /// </summary>
    public Guid Id { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string DisplayName { get; set; } = "GaldaNo Custom Order Studio";
    public bool IsActive { get; set; } = true;
    public int MinimumLeadHours { get; set; } = 48;
    public decimal MinimumAdvancePercent { get; set; } = 50;
    public int DailyCapacity { get; set; } = 12;
    public bool AllowPickup { get; set; } = true;
    public bool AllowHomeDelivery { get; set; } = true;
    public decimal FreeDeliveryRadiusKm { get; set; }
    public decimal DeliveryFeePerKm { get; set; }
    public bool ProofApprovalRequired { get; set; } = true;
    /// <summary>
    /// All seven readiness flags default to false, so a new channel starts with every setup step
    /// unmarked.
    /// </summary>
    public bool BrandProfileReady { get; set; }
    public bool OrderingRulesReady { get; set; }
    public bool DeliveryReady { get; set; }
    public bool PaymentsReady { get; set; }
    public bool TeamPermissionsReady { get; set; }
    public bool NotificationsReady { get; set; }
    public bool TestOrderReady { get; set; }
    public int? DefaultProductId { get; set; }
    public int? DefaultTaxRuleId { get; set; }
    /// <summary>
    /// The JSON defaults are valid empty documents: an array for flavours, weights and cake sizes,
    /// and an object for flavour prices.
    /// </summary>
    public string FlavoursJson         { get; set; } = "[]";
    public string FlavourPricesJson    { get; set; } = "{}";
    public string WeightPricesJson     { get; set; } = "[]";
    public int PhotoRetentionHours { get; set; } = 24;
    public int MaxPhotos { get; set; } = 4;
    public int MaxOriginalPhotoMb { get; set; } = 3;
    public string CakeSizesJson { get; set; } = "[]";
    public DateTime UpdatedAtUtc { get; set; }
}

public sealed class CustomOrderPublicSubmission
{
    /// <summary>
    /// Each new submission gets a fresh random Guid when it is constructed.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid BookingChannelId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string RequestHash { get; set; } = string.Empty;
    public string PayloadJson { get; set; } = "{}";
    /// <summary>
    /// Status starts as "New" and ImportedAtUtc stays null until something sets it.
    /// </summary>
    public string Status { get; set; } = "New";
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? ImportedAtUtc { get; set; }
}
