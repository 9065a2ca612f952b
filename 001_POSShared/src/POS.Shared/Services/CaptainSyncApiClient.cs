/*
 * Validates an outlet sync code with an anonymous POST to the captain-sync endpoint and returns
 * the parsed result inside an ApiResult.
 */
using POS.Shared.Dtos;
using System.Net.Http.Json;

namespace POS.Shared.Services;

public sealed class CaptainSyncApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public CaptainSyncApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public Task<ApiResult<CaptainSyncResultDto>> ValidateAsync(CaptainSyncRequestDto request, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var response = await ServiceCollectionExtensions
                .CreatePosApiClient(_httpClientFactory)
                .PostAsJsonAsync("api/captain-sync", request, cancellationToken);

            // The fallback message is used only when the error body has neither Detail nor Title.
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Invalid outlet sync code.");
            return await response.Content.ReadFromJsonAsync<CaptainSyncResultDto>(cancellationToken);
        }, "Captain sync");
}
