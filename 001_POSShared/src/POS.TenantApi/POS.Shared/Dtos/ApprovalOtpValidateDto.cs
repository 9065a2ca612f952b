/*
 * Carries an approval one-time code for checking, along with the request, outlet, customer,
 * amount, action, bill, table and reason it covers.
 */
namespace POS.Shared.Dtos;

public class ApprovalOtpValidateDto
{
    public Guid RequestId { get; set; }
    public int OutletId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string ActionCode { get; set; } = string.Empty;
    public string OtpCode { get; set; } = string.Empty;
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}
