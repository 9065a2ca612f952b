/*
 * Calls the login, current-user and logout endpoints, each wrapped in ApiClientHelper.ExecuteAsync
 * so the caller always gets an ApiResult. None of them uses IClientAuthService. Login sends no
 * token, and MeAsync and LogoutAsync attach only the token passed in, so the caller decides which
 * session is checked or ended.
 */
using POS.Shared.Dtos;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace POS.Shared.Services;

public class AuthApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public AuthApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public Task<ApiResult<LoginResultDto>> LoginAsync(LoginRequestDto request, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await ServiceCollectionExtensions.CreatePosApiClient(_httpClientFactory)
                .PostAsJsonAsync("api/auth/login", request, cancellationToken);

            // A rejected login is read as a LoginResultDto, so the API's own failure message
            // reaches the caller inside a successful ApiResult. If the body holds JSON null, a
            // generic credentials message stands in. A non-JSON body throws JsonException, which
            // ExecuteAsync turns into a Failure.
            if (!response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<LoginResultDto>(cancellationToken)
                    ?? new LoginResultDto { IsSuccess = false, Message = "Invalid user name or password." };
            }

            return await response.Content.ReadFromJsonAsync<LoginResultDto>(cancellationToken);
        }, "Login");

    public Task<ApiResult<AuthUserDto>> MeAsync(string? token = null, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ServiceCollectionExtensions.CreatePosApiClient(_httpClientFactory);
            client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token);

            var response = await client.GetAsync("api/auth/me", cancellationToken);
            // A 401 is checked before the general handler so it becomes
            // UnauthorizedAccessException, which ExecuteAsync reports with the "Unauthorized"
            // title. Screens can then tell an expired session apart from other failures.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException("Session expired. Please sign in again.");
            }

            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);

            // A JSON null body yields an empty AuthUserDto rather than a null Data.
            return await response.Content.ReadFromJsonAsync<AuthUserDto>(cancellationToken) ?? new AuthUserDto();
        }, "Current user");

    public Task<ApiResult<bool>> LogoutAsync(string? token = null, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ServiceCollectionExtensions.CreatePosApiClient(_httpClientFactory);
            client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
                ? null
                : new AuthenticationHeaderValue("Bearer", token);
            var response = await client.PostAsync("api/auth/logout", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // The response body is ignored. A true result only means the API answered with a 2xx
            // status.
            return true;
        }, "Logout");
}
