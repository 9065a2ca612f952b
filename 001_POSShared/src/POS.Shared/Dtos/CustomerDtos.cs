/*
 * Data shapes for customer records, the customer portal and link access, repair estimate replies,
 * custom orders and jobsheet print settings. Most are mutable classes whose strings default to
 * empty, so a JSON payload that omits a field leaves an empty string rather than null. The
 * positional records instead need every value at construction and compare by value. The only
 * behaviour is CustomerPortalSettingsDto.IsLive, which decides whether a promotion is live at a
 * given instant.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Holds every field of CustomerUpsertDto plus loyalty points, total spend, last purchase time and
/// invoice count. Copying a read record into an edit model therefore drops those four figures.
/// </summary>
public class CustomerDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string AlternatePhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string CustomerCode { get; set; } = string.Empty;
    public string CustomerType { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string VehicleNumber { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public string Pan { get; set; } = string.Empty;
    public string GstRegistrationType { get; set; } = string.Empty;
    public string BillingAddressLine2 { get; set; } = string.Empty;
    public string BillingCity { get; set; } = string.Empty;
    public string BillingState { get; set; } = string.Empty;
    public string BillingPostalCode { get; set; } = string.Empty;
    public string BillingCountry { get; set; } = string.Empty;
    public string ShippingAddress { get; set; } = string.Empty;
    public string ShippingCity { get; set; } = string.Empty;
    public string ShippingState { get; set; } = string.Empty;
    public string ShippingPostalCode { get; set; } = string.Empty;
    public string ShippingCountry { get; set; } = string.Empty;
    /// <summary>
    /// Credit terms: whole days as an int and the limit as a decimal, so amounts keep exact
    /// fractions.
    /// </summary>
    public int CreditDays { get; set; }
    public decimal CreditLimit { get; set; }
    public string BankAccountHolderName { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string BankBranch { get; set; } = string.Empty;
    public string BankAccountNumber { get; set; } = string.Empty;
    public string BankAccountType { get; set; } = string.Empty;
    public string BankIfscCode { get; set; } = string.Empty;
    public string UpiId { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an unset date stays null instead of DateTime.MinValue.
    /// </summary>
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    public bool IsActive { get; set; } = true;
    public int LoyaltyPoints { get; set; }
    public decimal TotalSpend { get; set; }
    public DateTime? LastPurchaseAt { get; set; }
    public int InvoiceCount { get; set; }
}

/// <summary>
/// Write shape for creating or editing a customer. Its field names match CustomerDto, so values map
/// across one to one by name.
/// </summary>
public class CustomerUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string AlternatePhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string CustomerCode { get; set; } = string.Empty;
    public string CustomerType { get; set; } = string.Empty;
    public string ContactPerson { get; set; } = string.Empty;
    public string VehicleNumber { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public string PlaceOfSupply { get; set; } = string.Empty;
    public string Pan { get; set; } = string.Empty;
    public string GstRegistrationType { get; set; } = string.Empty;
    public string BillingAddressLine2 { get; set; } = string.Empty;
    public string BillingCity { get; set; } = string.Empty;
    public string BillingState { get; set; } = string.Empty;
    public string BillingPostalCode { get; set; } = string.Empty;
    public string BillingCountry { get; set; } = string.Empty;
    public string ShippingAddress { get; set; } = string.Empty;
    public string ShippingCity { get; set; } = string.Empty;
    public string ShippingState { get; set; } = string.Empty;
    public string ShippingPostalCode { get; set; } = string.Empty;
    public string ShippingCountry { get; set; } = string.Empty;
    public int CreditDays { get; set; }
    public decimal CreditLimit { get; set; }
    public string BankAccountHolderName { get; set; } = string.Empty;
    public string BankName { get; set; } = string.Empty;
    public string BankBranch { get; set; } = string.Empty;
    public string BankAccountNumber { get; set; } = string.Empty;
    public string BankAccountType { get; set; } = string.Empty;
    public string BankIfscCode { get; set; } = string.Empty;
    public string UpiId { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public DateTime? DateOfBirth { get; set; }
    public DateTime? AnniversaryDate { get; set; }
    /// <summary>
    /// New customers start active unless the caller clears this flag.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Portal branding, contact links and promotion settings. UseOutletOverride is a plain flag here,
/// and this class does no merging with other settings.
/// </summary>
public class CustomerPortalSettingsDto
{
    public bool UseOutletOverride { get; set; }
    public int RepairLinkExpiryHours { get; set; }
    public bool PromotionsEnabled { get; set; }
    public string LogoUrl { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Whatsapp { get; set; } = string.Empty;
    public string DirectionsUrl { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string OpeningHours { get; set; } = string.Empty;
    public string CollectionInstructions { get; set; } = string.Empty;
    public string WarrantyTerms { get; set; } = string.Empty;
    public string CareInstructions { get; set; } = string.Empty;
    public string PromotionTitle { get; set; } = string.Empty;
    public string PromotionDescription { get; set; } = string.Empty;
    public string PromotionImageUrl { get; set; } = string.Empty;
    public string ShoppingUrl { get; set; } = string.Empty;
    public string AndroidUrl { get; set; } = string.Empty;
    public string IosUrl { get; set; } = string.Empty;
    /// <summary>
    /// Compared directly with the utcNow passed to IsLive, so both must be in UTC; DateTime
    /// comparison ignores Kind.
    /// </summary>
    public DateTime? StartsAtUtc { get; set; }
    public DateTime? EndsAtUtc { get; set; }

    /// <summary>
    /// Live only when enabled and utcNow falls in the window [StartsAtUtc, EndsAtUtc), where a
    /// missing bound is open. With a start of 09:00 and an end of 17:00, it is live at 09:00 and at
    /// 16:59 but not at 17:00. With PromotionsEnabled false it is never live.
    /// </summary>
    public bool IsLive(DateTime utcNow) =>
        PromotionsEnabled
        && (StartsAtUtc is null || StartsAtUtc <= utcNow)
        && (EndsAtUtc is null || utcNow < EndsAtUtc);
}

/// <summary>
/// Landing data for a customer link: title, status, shop name, the embedded portal settings
/// (non-null by default), and flags for local testing and verification availability.
/// </summary>
public class CustomerLinkLandingDto
{
    public string Title { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string ShopName { get; set; } = string.Empty;
    public CustomerPortalSettingsDto Portal { get; set; } = new();
    public bool LocalTesting { get; set; }
    public bool VerificationAvailable { get; set; }
}

public class CustomerLinkGrantDto
{
    public string AccessToken { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}

/// <summary>
/// Verify payload: the challenge Guid and the one-time code typed for it.
/// </summary>
public class CustomerLinkVerifyDto
{
    public Guid ChallengeId { get; set; }
    public string Otp { get; set; } = string.Empty;
}

public class CustomerLinkOtpRequestDto
{
    public string Mobile { get; set; } = string.Empty;
}

/// <summary>
/// Expiry and revocation are separate fields, so a revoked link may still show a future ExpiresAt.
/// </summary>
public class CustomerLinkManagedDto
{
    public string DocumentType { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public bool Revoked { get; set; }
}

/// <summary>
/// LastError is nullable, and Decision and ProcessingStatus are free strings with no fixed set of
/// values in this type.
/// </summary>
public class CustomerEstimateResponseReviewDto
{
    public string Decision { get; set; } = string.Empty;
    public string ProcessingStatus { get; set; } = string.Empty;
    public string Scope { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime DecidedAt { get; set; }
    public string? LastError { get; set; }
}

/// <summary>
/// A single bool carries the decision: true approves the estimate named by EstimateId, and false
/// does not.
/// </summary>
public class CustomerEstimateDecisionDto
{
    public Guid EstimateId { get; set; }
    public bool Approve { get; set; }
}

/// <summary>
/// Money totals are decimals. Proofs is nullable, so readers must handle null as well as an empty
/// list.
/// </summary>
public class CustomOrderCustomerView
{
    public string Status { get; set; } = string.Empty;
    public string DesignTitle { get; set; } = string.Empty;
    public string OrderNumber { get; set; } = string.Empty;
    public DateTime PromiseAtUtc { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public string ProofStatus { get; set; } = string.Empty;
    public IReadOnlyList<CustomOrderPhoto>? Proofs { get; set; }
}

/// <summary>
/// Positional record; ExpectedUpdatedAtUtc is optional and defaults to null when omitted.
/// </summary>
public sealed record CustomOrderCustomerAction(Guid ActionId, string Action, string Note, DateTime? ExpectedUpdatedAtUtc = null);

/// <summary>
/// Byte totals use long, so values beyond int's range of about 2.1 billion fit.
/// </summary>
public class CustomOrderStorageSummary
{
    public DateTime CutoffUtc { get; set; }
    public int ImageCount { get; set; }
    public long StoredBytes { get; set; }
    public int EligibleImages { get; set; }
    public long EligibleBytes { get; set; }
}

public class CustomOrderImageCleanupResult
{
    public int RemovedImages { get; set; }
    public long ReleasedBytes { get; set; }
}

public sealed record CustomOrderImageCleanupRequest(DateTime CutoffUtc);

/// <summary>
/// Method and Kind are free strings here, unlike the PaymentMethod enum used by the invoice
/// settlement dialog.
/// </summary>
public sealed record CustomOrderPaymentRequest(Guid CommandId, Guid OrderId, decimal Amount, string Method, string Reference, string Kind);

/// <summary>
/// Every field is positional and required, so callers must pass all seven values, even empty ones.
/// </summary>
public sealed record CustomOrderDeliveryUpdateRequest(Guid CommandId, Guid OrderId, string DeliveryPartner, string TrackingReference, string DeliveryWindow, string Instructions, string Status);

/// <summary>
/// Theme and ContentLayout are plain strings with no checked set of values in this type.
/// </summary>
public class JobsheetTemplateSettingsDto
{
    public string HeaderTitle { get; set; } = string.Empty;
    public string BusinessName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string WhatsAppNumber { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string HeaderText { get; set; } = string.Empty;
    public string FooterText { get; set; } = string.Empty;
    public string TermsAndConditions { get; set; } = string.Empty;
    public string Theme { get; set; } = string.Empty;
    public string ContentLayout { get; set; } = string.Empty;
    public bool ShowQrCode { get; set; }
}

public class JobsheetPublicStatusDto
{
}

public class JobsheetRepairProductDto
{
}

public class RepairFaultDefinitionDto
{
}
