/*
 * Reads and saves the platform maintenance schedule through the named "POS.Api" HTTP client, each
 * call wrapped by ApiClientHelper.ExecuteAsync under a label. Reading uses a plain client from the
 * factory with no authorization step, while saving first gets an authorized client from the auth
 * service. Saving checks the response before reading the updated status from the body. Both calls
 * return an empty status object when the body deserializes to null.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class PlatformMaintenanceApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<PlatformMaintenanceStatusDto>> GetStatusAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = httpClientFactory.CreateClient("POS.Api");
        return await client.GetFromJsonAsync<PlatformMaintenanceStatusDto>("api/platform/maintenance/status", cancellationToken)
               ?? new PlatformMaintenanceStatusDto();
    }, "Maintenance status");

    public Task<ApiResult<PlatformMaintenanceStatusDto>> SaveAsync(PlatformMaintenanceUpdateDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.PutAsJsonAsync("api/platform/maintenance", request, cancellationToken);
        // The response is checked before its body is read, with this message passed for the
        // failure case.
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to save the maintenance schedule.");
        return await response.Content.ReadFromJsonAsync<PlatformMaintenanceStatusDto>(cancellationToken)
               ?? new PlatformMaintenanceStatusDto();
    }, "Maintenance schedule");
}
