/*
 * Wraps the server's inventory and inter-outlet stock transfer endpoints for the outlet client,
 * returning each outcome as an ApiResult. Read calls fetch JSON with an authorised HttpClient and
 * substitute an empty object or list when the body is null. Stock-changing commands (adjust,
 * transfer, dispatch, receive) go through SendRecoverableAsync and SendSavedAsync. These save the
 * request in browser storage through a JS module before posting and remove it once the server
 * confirms or rejects it. A command left behind by a failed or interrupted send is replayed by
 * RetryPendingAsync with its original OperationId. A per-instance semaphore keeps these sends one
 * at a time.
 */
using System.Net;
using System.Text.Json;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using POS.Shared.Dtos;
using POS.Shared.Exceptions;

namespace POS.Shared.Services;

/// <summary>
/// Typed API wrapper for <c>/api/inventory</c>. Each call delegates HTTP and
/// error parsing to <see cref="ApiClientHelper"/>, so an outlet receives
/// a clear message instead of a transport exception.
/// </summary>
public class InventoryApiClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IClientAuthService _authService;
    private readonly IJSRuntime _jsRuntime;
    private readonly IOutletConnectivityService? _connectivity;
    /// <summary>
    /// Allows one recoverable stock command at a time per instance, so the read, compare, save,
    /// post and remove steps on the stored command never interleave.
    /// </summary>
    private readonly SemaphoreSlim commandGate = new(1, 1);
    /// <summary>
    /// Base route shared by the transfer queries, route creation and the dispatch/receive commands.
    /// </summary>
    private const string TransfersPath = "api/outlet-stock-transfers";

    public InventoryApiClient(
        IHttpClientFactory httpClientFactory,
        IClientAuthService authService,
        IJSRuntime jsRuntime,
        IOutletConnectivityService? connectivity = null)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
        _jsRuntime = jsRuntime;
        // When no connectivity service is supplied, SendSavedAsync falls back to the HttpClient's
        // base address as the endpoint authority.
        _connectivity = connectivity;
    }

    /// <summary>Returns the stock summary for the branch bound to the session.</summary>
    public Task<ApiResult<InventoryOverviewDto>> GetOverviewAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // A null JSON body becomes an empty overview rather than a failure; the read methods
            // below do the same with their own DTO or list.
            return await client.GetFromJsonAsync<InventoryOverviewDto>("api/inventory", cancellationToken)
                   ?? new InventoryOverviewDto();
        }, "Inventory");

    /// <summary>Returns inventory classified into cost batches by stock IN movements.</summary>
    public Task<ApiResult<InventoryValuationDto>> GetValuationAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<InventoryValuationDto>("api/inventory/valuation", cancellationToken)
                   ?? new InventoryValuationDto();
        }, "Inventory valuation");

    /// <summary>Returns remaining stock quantity grouped by age in days.</summary>
    public Task<ApiResult<InventoryAgeingReportDto>> GetAgeingAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<InventoryAgeingReportDto>("api/inventory/ageing", cancellationToken)
                   ?? new InventoryAgeingReportDto();
        }, "Inventory ageing");

    /// <summary>Returns products needing replenishment using ROP, target stock or par.</summary>
    public Task<ApiResult<InventoryReorderReportDto>> GetReorderSuggestionsAsync(CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<InventoryReorderReportDto>("api/inventory/reorder", cancellationToken)
                   ?? new InventoryReorderReportDto();
        }, "Reorder suggestions");

    /// <summary>Returns the equivalent-unit stock ledger for one product.</summary>
    public Task<ApiResult<List<StockLedgerLineDto>>> GetLedgerAsync(
        StockLedgerFilterDto filter, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // The product id and take are always sent; optional filters are added only when set.
            // With ProductId 5, Take 50 and a FromDate, the URL is
            // api/inventory/ledger?productId=5&take=50&fromDate=… The date is converted to UTC,
            // formatted with the round-trip "O" pattern and escaped so characters such as ':' and
            // '+' survive the query string.
            var query = new List<string> { $"productId={filter.ProductId}", $"take={filter.Take}" };
            if (filter.ProductVariantId is { } variant) query.Add($"productVariantId={variant}");
            if (filter.OutletId is { } outlet) query.Add($"outletId={outlet}");
            if (filter.FromDate is { } from) query.Add($"fromDate={Uri.EscapeDataString(from.ToUniversalTime().ToString("O"))}");
            if (filter.ToDate is { } to) query.Add($"toDate={Uri.EscapeDataString(to.ToUniversalTime().ToString("O"))}");
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<StockLedgerLineDto>>(
                       $"api/inventory/ledger?{string.Join('&', query)}", cancellationToken)
                   ?? new List<StockLedgerLineDto>();
        }, "Stock ledger");

    /// <summary>Returns recent inventory changes with source references and reasons.</summary>
    public Task<ApiResult<List<InventoryAuditLogDto>>> GetAuditAsync(int take = 100, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            return await client.GetFromJsonAsync<List<InventoryAuditLogDto>>($"api/inventory/audit?take={take}", cancellationToken)
                   ?? new List<InventoryAuditLogDto>();
        }, "Inventory audit");

    /// <summary>Searches fractional and packaged stock items for an outlet.</summary>
    public Task<ApiResult<List<InventoryProductDto>>> SearchItemsAsync(
        int outletId, string search, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // A null search is sent as an empty string so the query parameter is always present.
            return await client.GetFromJsonAsync<List<InventoryProductDto>>(
                       $"api/inventory/items/search?outletId={outletId}&search={Uri.EscapeDataString(search ?? string.Empty)}",
                       cancellationToken)
                   ?? new List<InventoryProductDto>();
        }, "Inventory item search");

    /// <summary>Records a signed count or waste correction for an inventory item.</summary>
    public Task<ApiResult<bool>> AdjustStockAsync(InventoryAdjustmentDto request, CancellationToken cancellationToken = default)
        => SendRecoverableAsync("adjust", request, () => request.OperationId = Guid.NewGuid(), cancellationToken);

    /// <summary>Moves stock between two outlets owned by the same client tenant.</summary>
    public Task<ApiResult<bool>> TransferStockAsync(InventoryTransferDto request, CancellationToken cancellationToken = default)
        => SendRecoverableAsync("transfer", request, () => request.OperationId = Guid.NewGuid(), cancellationToken);

    /// <summary>Maps a catalogue tax group to accounting and classification fields.</summary>
    public Task<ApiResult<bool>> MapTaxAsync(InventoryTaxMappingDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/inventory/tax-map", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Inventory tax mapping");

    /// <summary>Controls whether a product or packaged variant can be sold.</summary>
    public Task<ApiResult<bool>> SetAvailabilityAsync(InventoryAvailabilityDto request, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            var response = await client.PostAsJsonAsync("api/inventory/availability", request, cancellationToken);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Inventory availability");

    /// <summary>
    /// Raised when a recoverable command starts sending and again when it finishes, so UI can
    /// refresh its pending or sending state.
    /// </summary>
    public event Action? PendingCommandChanged;
    public bool IsSendingCommand { get; private set; }

    /// <summary>
    /// Builds the storage key for saved commands from tenant, user type and user id, so one
    /// signed-in user never sees another user's pending stock request on a shared device.
    /// </summary>
    private async Task<string> RecoveryScopeAsync() => await _authService.GetCurrentUserAsync() is { } p
        ? $"inventory:{p.ClientTenantId}:{p.UserType}:{p.UserId}"
        : throw new UnauthorizedAccessException("Sign in to recover the stock request.");

    public async Task<PendingInventoryCommand?> GetPendingAsync()
    {
        // Returns null when nobody is signed in instead of letting RecoveryScopeAsync throw.
        if (await _authService.GetCurrentUserAsync() == null) return null;
        IJSObjectReference store = await _jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/POS.Shared/billing-recovery.js");
        try
        {
            // The imported module is disposed in the finally block whether or not the read
            // succeeds.
            return await store.InvokeAsync<PendingInventoryCommand?>("read", await RecoveryScopeAsync());
        }
        finally { await store.DisposeAsync(); }
    }

    /// <summary>
    /// Reads the saved command outside the gate and replays it with recovery set. SendSavedAsync
    /// re-reads storage under the gate, so if another send resolved it in between, the retry fails
    /// with "already resolved".
    /// </summary>
    public Task<ApiResult<bool>> RetryPendingAsync(CancellationToken ct = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        await SendSavedAsync(
            await GetPendingAsync() ?? throw new InvalidOperationException("No stock request is awaiting confirmation."),
            recovery: true, ct);
        return true;
    }, "Stock recovery");

    private Task<ApiResult<bool>> SendRecoverableAsync(
        string path, object request, Action confirmed, CancellationToken ct) => ApiClientHelper.ExecuteAsync(async () =>
        {
            // The request must serialise with an OperationId property holding a Guid; GetProperty
            // throws otherwise. That id becomes the stored command's Id.
            var element = JsonSerializer.SerializeToElement(request);
            await SendSavedAsync(new PendingInventoryCommand
            {
                Id = element.GetProperty("OperationId").GetGuid(),
                Path = path,
                Request = element
            }, false, ct);
            // Runs only when SendSavedAsync returns normally; after any exception the request
            // keeps its OperationId, so a retry of the same change carries the same id.
            confirmed();
            return true;
        }, "Stock");

    private async Task SendSavedAsync(PendingInventoryCommand command, bool recovery, CancellationToken ct)
    {
        // The wait sits outside the try, so a cancelled wait never reaches the finally that
        // releases the semaphore.
        await commandGate.WaitAsync(ct);
        try
        {
            string user = await RecoveryScopeAsync();
            IJSObjectReference store = await _jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/POS.Shared/billing-recovery.js");
            try
            {
                // Any command already stored for this user decides the next step: a normal send
                // either reuses it or is refused, while a recovery requires it to exist.
                PendingInventoryCommand? current = await store.InvokeAsync<PendingInventoryCommand>("read", user);
                if (current is not null)
                {
                    // A new request matches the stored one only if the path is the same and the
                    // canonical JSON, ignoring OperationId, is equal. In that case the stored
                    // command and its original id are resent. Any other stock change is refused
                    // until the saved one is retried or resolved.
                    if (!recovery && (current.Path != command.Path ||
                        BillingRequestFingerprint.CanonicalJson(current.Request, "OperationId") !=
                        BillingRequestFingerprint.CanonicalJson(command.Request, "OperationId")))
                    {
                        throw new BusinessRuleException("A stock request is awaiting confirmation. Use Retry saved request before making another stock change.");
                    }
                    command = current;
                }
                else if (recovery) throw new InvalidOperationException("This request was already resolved.");
                // The command is checked before any network call: it needs a non-empty Id equal to
                // the OperationId inside its body and one of the four known paths. This also
                // guards against altered entries read back from browser storage.
                if (command.Id == Guid.Empty || command.Request.GetProperty("OperationId").GetGuid() != command.Id ||
                    command.Path is not ("adjust" or "transfer" or "dispatch" or "receive"))
                {
                    throw new InvalidOperationException("The saved stock request is invalid.");
                }

                HttpClient client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
                try
                {
                // The endpoint authority is the connectivity service's active base address or else
                // the client's base address, with any trailing slash trimmed so comparisons stay
                // consistent.
                string? activeAuthority = _connectivity?.GetActiveApiBaseAddress() is { } activeBase
                    ? activeBase.AbsoluteUri.TrimEnd('/') : client.BaseAddress?.AbsoluteUri.TrimEnd('/');
                string authority = activeAuthority ?? throw new InvalidOperationException("The outlet endpoint is not configured.");
                // A stored command is bound to the endpoint it was first sent to. Replaying it
                // against a different one is refused, and a command with no authority yet takes
                // the current one.
                if (command.Authority.Length > 0 && command.Authority != authority)
                    throw new BusinessRuleException("Reconnect to the original outlet endpoint to recover the stock request.");
                command.Authority = authority;
                // Sends the expected authority with the request. The header is added to this
                // per-call client, which is disposed afterwards.
                client.DefaultRequestHeaders.Add("X-GaldaNo-Expected-Authority", authority);
                // The command is saved before the POST, so a crash, closed tab or lost connection
                // mid-request leaves it in storage for RetryPendingAsync.
                await store.InvokeVoidAsync("save", user, command);
                IsSendingCommand = true;
                PendingCommandChanged?.Invoke();

                // dispatch and receive post to api/outlet-stock-transfers/{path}; adjust and
                // transfer post to api/inventory/{path}.
                string baseRoute = command.Path is "dispatch" or "receive" ? TransfersPath : "api/inventory";
                using HttpResponseMessage response = await client.PostAsJsonAsync(
                    $"{baseRoute}/{command.Path}", command.Request, ct);
                // 400 and 422 mean the server rejected the body, so resending the same command
                // cannot succeed. It is removed before EnsureSuccessOrThrowFriendlyAsync raises
                // the error. Other failures leave it stored for a retry.
                if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.UnprocessableEntity)
                {
                    await store.InvokeVoidAsync("remove", user, command.Id);
                }
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                // Removed only after a success status; reaching here means the server accepted the
                // command.
                await store.InvokeVoidAsync("remove", user, command.Id);
                }
                finally
                {
                    client.Dispose();
                }
            }
            finally { await store.DisposeAsync(); }
        }
        catch (JSException ex) { throw new InvalidOperationException("Stock recovery storage is unavailable on this device.", ex); }
        finally { IsSendingCommand = false; commandGate.Release(); PendingCommandChanged?.Invoke(); }
    }

    // --- Inter-Outlet Stock Transfers / Orders -----------------------------

    /// <summary>Returns outlets eligible for stock transfer configuration.</summary>
    public Task<ApiResult<List<OutletStockOutletDto>>> GetTransferConfigurationOutletsAsync()
        => TransferGet<List<OutletStockOutletDto>>("configuration/outlets");

    /// <summary>Returns products and variants available for transfer configuration at an outlet.</summary>
    public Task<ApiResult<List<OutletStockChoiceDto>>> GetTransferChoicesAsync(int outlet)
        => TransferGet<List<OutletStockChoiceDto>>($"configuration/items?outletId={outlet}");

    /// <summary>Returns the stock transfer routes mapped for an outlet.</summary>
    public Task<ApiResult<List<OutletStockRouteDto>>> GetTransferRoutesAsync(int outlet)
        => TransferGet<List<OutletStockRouteDto>>($"routes?outletId={outlet}");

    /// <summary>Returns stock transfers relevant to an outlet.</summary>
    public Task<ApiResult<List<OutletStockTransferView>>> GetStockTransfersAsync(int outlet, int page = 1)
        => TransferGet<List<OutletStockTransferView>>($"?outletId={outlet}&page={page}");

    /// <summary>
    /// Read helper shared by the transfer queries; T needs a parameterless constructor so a null
    /// body yields an empty result. These calls take no cancellation token.
    /// </summary>
    private Task<ApiResult<T>> TransferGet<T>(string path) where T : new()
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            // Removes the slash before a leading query, so GetStockTransfersAsync(1) requests
            // api/outlet-stock-transfers?outletId=1&page=1 instead of
            // api/outlet-stock-transfers/?outletId=1&page=1.
            return await client.GetFromJsonAsync<T>($"{TransfersPath}/{path}".Replace("/?", "?")) ?? new T();
        }, "Stock transfers");

    /// <summary>Creates a stock route mapping for an outlet.</summary>
    public Task<ApiResult<OutletStockRouteDto>> CreateStockRouteAsync(OutletStockRouteDto route)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService);
            using var response = await client.PostAsJsonAsync($"{TransfersPath}/configuration/routes", route);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // A success status with an empty body is treated as a failure, because the caller
            // needs the created route back.
            return await response.Content.ReadFromJsonAsync<OutletStockRouteDto>()
                   ?? throw new InvalidOperationException("The transfer mapping response was incomplete.");
        }, "Transfer mapping");

    /// <summary>Dispatches stock from one outlet to another.</summary>
    public Task<ApiResult<bool>> DispatchStockAsync(OutletStockDispatchRequest request, CancellationToken ct = default)
        => SendRecoverableAsync("dispatch", request, () => request.OperationId = Guid.NewGuid(), ct);

    /// <summary>Receives a dispatched stock transfer at the destination outlet.</summary>
    public Task<ApiResult<bool>> ReceiveStockAsync(OutletStockReceiptRequest request, CancellationToken ct = default)
        => SendRecoverableAsync("receive", request, () => request.OperationId = Guid.NewGuid(), ct);
}
