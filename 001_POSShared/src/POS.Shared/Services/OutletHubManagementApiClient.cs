/*
 * Loads the outlet hub sync coverage with an authorized GET. Unlike the ApiResult clients,
 * failures come out as exceptions: the success check throws on an error status, and a JSON null
 * body raises InvalidOperationException.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class OutletHubManagementApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public async Task<OutletSyncCoverageDto> GetCoverageAsync(CancellationToken cancellationToken = default)
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.GetAsync($"{ApiRoutes.OutletHubManagement}/sync-coverage", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to load the sync coverage.");
        return await response.Content.ReadFromJsonAsync<OutletSyncCoverageDto>(cancellationToken)
               ?? throw new InvalidOperationException("The API returned no sync coverage.");
    }
}
