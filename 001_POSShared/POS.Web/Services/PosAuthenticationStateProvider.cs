/*
 * Turns the session held by IClientAuthService into an AuthenticationState. A missing token or
 * user yields an anonymous principal; otherwise name, user-type, role and permission claims are
 * built. The constructor subscribes to SessionChanged so that sign-in, sign-out and revalidation
 * notify listeners again, and Dispose removes that subscription.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using POS.Shared.Services;

namespace POS.Web.Services;

/// <summary>Builds the signed-in user's claims from the POS session: roles for RoleCode and UserType, a claim per permission code.</summary>
public sealed class PosAuthenticationStateProvider : AuthenticationStateProvider, IDisposable
{
    private readonly IClientAuthService _authService;

    public PosAuthenticationStateProvider(IClientAuthService authService)
    {
        _authService = authService;
        _authService.SessionChanged += OnSessionChanged;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = await _authService.GetSessionTokenAsync();
        var user = await _authService.GetCurrentUserAsync();
        // GetCurrentUserAsync returns an empty user when none is held, so a blank UserName counts
        // as signed out even when a token exists.
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(user.UserName))
        {
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        }

        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.UserId.ToString()),
            new(ClaimTypes.Name, user.UserName),
            new("user_type", user.UserType)
        };
        // RoleCode and UserType each become a role claim, with blanks skipped and duplicates
        // compared case-sensitively. Both set to "SuperAdmin" gives one claim; "SuperAdmin" and
        // "superadmin" give two.
        claims.AddRange(new[] { user.RoleCode, user.UserType }
            .Where(role => !string.IsNullOrWhiteSpace(role))
            .Distinct(StringComparer.Ordinal)
            .Select(role => new Claim(ClaimTypes.Role, role)));
        claims.AddRange(user.PermissionCodes.Select(code => new Claim("permission", code)));
        return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "PosSession")));
    }

    public void Dispose() => _authService.SessionChanged -= OnSessionChanged;

    private void OnSessionChanged() => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
}
