/*
 * Wraps the operating expense endpoints: a filtered list with its summary, create or update, and
 * delete. Each call builds an authorized client and runs its request inside
 * ApiClientHelper.ExecuteAsync with a label, so callers receive an ApiResult. Listing fetches the
 * whole filtered set and pages it on the client.
 */
using System.Net.Http.Json;
using POS.Shared.Constants;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class OperatingExpensesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    public Task<ApiResult<OperatingExpenseListResultDto>> GetAsync(OperatingExpenseFilterDto filter, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // take is always sent. Each other filter is added only when it has a value: a date, a
        // positive outlet, or non-blank text. Text is URL-escaped so characters such as & or
        // spaces cannot break the query.
        var query = new List<string> { $"take={filter.Take}" };
        if (filter.FromDate.HasValue) query.Add($"fromDate={filter.FromDate.Value:yyyy-MM-dd}");
        if (filter.ToDate.HasValue) query.Add($"toDate={filter.ToDate.Value:yyyy-MM-dd}");
        if (filter.OutletId is > 0) query.Add($"outletId={filter.OutletId}");
        if (!string.IsNullOrWhiteSpace(filter.Category)) query.Add($"category={Uri.EscapeDataString(filter.Category)}");
        if (!string.IsNullOrWhiteSpace(filter.Search)) query.Add($"search={Uri.EscapeDataString(filter.Search.Trim())}");
        var queryString = string.Join('&', query);

        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Both requests reuse the same query string, so the summary covers exactly the filtered
        // list. A null body becomes an empty list or an empty summary.
        var expenses = await client.GetFromJsonAsync<List<OperatingExpenseDto>>($"{ApiRoutes.OperatingExpenses}?{queryString}", cancellationToken) ?? [];
        var summary = await client.GetFromJsonAsync<OperatingExpenseSummaryDto>($"{ApiRoutes.OperatingExpenses}/summary?{queryString}", cancellationToken)
                      ?? new OperatingExpenseSummaryDto();

        // Paging works over what the server returned. For example, 53 expenses at the default 25
        // per page give 3 pages; a requested page 5 is clamped to 3, which skips 50 and takes 3.
        // With no expenses there is still one page.
        var pageSize = filter.PageSize > 0 ? filter.PageSize : 25;
        var totalPages = Math.Max(1, (int)Math.Ceiling(expenses.Count / (double)pageSize));
        var pageNumber = Math.Clamp(filter.PageNumber, 1, totalPages);
        return new OperatingExpenseListResultDto
        {
            Expenses = expenses.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(),
            Summary = summary,
            TotalCount = expenses.Count,
            PageNumber = pageNumber,
            PageSize = pageSize,
            TotalPages = totalPages
        };
    }, "Operating expenses");

    public Task<ApiResult<OperatingExpenseDto>> SaveAsync(OperatingExpenseUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Id 0 means a new expense, which is POSTed to the collection. Any other Id is PUT to its
        // own route.
        using var response = request.Id == 0
            ? await client.PostAsJsonAsync(ApiRoutes.OperatingExpenses, request, cancellationToken)
            : await client.PutAsJsonAsync($"{ApiRoutes.OperatingExpenses}/{request.Id}", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to save the operating expense.");
        return await response.Content.ReadFromJsonAsync<OperatingExpenseDto>(cancellationToken);
    }, "Operating expense save");

    public Task<ApiResult<bool>> DeleteAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.DeleteAsync($"{ApiRoutes.OperatingExpenses}/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response, "Unable to delete the operating expense.");
        return true;
    }, "Operating expense delete");
}
