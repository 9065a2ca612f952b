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

public class StaffUserUpsertDto
{
}

public class RoleDto
{
}

public class RoleUpsertDto
{
}

public class PermissionDto
{
}

public class ApprovalRuleDto
{
    public string ActionCode { get; set; } = string.Empty;
    public string ActionName { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string ApproverRoleName { get; set; } = string.Empty;
    public bool RequiresApproval { get; set; }
    public bool IsActive { get; set; }
}

public class ApprovalRuleUpsertDto
{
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
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string CustomerName { get; set; } = string.Empty;
}

public class ApprovalOtpRequestDto
{
    public Guid Id { get; set; }
    public string ApproverRoleName { get; set; } = string.Empty;
}

public class ApprovalAuditFilterDto
{
    public int Take { get; set; }
    public int? OutletId { get; set; }
    public string? ActionCode { get; set; }
    public bool? IsApproved { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}
