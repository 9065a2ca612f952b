/*
 * Wraps the server's GRN, supplier and purchase-return HTTP endpoints for the frontend and returns
 * each outcome as an ApiResult. Every public method hands ApiClientHelper.ExecuteAsync a lambda
 * and an operation label. Inside the lambda it builds a client from the stored factory and auth
 * service, calls one relative route under api/grn and reads JSON back. Write calls pass the
 * response through EnsureSuccessOrThrowFriendlyAsync before reading the body. Draft, submit and
 * complete share PostGrnAsync and differ only in the route segment, while approve posts by id with
 * no body.
 */
using System.Net.Http;
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class GrnApiClient
{
    /// <summary>
    /// Both dependencies are held only to be passed to ApiClientHelper, so each call builds its own
    /// authorized client instead of reusing one stored here.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;

    public GrnApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    public Task<ApiResult<List<SupplierDto>>> GetSuppliersAsync(int? outletId = null, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Only a positive id narrows the list: null or 0 give the bare route, while 5 gives
            // api/grn/suppliers?outletId=5.
            var query = outletId.HasValue && outletId.Value > 0 ? $"?outletId={outletId.Value}" : string.Empty;
            // GetFromJsonAsync yields null when the body is JSON null, so that case becomes an
            // empty list and the lambda returns a list, not null.
            return await http.GetFromJsonAsync<List<SupplierDto>>($"api/grn/suppliers{query}", cancellationToken) ?? new List<SupplierDto>();
        }, "Suppliers");
    }

    public Task<ApiResult<SupplierDto>> SaveSupplierAsync(SupplierUpsertDto request, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var resp = await http.PostAsJsonAsync("api/grn/suppliers", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(resp);
            // The saved supplier is read from the body only after
            // EnsureSuccessOrThrowFriendlyAsync has inspected the response status.
            return await resp.Content.ReadFromJsonAsync<SupplierDto>(cancellationToken)!;
        }, "Save supplier");
    }

    public Task<ApiResult<bool>> DeleteSupplierAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var resp = await http.DeleteAsync($"api/grn/suppliers/{id}", cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(resp);
            // No body is read here; reaching this line after the status check is reported as true.
            return true;
        }, "Delete supplier");
    }

    public Task<ApiResult<List<GrnListDto>>> GetGrnsAsync(GrnFilterDto filter, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Status, search and take are always sent, with empty values when status or search is
            // null; for example, Take 50 with OutletId 3 and no dates yields
            // api/grn?status=&search=&take=50&outletId=3.
            var query = new List<string>
            {
                $"status={Uri.EscapeDataString(filter.Status ?? string.Empty)}",
                $"search={Uri.EscapeDataString(filter.Search ?? string.Empty)}",
                $"take={filter.Take}"
            };
            // Unlike GetSuppliersAsync, any OutletId that has a value is sent here, including 0.
            if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
            // Dates use the round-trip O format, which contains colons and may contain a plus-sign
            // offset, so the value is escaped to keep it intact in the query string.
            if (filter.FromDate.HasValue) query.Add($"fromDate={Uri.EscapeDataString(filter.FromDate.Value.ToString("O"))}");
            if (filter.ToDate.HasValue) query.Add($"toDate={Uri.EscapeDataString(filter.ToDate.Value.ToString("O"))}");
            return await http.GetFromJsonAsync<List<GrnListDto>>($"api/grn?{string.Join('&', query)}", cancellationToken) ?? new List<GrnListDto>();
        }, "GRN list");
    }

    public Task<ApiResult<GrnDetailDto>> GetGrnAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // There is no null fallback here, so a JSON null body leaves the result null.
            return await http.GetFromJsonAsync<GrnDetailDto>($"api/grn/{id}", cancellationToken);
        }, "GRN detail");
    }

    public Task<ApiResult<List<PurchaseReturnDto>>> GetPurchaseReturnsAsync(PurchaseReturnFilterDto filter, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // The query follows the same pattern as GetGrnsAsync without status, and supplierId is
            // appended only when it has a value.
            var query = new List<string>
            {
                $"search={Uri.EscapeDataString(filter.Search ?? string.Empty)}",
                $"take={filter.Take}"
            };
            if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
            if (filter.SupplierId.HasValue) query.Add($"supplierId={filter.SupplierId.Value}");
            if (filter.FromDate.HasValue) query.Add($"fromDate={Uri.EscapeDataString(filter.FromDate.Value.ToString("O"))}");
            if (filter.ToDate.HasValue) query.Add($"toDate={Uri.EscapeDataString(filter.ToDate.Value.ToString("O"))}");
            return await http.GetFromJsonAsync<List<PurchaseReturnDto>>($"api/grn/purchase-returns?{string.Join('&', query)}", cancellationToken) ?? new List<PurchaseReturnDto>();
        }, "Purchase returns");
    }

    public Task<ApiResult<PurchaseReturnDto>> GetPurchaseReturnAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await http.GetFromJsonAsync<PurchaseReturnDto>($"api/grn/purchase-returns/{id}", cancellationToken);
        }, "Purchase return detail");
    }

    /// <summary>
    /// Draft, submit and complete each post the full GrnUpsertDto through PostGrnAsync; only the
    /// route segment and the operation label differ.
    /// </summary>
    public Task<ApiResult<GrnDetailDto>> SaveDraftAsync(GrnUpsertDto request, CancellationToken cancellationToken = default) =>
        PostGrnAsync("draft", request, "Save GRN draft", cancellationToken);

    public Task<ApiResult<GrnDetailDto>> SubmitAsync(GrnUpsertDto request, CancellationToken cancellationToken = default) =>
        PostGrnAsync("submit", request, "Submit GRN for approval", cancellationToken);

    public Task<ApiResult<GrnDetailDto>> ApproveAsync(int id, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Approval is identified by id alone, so the POST carries null content and the updated
            // GRN is read from the response.
            var resp = await http.PostAsync($"api/grn/{id}/approve", null, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(resp);
            return await resp.Content.ReadFromJsonAsync<GrnDetailDto>(cancellationToken);
        }, "Approve GRN");
    }

    public Task<ApiResult<GrnDetailDto>> CompleteAsync(GrnUpsertDto request, CancellationToken cancellationToken = default) =>
        PostGrnAsync("complete", request, "Complete GRN", cancellationToken);

    public Task<ApiResult<PurchaseReturnDto>> CreatePurchaseReturnAsync(PurchaseReturnCreateDto request, CancellationToken cancellationToken = default)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Creation posts to the singular purchase-return route, whereas the list and detail
            // calls use purchase-returns.
            var resp = await http.PostAsJsonAsync("api/grn/purchase-return", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(resp);
            return await resp.Content.ReadFromJsonAsync<PurchaseReturnDto>(cancellationToken);
        }, "Purchase return");
    }

    /// <summary>
    /// The action string becomes the final route segment, so SaveDraftAsync posts to api/grn/draft;
    /// the operation string is the label passed to ExecuteAsync.
    /// </summary>
    private Task<ApiResult<GrnDetailDto>> PostGrnAsync(string action, GrnUpsertDto request, string operation, CancellationToken cancellationToken)
    {
        return ApiClientHelper.ExecuteAsync(async () =>
        {
            var http = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var resp = await http.PostAsJsonAsync($"api/grn/{action}", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(resp);
            return await resp.Content.ReadFromJsonAsync<GrnDetailDto>(cancellationToken);
        }, operation);
    }
}
