namespace POS.Shared.Entities;

/// <summary>
/// One staff user's shift at an outlet, built from a shift template, with a work date, scheduled
/// UTC start and end, and a status defaulting to "Draft".
/// </summary>
public class EmployeeShiftAssignment
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int ShiftTemplateId { get; set; }
    public int StaffUserId { get; set; }
    public DateTime WorkDate { get; set; }
    public DateTime ScheduledStartAtUtc { get; set; }
    public DateTime ScheduledEndAtUtc { get; set; }
    public string Status { get; set; } = "Draft";
    public string Notes { get; set; } = string.Empty;
    /// <summary>
    /// The publish fields stay null or empty until a publisher is recorded.
    /// </summary>
    public DateTime? PublishedAt { get; set; }
    public int? PublishedByUserId { get; set; }
    public string PublishedByName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public Outlet? Outlet { get; set; }
    public OutletShiftTemplate? ShiftTemplate { get; set; }
}
