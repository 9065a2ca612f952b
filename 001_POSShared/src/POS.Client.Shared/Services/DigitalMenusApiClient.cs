/*
 * Loads an outlet's digital menu and submits orders to it, using a plain client from the factory
 * because the class holds no auth service. Both calls run inside ApiClientHelper.ExecuteAsync and
 * return an ApiResult labelled for the operation. Order submission passes the response to
 * EnsureSuccessOrThrowFriendlyAsync before reading the result body.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class DigitalMenusApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public DigitalMenusApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public Task<ApiResult<DigitalMenuDto>> GetMenuAsync(int outletId, string? tableCode, CancellationToken cancellationToken = default)
        =>
            ApiClientHelper.ExecuteAsync(async () =>
            {
                // A blank or null table code adds no query string. Otherwise the code is trimmed
                // and escaped, so " T 5 " becomes "?table=T%205".
                var query = string.IsNullOrWhiteSpace(tableCode) ? string.Empty : "?table=" + Uri.EscapeDataString(tableCode.Trim());
                var result = await _httpClientFactory.CreatePosApiClient().GetFromJsonAsync<DigitalMenuDto>($"api/digital-menus/outlets/{outletId}{query}", cancellationToken);
                return result ?? new DigitalMenuDto();
            }, "Digital menu");

    public Task<ApiResult<DigitalMenuOrderResultDto>> SubmitOrderAsync(int outletId, DigitalMenuOrderRequestDto request, CancellationToken cancellationToken = default)
        =>
            ApiClientHelper.ExecuteAsync(async () =>
            {
                var response = await _httpClientFactory.CreatePosApiClient().PostAsJsonAsync($"api/digital-menus/outlets/{outletId}/orders", request, cancellationToken);
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                return await response.Content.ReadFromJsonAsync<DigitalMenuOrderResultDto>(cancellationToken);
            }, "Digital menu order");
}
