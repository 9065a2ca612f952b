/*
 * Client for the product endpoints: a filtered list, lookup lists for variant names, units and
 * compatibility groups, saving products and compatibility groups, bulk import, and delete. Every
 * method creates an authorized client per call and hands its work to ApiClientHelper.ExecuteAsync
 * with a label, so callers get an ApiResult rather than a raw response. The lookups turn a null
 * body into an empty list.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class ProductsApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<List<ProductDto>>> GetAllAsync(string? search = null, int? categoryId = null, int? clientTenantId = null, int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // All filters are optional. A blank search and null or non-positive ids are left out, and
        // search is trimmed and URL-escaped. For example, search " tea " with categoryId 4 yields
        // "?search=tea&categoryId=4". With no filters the bare route is used, with no trailing
        // "?".
        var query = new List<string>();
        if (!string.IsNullOrWhiteSpace(search)) query.Add($"search={Uri.EscapeDataString(search.Trim())}");
        if (categoryId is > 0) query.Add($"categoryId={categoryId}");
        if (clientTenantId is > 0) query.Add($"clientTenantId={clientTenantId}");
        if (outletId is > 0) query.Add($"outletId={outletId}");
        var route = query.Count == 0 ? ApiRoutes.Products : $"{ApiRoutes.Products}?{string.Join('&', query)}";

        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<List<ProductDto>>(route, cancellationToken) ?? [];
    }, "Products");

    public Task<ApiResult<List<ProductVariantNameDto>>> GetVariantNamesAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<List<ProductVariantNameDto>>($"{ApiRoutes.Products}/variant-names", cancellationToken) ?? [];
    }, "Variant names");

    public Task<ApiResult<List<ProductUomDto>>> GetUomsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<List<ProductUomDto>>($"{ApiRoutes.Products}/uoms", cancellationToken) ?? [];
    }, "Units of measure");

    public Task<ApiResult<List<ProductCompatibilityGroupDto>>> GetCompatibilityGroupsAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // Only a positive tenant id adds the query. With 0 or null, the route is sent without one.
        var query = clientTenantId is > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<List<ProductCompatibilityGroupDto>>($"{ApiRoutes.Products}/compatibility-groups{query}", cancellationToken) ?? [];
    }, "Compatibility groups");

    public Task<ApiResult<ProductCompatibilityGroupDto>> SaveCompatibilityGroupAsync(ProductCompatibilityGroupUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Id 0 creates the group with a POST, and any other Id updates it with a PUT to its own
        // route. The saved group is read only after the success check, and a JSON null body is
        // passed on as null.
        using var response = request.Id == 0
            ? await client.PostAsJsonAsync($"{ApiRoutes.Products}/compatibility-groups", request, cancellationToken)
            : await client.PutAsJsonAsync($"{ApiRoutes.Products}/compatibility-groups/{request.Id}", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to save the compatibility group.");
        return await response.Content.ReadFromJsonAsync<ProductCompatibilityGroupDto>(cancellationToken);
    }, "Compatibility group save");

    public Task<ApiResult<ProductDto>> SaveAndReturnAsync(ProductUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Uses the same create-or-update split as compatibility groups, decided by whether
        // request.Id is 0.
        using var response = request.Id == 0
            ? await client.PostAsJsonAsync(ApiRoutes.Products, request, cancellationToken)
            : await client.PutAsJsonAsync($"{ApiRoutes.Products}/{request.Id}", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to save the product.");
        // Here a JSON null body throws instead of being passed on as null. A successful result
        // therefore always carries a product.
        return await response.Content.ReadFromJsonAsync<ProductDto>(cancellationToken)
               ?? throw new InvalidOperationException("Product was saved, but the API did not return product details.");
    }, "Product save");

    public Task<ApiResult<ProductBulkImportResultDto>> BulkImportAsync(ProductBulkImportRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // The whole import goes to the server as a single POST, and the result DTO is returned as
        // read.
        using var response = await client.PostAsJsonAsync($"{ApiRoutes.Products}/bulk-import", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to import the products.");
        return await response.Content.ReadFromJsonAsync<ProductBulkImportResultDto>(cancellationToken);
    }, "Product import");

    public Task<ApiResult<bool>> DeleteAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Returns true only after the success check passes. An error status throws inside the
        // wrapper instead.
        using var response = await client.DeleteAsync($"{ApiRoutes.Products}/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to delete the product.");
        return true;
    }, "Product delete");
}
