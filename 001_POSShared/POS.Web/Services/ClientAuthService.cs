/*
 * Keeps one signed-in POS session per circuit. LoginAsync gets a token from AuthApiClient and
 * writes it to protected session storage. The first later read of the token or user restores it
 * from storage and checks it with MeAsync. Every method shares _token, _user and _restore, and
 * each public read awaits the one cached restore first. SetStatus updates SessionStatus and raises
 * SessionChanged.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Web.Services;

/// <summary>The web host's sign-in: AuthApiClient against the POS API, the session token kept in the browser's protected session storage.</summary>
public sealed class ClientAuthService(AuthApiClient authApi, ProtectedSessionStorage sessionStorage) : IClientAuthService
{
    private const string TokenKey = "pos.session-token";
    private string _token = string.Empty;
    private AuthUserDto? _user;
    /// <summary>
    /// Null until the first read. Once set it is never reset, so a restore that found nothing or
    /// threw is not retried for the life of this instance.
    /// </summary>
    private Task? _restore;

    public event Action? SessionChanged;

    public ClientSessionStatusDto SessionStatus { get; private set; } = new();

    public async Task<LoginResultDto> LoginAsync(LoginRequestDto request)
    {
        var result = await authApi.LoginAsync(request);
        if (!result.IsSuccess || result.Data is null)
        {
            return new LoginResultDto { Message = result.ErrorMessage ?? "Sign-in failed." };
        }

        var login = result.Data;
        // A reply that reports success but carries a blank token is turned into a failure. It
        // keeps the server's message or falls back to a generic one.
        if (!login.IsSuccess || string.IsNullOrWhiteSpace(login.SessionToken))
        {
            login.IsSuccess = false;
            login.Message = string.IsNullOrWhiteSpace(login.Message) ? "Invalid user name or password." : login.Message;
            return login;
        }

        _token = login.SessionToken;
        // When the login reply omits the user, one MeAsync call fills it. Its Data may still be
        // null, and then GetCurrentUserAsync returns an empty user.
        _user = login.User ?? (await authApi.MeAsync(_token)).Data;
        // Marks the restore as done, so later reads skip the storage read and the extra MeAsync
        // round trip.
        _restore = Task.CompletedTask;
        await TryStoreTokenAsync(_token);
        SetStatus(true);
        return login;
    }

    public async Task<AuthUserDto> GetCurrentUserAsync()
    {
        await RestoreAsync();
        return _user ?? new AuthUserDto();
    }

    public async Task<string> GetSessionTokenAsync()
    {
        await RestoreAsync();
        return _token;
    }

    public async Task RevalidateAsync(CancellationToken cancellationToken = default)
    {
        await RestoreAsync();
        if (string.IsNullOrWhiteSpace(_token))
        {
            return;
        }

        var me = await authApi.MeAsync(_token, cancellationToken);
        // If the API reports itself unavailable, the current session is kept. Any other failure
        // clears it, both locally and in storage.
        if (me.IsSuccess)
        {
            _user = me.Data;
            SetStatus(true);
        }
        else if (!me.IsUnavailable)
        {
            await ClearAsync();
        }
    }

    public async Task LogoutAsync()
    {
        await RestoreAsync();
        if (!string.IsNullOrWhiteSpace(_token))
        {
            // The server's logout result is not checked; the local session is cleared either way.
            await authApi.LogoutAsync(_token);
        }

        await ClearAsync();
    }

    // Every caller of one circuit waits for the same read of the stored token.
    private Task RestoreAsync() => _restore ??= RestoreStoredTokenAsync();

    private async Task RestoreStoredTokenAsync()
    {
        try
        {
            var stored = await sessionStorage.GetAsync<string>(TokenKey);
            if (!stored.Success || string.IsNullOrWhiteSpace(stored.Value))
            {
                return;
            }

            // A stored token is adopted only after MeAsync accepts it. Otherwise _token stays
            // empty, though the stored entry is left in place.
            var me = await authApi.MeAsync(stored.Value);
            if (me.IsSuccess && me.Data is not null)
            {
                _token = stored.Value;
                _user = me.Data;
                // Set directly rather than through SetStatus, so no SessionChanged event fires
                // during a restore.
                SessionStatus = SignedInStatus();
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.Security.Cryptography.CryptographicException or TaskCanceledException)
        {
            // No browser storage yet (prerendering or a disconnected circuit), or a token written by another key ring.
        }
    }

    private async Task ClearAsync()
    {
        _token = string.Empty;
        _user = null;
        try
        {
            await sessionStorage.DeleteAsync(TokenKey);
        }
        catch (InvalidOperationException)
        {
        }

        SetStatus(false);
    }

    private async Task TryStoreTokenAsync(string token)
    {
        try
        {
            await sessionStorage.SetAsync(TokenKey, token);
        }
        catch (InvalidOperationException)
        {
        }
    }

    private void SetStatus(bool signedIn)
    {
        SessionStatus = signedIn ? SignedInStatus() : new ClientSessionStatusDto();
        SessionChanged?.Invoke();
    }

    private static ClientSessionStatusDto SignedInStatus() =>
        new() { IsAuthenticated = true, Mode = "Online", Message = "Signed in.", LastValidatedAtUtc = DateTime.UtcNow };
}
