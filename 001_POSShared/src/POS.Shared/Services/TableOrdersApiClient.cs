/*
 * Wraps the table-orders API routes in typed calls that list dining tables, list digital orders by
 * status, and read, save or close one table's order. Each method runs inside
 * ApiClientHelper.ExecuteAsync with a label such as "Tables" and gets an authorized client from
 * ApiClientHelper first. Table codes are escaped into the path, and a positive outlet id is added
 * as a query string.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class TableOrdersApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<List<DiningTableDto>>> GetTablesAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // A null JSON body becomes an empty list rather than null.
        return await client.GetFromJsonAsync<List<DiningTableDto>>($"{ApiRoutes.TableOrders}/tables", cancellationToken) ?? [];
    }, "Tables");

    public Task<ApiResult<List<DigitalOrderQueueItemDto>>> GetExternalOrdersAsync(string status = "All", int take = 100, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Only the status is escaped; take is placed in the query as given.
        return await client.GetFromJsonAsync<List<DigitalOrderQueueItemDto>>(
                   $"{ApiRoutes.TableOrders}/external?status={Uri.EscapeDataString(status)}&take={take}", cancellationToken) ?? [];
    }, "Digital orders");

    public Task<ApiResult<TableOrderDto>> GetAsync(string tableCode, int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.GetAsync(TableRoute(tableCode, outletId), cancellationToken);
        // A 404 means the table has no order, so the body returns null instead of throwing; other
        // failure codes throw.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
    }, "Table order");

    public Task<ApiResult<TableOrderDto>> SaveAsync(string tableCode, UpsertTableOrderDto request, int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.PutAsJsonAsync(TableRoute(tableCode, outletId), request, cancellationToken);
        // Unlike GetAsync, a failed save throws with this friendly message instead of a bare
        // status error.
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to save the table order.");
        return await response.Content.ReadFromJsonAsync<TableOrderDto>(cancellationToken);
    }, "Table order save");

    public Task<ApiResult<bool>> CloseAsync(string tableCode, int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Close inserts "/close" between the escaped code and the outlet query, and sends the code
        // and outlet id again in the body.
        using var response = await client.PostAsJsonAsync($"{ApiRoutes.TableOrders}/{Uri.EscapeDataString(tableCode)}/close{OutletQuery(outletId)}",
            new { TableCode = tableCode, OutletId = outletId }, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to close the table.");
        // Reached only after the success check passes, so any failure throws before true is
        // returned.
        return true;
    }, "Close table");

    private static string TableRoute(string tableCode, int? outletId) =>
        $"{ApiRoutes.TableOrders}/{Uri.EscapeDataString(tableCode)}{OutletQuery(outletId)}";

    /// <summary>
    /// For example, outletId 5 gives "?outletId=5", while null, 0 or -3 give nothing, so
    /// TableRoute("A 1", 5) ends in "/A%201?outletId=5".
    /// </summary>
    private static string OutletQuery(int? outletId) => outletId is > 0 ? $"?outletId={outletId}" : string.Empty;
}
