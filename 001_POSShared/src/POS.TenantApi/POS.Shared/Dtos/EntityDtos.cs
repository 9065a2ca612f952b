/*
 * Defines the data exchanged for a workspace's point-of-sale setup and for parked bills. The read
 * shape of a parked bill carries the hold, recall and removal trail and derives its item count,
 * total and expiry from its own fields. The upsert shape carries only what a caller supplies when
 * parking or changing a bill. The defaults describe a walk-in, dine-in, cash bill at the counter
 * desk.
 */
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

/// <summary>
/// Retail access is on and the workspace counts as ready unless set otherwise, while food access
/// starts off and the feature and series outlet lists start empty.
/// </summary>
public class WorkspaceExperienceDto
{
    public int ClientTenantId { get; set; }
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public string PreferredPosExperience { get; set; } = "Retail";
    public bool CanUseFoodPos { get; set; }
    public bool CanUseRetailPos { get; set; } = true;
    public List<string> EnabledFeatureCodes { get; set; } = new();
    public List<int> ConfiguredInvoiceSeriesOutletIds { get; set; } = new();
    public List<int> ConfiguredJobsheetSeriesOutletIds { get; set; } = new();
    public bool IsReadyForPos { get; set; } = true;
    public List<WorkspaceReadinessItemDto> ReadinessItems { get; set; } = new();
}

public class ParkedBillDto
{
    public Guid Id { get; set; }
    public int OutletId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string Status { get; set; } = "Open";
    public string CustomerName { get; set; } = "Walk-in Customer";
    public int? CustomerId { get; set; }
    public string ServiceMode { get; set; } = "Dine In";
    public string TableCode { get; set; } = string.Empty;
    public string AssignedTo { get; set; } = "Counter Desk";
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string AssignedRole { get; set; } = "Counter Desk";
    public string HoldReason { get; set; } = string.Empty;
    public int? HeldByUserId { get; set; }
    public int? HeldByStaffUserId { get; set; }
    public string HeldByName { get; set; } = string.Empty;
    public DateTime? ExpiresAt { get; set; }
    public int? RecalledByUserId { get; set; }
    public int? RecalledByStaffUserId { get; set; }
    public string? RecalledByName { get; set; }
    public DateTime? RecalledAt { get; set; }
    public int? RemovedByUserId { get; set; }
    public int? RemovedByStaffUserId { get; set; }
    public string? RemovedByName { get; set; }
    public DateTime? RemovedAt { get; set; }
    public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
        public bool IsSalesReturn { get; set; }
        public DateTime StartedAt { get; set; }
    public DateTime ParkedAt { get; set; }
    public List<ParkedBillItemDto> Items { get; set; } = new();

    /// <summary>
    /// Sums quantities, not lines: two lines with quantities 3 and 2 give 5.
    /// </summary>
    public int ItemCount => Items.Sum(item => item.Quantity);
    /// <summary>
    /// Line totals less Discount plus Tax, floored at zero: items 2 x 50 with Discount 120 and Tax
    /// 5 give 100 - 120 + 5 = -15, reported as 0.
    /// </summary>
    public decimal GrandTotal => Math.Max(0m, Items.Sum(item => item.Quantity * item.UnitPrice) - Discount + Tax);
    /// <summary>
    /// No ExpiresAt means the bill never expires, and an expiry equal to now already counts as
    /// expired; ExpiresAt is compared with UtcNow as it stands, without conversion.
    /// </summary>
    public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value <= DateTime.UtcNow;
}

/// <summary>
/// Lacks Id, Status, ExpiresAt, ParkedAt and the holder, recall and removal fields, so a caller
/// cannot set those through this shape.
/// </summary>
public class UpsertParkedBillDto
{
    public int OutletId { get; set; }
    public string Token { get; set; } = string.Empty;
    public string CustomerName { get; set; } = "Walk-in Customer";
    public int? CustomerId { get; set; }
    public string ServiceMode { get; set; } = "Dine In";
    public string TableCode { get; set; } = string.Empty;
    public string AssignedTo { get; set; } = "Counter Desk";
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string AssignedRole { get; set; } = "Counter Desk";
    public string HoldReason { get; set; } = string.Empty;
    public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
        public bool IsSalesReturn { get; set; }
        public DateTime StartedAt { get; set; }
    public List<UpsertParkedBillItemDto> Items { get; set; } = new();
}
