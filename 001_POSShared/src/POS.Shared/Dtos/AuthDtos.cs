/*
 * Shapes for the sign-in request and reply, the signed-in user's profile and an SMS password-reset
 * payload. All are plain mutable classes whose strings default to empty.
 */
namespace POS.Shared.Dtos;

public class LoginRequestDto
{
    public string UserName { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

/// <summary>
/// ClientAuthService treats IsSuccess with a blank SessionToken as a failure. When User is null, it
/// fetches the user separately.
/// </summary>
public class LoginResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public string SessionToken { get; set; } = string.Empty;
    public AuthUserDto? User { get; set; }
}

/// <summary>
/// A default instance, with an empty UserName, is what the authentication state provider reads as
/// signed out.
/// </summary>
public class AuthUserDto
{
    public int UserId { get; set; }
    public int? StaffUserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string UserType { get; set; } = string.Empty;
    public string RoleCode { get; set; } = string.Empty;
    public List<string> PermissionCodes { get; set; } = new();
    public List<int> OutletIds { get; set; } = new();
    public int? ClientTenantId { get; set; }
    public string ClientName { get; set; } = string.Empty;
}

public class SmsPasswordResetDto
{
    public Guid ChallengeId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
