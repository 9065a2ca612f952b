/*
 * Reads workspace data from the API. The experience settings replace a JSON null body with a
 * default DTO. The invoice-series check reads a bare JSON boolean for the given outlet. Both calls
 * go through ApiClientHelper.ExecuteAsync, so callers get an ApiResult.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class WorkspaceApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<WorkspaceExperienceDto>> GetExperienceAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<WorkspaceExperienceDto>($"{ApiRoutes.Workspace}/experience", cancellationToken)
               ?? new WorkspaceExperienceDto();
    }, "Workspace");

    public Task<ApiResult<bool>> HasActiveInvoiceSeriesAsync(int outletId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<bool>($"{ApiRoutes.Workspace}/outlets/{outletId}/invoice-series/active", cancellationToken);
    }, "Invoice series");
}
