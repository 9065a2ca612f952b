 /*
  * Data shapes for staff shifts and rosters. The summary carries a shift's state, its cash
  * figures, its sales by payment mode and the current user's permissions. Other types are requests
  * to open, close and list shifts, plus roster views with templates, assignments, publishing and
  * enforcement settings. The summary and the close request use the same reconciliation line type,
  * so per-mode system and manual amounts flow both ways. These types only carry values and
  * defaults; they do not validate them.
  */
 using System.Collections.Generic;

namespace POS.Shared.Dtos;

public class ShiftSummaryDto
{
    public int? Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public int? OpenedByUserId { get; set; }
    public int? OpenedByStaffUserId { get; set; }
    public int? ClosedByUserId { get; set; }
    public int? ClosedByStaffUserId { get; set; }
    public string OpenedByName { get; set; } = string.Empty;
    public string ClosedByName { get; set; } = string.Empty;
    public string ShiftNumber { get; set; } = string.Empty;
    public DateTime? OpenedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    /// <summary>
    /// Starts as "Not Open", so a summary built without a shift reads as not open until Status is
    /// set.
    /// </summary>
    public string Status { get; set; } = "Not Open";
    public decimal OpeningCash { get; set; }
    public decimal SuggestedOpeningCash { get; set; }
    public decimal CountedCash { get; set; }
    public decimal ExpectedCash { get; set; }
    public decimal CashVariance { get; set; }
    public decimal TotalSales { get; set; }
    public decimal CashSales { get; set; }
    public decimal CardSales { get; set; }
    public decimal UpiSales { get; set; }
    public decimal CreditSales { get; set; }
    public int InvoiceCount { get; set; }
    public int OpenParkedBills { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string ShiftWindowLabel { get; set; } = "Any time";
    public string ShiftPolicyMessage { get; set; } = string.Empty;
    /// <summary>
    /// Opening defaults to allowed, while the close, override and edit flags default to false until
    /// they are set.
    /// </summary>
    public bool CanOpenCurrentUser { get; set; } = true;
    public bool IsCloseOverdue { get; set; }
    public bool IsSalesBlockedByPolicy { get; set; }
    public DateTime? ExpectedCloseAtUtc { get; set; }
    /// <summary>
    /// The time zone id defaults to "UTC" when no outlet zone is filled in.
    /// </summary>
    public string OutletTimeZoneId { get; set; } = "UTC";
    public bool IsStaleOpenShift { get; set; }
    public bool HasShiftOpenedToday { get; set; }
    public string ShiftReminderTitle { get; set; } = string.Empty;
    public string ShiftReminderMessage { get; set; } = string.Empty;
    /// <summary>
    /// This is computed, not stored. It is true only when Id has a value and Status is exactly the
    /// case-sensitive string "Open". For example, Id 7 with Status "open" gives false, and so does
    /// Status "Open" with a null Id.
    /// </summary>
    public bool HasOpenShift => Id.HasValue && Status == "Open";
    public bool IsOwnedByCurrentUser { get; set; }
    public bool CanCloseCurrentUser { get; set; }
    public bool ManagerOverrideAllowed { get; set; }
    public bool CanEditOpeningCash { get; set; }
    public bool CanEditClosingSettlement { get; set; }
    /// <summary>
    /// Starts as an empty list, so readers can iterate it without a null check unless null is
    /// assigned.
    /// </summary>
    public List<ShiftReconciliationLineDto> ReconciliationLines { get; set; } = new();
}

public class ShiftHistoryRequestDto
{
    public int OutletId { get; set; }
    /// <summary>
    /// Defaults to 50 entries when the caller gives no count; this type sets no upper bound.
    /// </summary>
    public int Take { get; set; } = 50;
}

public class OpenShiftDto
{
    public int OutletId { get; set; }
    public int? OpenForStaffUserId { get; set; }
    public int? EmployeeShiftAssignmentId { get; set; }
    public decimal OpeningCash { get; set; }
    public string AssignmentOverrideReason { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}

public class ShiftRosterDto
{
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public DateTime WeekStart { get; set; }
    public string TimeZoneId { get; set; } = "UTC";
    /// <summary>
    /// The format is a string code that defaults to "12"; the enforcement request uses the same
    /// default.
    /// </summary>
    public string TimeDisplayFormat { get; set; } = "12";
    public bool RequirePublishedAssignment { get; set; }
    public List<ShiftTemplateDto> Templates { get; set; } = new();
    public List<ShiftAssignmentDto> Assignments { get; set; } = new();
    public List<StaffUserDto> EligibleStaff { get; set; } = new();
}

public class ShiftAssignmentUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public int ShiftTemplateId { get; set; }
    public int StaffUserId { get; set; }
    public DateTime WorkDate { get; set; }
    public string Notes { get; set; } = string.Empty;
}

public class ShiftAssignmentBulkUpsertDto
{
    public int OutletId { get; set; }
    public int ShiftTemplateId { get; set; }
    public List<int> StaffUserIds { get; set; } = new();
    /// <summary>
    /// This type does not check the order of the dates, so a FromDate later than ToDate is passed
    /// through as given.
    /// </summary>
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public string Notes { get; set; } = string.Empty;
}

public class ShiftRosterPublishDto
{
    public int OutletId { get; set; }
    public DateTime WeekStart { get; set; }
}

public class ShiftRosterEnforcementDto
{
    public int OutletId { get; set; }
    public bool RequirePublishedAssignment { get; set; }
    public string TimeDisplayFormat { get; set; } = "12";
}

public class CloseShiftDto
{
    public int ShiftId { get; set; }
    public decimal CountedCash { get; set; }
    public string Notes { get; set; } = string.Empty;
    public List<ShiftReconciliationLineDto> ReconciliationLines { get; set; } = new();
}

public class ShiftReconciliationLineDto
{
    public string PaymentMode { get; set; } = string.Empty;
    public string PaymentLabel { get; set; } = string.Empty;
    public decimal SystemAmount { get; set; }
    public decimal ManualAmount { get; set; }
    /// <summary>
    /// Difference is a plain settable value and is not derived from SystemAmount and ManualAmount
    /// here, so whoever builds the line must keep the three consistent.
    /// </summary>
    public decimal Difference { get; set; }
    public string Note { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
}
