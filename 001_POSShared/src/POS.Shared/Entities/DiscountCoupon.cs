namespace POS.Shared.Entities;

/// <summary>
/// A discount coupon definition: the discount type and value with caps, scoping by tenant, outlet,
/// customer, category and product, active days and times, redemption limits, and approval
/// thresholds, with navigation properties to the related entities.
/// </summary>
public class DiscountCoupon
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    /// <summary>
    /// The single nullable OutletId and the comma-separated OutletIdsCsv are both kept; the CSV
    /// defaults to empty.
    /// </summary>
    public string OutletIdsCsv { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DiscountType { get; set; } = "Amount";
    public decimal Value { get; set; }
    public decimal? MaximumDiscount { get; set; }
    public decimal MinimumSubtotal { get; set; }
    /// <summary>
    /// MaxRedemptions being null means no limit is stored, while RedeemedCount is a separate
    /// counter that starts at zero.
    /// </summary>
    public int? MaxRedemptions { get; set; }
    public int RedeemedCount { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public int? ProductId { get; set; }
    public bool FirstOrderOnly { get; set; }
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
    public bool SingleUsePerCustomer { get; set; }
    public int? MaxRedemptionsPerCustomer { get; set; }
    public decimal? ApprovalThresholdAmount { get; set; }
    public decimal? ApprovalThresholdPercent { get; set; }
    /// <summary>
    /// StartsAt, CreatedAt and UpdatedAt take DateTime.UtcNow at construction, so a new coupon
    /// starts at once unless overwritten; ExpiresAt is null by default.
    /// </summary>
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    public Outlet? Outlet { get; set; }
    public Customer? Customer { get; set; }
    public Category? Category { get; set; }
    public Product? Product { get; set; }
}
