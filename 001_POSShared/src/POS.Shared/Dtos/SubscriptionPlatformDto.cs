/*
 * Plan definitions for the subscription catalogue, and the catalogue that groups plans with their
 * features. Plans carry pricing, limits, display settings and the feature codes they include.
 */
namespace POS.Shared.Dtos;

public class SubscriptionPlanDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Each period price is nullable, so a plan can leave any of them unpriced.
    /// </summary>
    public decimal? MonthlyPrice { get; set; }
    public decimal? QuarterlyPrice { get; set; }
    public decimal? AnnualPrice { get; set; }
    public string Currency { get; set; } = "INR";
    public int MaxOutlets { get; set; }
    public int MaxUsers { get; set; }
    public int MaxDevicesPerOutlet { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// `IsPublished` defaults to true while `IsActive` defaults to false, so a new plan is
    /// published but inactive.
    /// </summary>
    public bool IsPublished { get; set; } = true;
    public bool IsFeatured { get; set; }
    public bool IsCustomQuote { get; set; }
    public int DisplayOrder { get; set; }
    public string BadgeText { get; set; } = string.Empty;
    public string OfferText { get; set; } = string.Empty;
    public string CallToActionText { get; set; } = "Select plan";
    public string AccentTheme { get; set; } = "teal";
    public List<string> IncludedFeatureCodes { get; set; } = new();
}

public sealed class SubscriptionPlanCatalogDto
{
    public List<SubscriptionPlanDto> Plans { get; set; } = new();
    public List<SubscriptionCatalogFeatureDto> Features { get; set; } = new();
}
