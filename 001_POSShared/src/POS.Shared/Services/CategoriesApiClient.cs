/*
 * Reads, saves and deletes categories through an HttpClient that carries the current session
 * token. GetAllAsync is wrapped in ExecuteAsync and returns an ApiResult. The save and delete
 * methods are not wrapped, so BusinessRuleException, HttpRequestException and the like reach their
 * callers, who must catch them.
 */
using POS.Shared.Dtos;
using System.Net.Http.Json;

namespace POS.Shared.Services;

public class CategoriesApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public CategoriesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<List<CategoryDto>>> GetAllAsync(int? clientId = null, int? outletId = null, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(async () =>
        {
            var queryParameters = new List<string>();
            // Null, zero and negative ids are left out of the query, so the API applies no filter
            // on them. Example: clientId 3 and outletId null give "api/categories?clientId=3".
            if (clientId.HasValue && clientId.Value > 0) queryParameters.Add($"clientId={clientId.Value}");
            if (outletId.HasValue && outletId.Value > 0) queryParameters.Add($"outletId={outletId.Value}");

            var route = queryParameters.Count == 0
                ? "api/categories"
                : "api/categories?" + string.Join("&", queryParameters);

            return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
                .GetFromJsonAsync<List<CategoryDto>>(route, cancellationToken) ?? [];
        }, "Categories");

    /// <summary>
    /// Same request and errors as SaveAndReturnAsync, with the returned category discarded.
    /// </summary>
    public async Task SaveAsync(CategoryUpsertDto model, CancellationToken cancellationToken = default) =>
        await SaveAndReturnAsync(model, cancellationToken);

    public async Task<CategoryDto> SaveAndReturnAsync(CategoryUpsertDto model, CancellationToken cancellationToken = default)
    {
        var httpClient = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
        // Id 0 marks a new category, sent by POST. Any other id updates that category by PUT to
        // its own route.
        var response = model.Id == 0
            ? await httpClient.PostAsJsonAsync("api/categories", model, cancellationToken)
            : await httpClient.PutAsJsonAsync($"api/categories/{model.Id}", model, cancellationToken);
        // The plain HttpClient extensions are used here, so the status check has to be made
        // explicitly.
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // A 2xx response with a null body throws InvalidOperationException, so callers never
        // receive a null category.
        return await response.Content.ReadFromJsonAsync<CategoryDto>(cancellationToken)
            ?? throw new InvalidOperationException("Category was saved, but the API did not return category details.");
    }

    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        // Goes through the Task<HttpClient> DeleteAsync extension, so a non-2xx status throws
        // BusinessRuleException.
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/categories/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
    }
}
