/*
 * Client sign-in contract for logging in, reading the current user and token, revalidating and
 * logging out; SessionChanged notifies listeners.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public interface IClientAuthService
{
    event Action SessionChanged;
    ClientSessionStatusDto SessionStatus { get; }

    Task<LoginResultDto> LoginAsync(LoginRequestDto request);
    Task<AuthUserDto> GetCurrentUserAsync();
    Task<string> GetSessionTokenAsync();
    Task RevalidateAsync(CancellationToken cancellationToken = default);
    Task LogoutAsync();
}
