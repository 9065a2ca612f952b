/*
 * Staff scheduling and user shapes. StaffUserDto holds a user's name, role, contact details,
 * active flag and the ids of the outlets they belong to.
 */
namespace POS.Shared.Dtos;

public class ShiftAssignmentDto
{
}

public class ShiftTemplateDto
{
}

public class StaffUserDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string RoleName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public List<int> OutletIds { get; set; } = new();
}

public class ApprovalAuditLogDto
{
}
