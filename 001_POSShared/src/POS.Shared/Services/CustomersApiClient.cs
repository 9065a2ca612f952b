/*
 * Lists, creates, updates and deletes customers over the authorized "api/customers" endpoints.
 * Most calls build an authorized client per request through ApiClientHelper. SaveAsync and
 * SaveAndReturnAsync share one path: SaveAsync calls SaveAndReturnAsync and turns a failed
 * ApiResult into an exception.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class CustomersApiClient(
    IHttpClientFactory httpClientFactory,
    IClientAuthService authService)
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IClientAuthService _authService = authService;

    /// <summary>
    /// A null JSON body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<CustomerDto>>> GetAllAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
            await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
                .GetFromJsonAsync<List<CustomerDto>>("api/customers", cancellationToken) ?? [],
            "Customers");

    public async Task SaveAsync(CustomerUpsertDto model, CancellationToken cancellationToken = default)
    {
        var result = await SaveAndReturnAsync(model, cancellationToken);
        // If the result has no error message, a fixed fallback text is used.
        if (!result.IsSuccess) throw new InvalidOperationException(result.ErrorMessage ?? "Unable to save customer.");
    }

    public Task<ApiResult<CustomerDto>> SaveAndReturnAsync(CustomerUpsertDto model, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Id 0 marks a new customer and is sent with POST to api/customers. Any other id
            // updates, for example Id 5 becomes PUT api/customers/5. Either way the saved
            // CustomerDto is read from the response.
            var response = model.Id == 0
                ? await client.PostAsJsonAsync("api/customers", model, cancellationToken)
                : await client.PutAsJsonAsync($"{"api/customers"}/{model.Id}", model, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return await response.Content.ReadFromJsonAsync<CustomerDto>(cancellationToken);
        }, "Customer save");

    /// <summary>
    /// Unlike the save calls, this is not wrapped in ExecuteAsync, so any failure from the client
    /// or from EnsureSuccessOrThrowFriendlyAsync reaches the caller as an exception.
    /// </summary>
    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
            .DeleteAsync($"{"api/customers"}/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
    }
}
