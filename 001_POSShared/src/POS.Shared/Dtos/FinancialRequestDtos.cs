namespace POS.Shared.Dtos;

public class SupplierAccountActivityDto
{
    public string ActivityType { get; set; } = string.Empty;
    public string DocumentNumber { get; set; } = string.Empty;
}
