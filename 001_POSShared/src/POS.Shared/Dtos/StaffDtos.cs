namespace POS.Shared.Dtos;

public class ShiftAssignmentDto
{
}

public class ShiftTemplateDto
{
}

public class StaffUserDto
{
}

public class ApprovalAuditLogDto
{
}
