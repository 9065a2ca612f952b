/*
 * Owner and tenant administration shapes: currency and location lookups, outlet and tenant
 * upserts, a GST tax profile, dining tables, menus and their assignments, installed printers,
 * permissions and roles, staff upserts, approval rules, approval OTP requests and results,
 * approval audit filters, and subscription events and alerts. Several upsert types carry only an
 * Id, and the approval types are keyed by an ActionCode string.
 */
namespace POS.Shared.Dtos;

public class CurrencySettingsDto
{
    /// <summary>
    /// Defaults to INR with the rupee sign, so an unfilled settings object still formats amounts in
    /// rupees. CurrencyName has no such default.
    /// </summary>
    public string CurrencyCode { get; set; } = "INR";
    public string CurrencySymbol { get; set; } = "₹";
    public string CurrencyName { get; set; } = string.Empty;
}

public class LocationCountryDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class LocationStateDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class LocationCityDto
{
    public string Name { get; set; } = string.Empty;
}

public class OutletUpsertDto
{
    public int Id { get; set; }
}

public class ClientTenantUpsertDto
{
    public int Id { get; set; }
}

public class ClientTaxProfileDto
{
    public bool IsGstRegistered { get; set; }
    public string Gstin { get; set; } = string.Empty;
    /// <summary>
    /// Stored independently of IsGstRegistered, so a profile can hold this flag true while
    /// unregistered unless a consumer checks both.
    /// </summary>
    public bool RequireHsnForGstBilling { get; set; }
}

public class AdminDiningTableDto
{
    public int Id { get; set; }
}

public class DiningTableUpsertDto
{
    public int Id { get; set; }
}

public class AdminMenuDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Priority { get; set; }
    public string ServiceMode { get; set; } = string.Empty;
    /// <summary>
    /// Starts true, so a new menu is active unless cleared.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public DateTime? ActiveFrom { get; set; }
    public DateTime? ActiveTo { get; set; }
    /// <summary>
    /// Active days are one comma-separated string and the start and end times are text, so parsing
    /// them is left to the consumer. ActiveFrom and ActiveTo are nullable dates.
    /// </summary>
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
}

public class MenuUpsertDto
{
    public int Id { get; set; }
}

public class MenuAssignmentUpsertDto
{
    public int MenuId { get; set; }
}

public class InstalledPrinterDto
{
    public string PrinterName { get; set; } = string.Empty;
    public string BridgeName { get; set; } = string.Empty;
}

public class PermissionDto
{
    public string Code { get; set; } = string.Empty;
}

public class RoleDto
{
    public int Id { get; set; }
}

public class RoleUpsertDto
{
    public int Id { get; set; }
}

public class StaffUserUpsertDto
{
    public int Id { get; set; }
}

public class ApprovalRuleDto
{
    public string ActionCode { get; set; } = string.Empty;
    public string ActionName { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string ApproverRoleName { get; set; } = string.Empty;
    public bool RequiresApproval { get; set; }
    /// <summary>
    /// IsActive defaults true while RequiresApproval defaults false, so a new rule is active but
    /// demands no approval until set.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class ApprovalRuleUpsertDto
{
    public string ActionCode { get; set; } = string.Empty;
}

public class ApprovalValidationResultDto
{
    public bool IsApproved { get; set; }
    public string Message { get; set; } = string.Empty;
    public string ApprovedByName { get; set; } = string.Empty;
}

public class ApprovalOtpCreateDto
{
    public string ActionCode { get; set; } = string.Empty;
    public int OutletId { get; set; }
    /// <summary>
    /// BillToken, TableCode and CustomerName describe the bill the OTP request concerns. Amount is
    /// decimal money.
    /// </summary>
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string CustomerName { get; set; } = string.Empty;
}

public class ApprovalOtpRequestDto
{
    /// <summary>
    /// A Guid id, unlike the numeric ids elsewhere in this file.
    /// </summary>
    public Guid Id { get; set; }
    public string ApproverRoleName { get; set; } = string.Empty;
}

public class ApprovalAuditFilterDto
{
    /// <summary>
    /// Returns at most 100 rows by default. IsApproved is nullable, so the filter can be left
    /// without an approval value.
    /// </summary>
    public int Take { get; set; } = 100;
    public int? OutletId { get; set; }
    public string? ActionCode { get; set; }
    public bool? IsApproved { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class SubscriptionEventDto
{
    public long Id { get; set; }
}

public class SubscriptionAlertDto
{
    public long Id { get; set; }
}
