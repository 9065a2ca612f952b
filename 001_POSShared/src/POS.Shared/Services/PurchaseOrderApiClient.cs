/*
 * Asks the API to create a purchase order draft from reorder data with one authorized POST to the
 * from-reorder route. It checks the status with a friendly error message and returns the created
 * order inside an ApiResult. A JSON null body gives a null order.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class PurchaseOrderApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<PurchaseOrderDto>> CreateFromReorderAsync(PurchaseOrderCreateFromReorderDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.PostAsJsonAsync($"{ApiRoutes.PurchaseOrders}/from-reorder", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to create the purchase order draft.");
        return await response.Content.ReadFromJsonAsync<PurchaseOrderDto>(cancellationToken);
    }, "Create purchase order");
}
