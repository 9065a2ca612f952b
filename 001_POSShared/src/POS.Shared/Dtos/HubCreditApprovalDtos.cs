namespace POS.Shared.Dtos
{
    /// <summary>
    /// Immutable positional record bundling an approval's OTP, amount, expiry and approver role.
    /// </summary>
    public sealed record HubCreditSmsDto(
        Guid ApprovalId,
        string Otp,
        decimal Amount,
        DateTime ExpiresAt,
        int ApproverRoleId);
}
