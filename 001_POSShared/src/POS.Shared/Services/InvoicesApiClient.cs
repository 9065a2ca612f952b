/*
 * Sends invoice creation and payment collection to the billing API, saving each command through a
 * browser JavaScript module so a request whose result never arrived can be sent again, and also
 * runs read-only invoice, report and accounting-readiness queries. CreateAsync and
 * CollectPaymentAsync wrap their DTO in a PendingBillingCommand and pass it to
 * SendBillingCommandAsync; RetryPendingBillingAsync reads the saved command back and resends it in
 * recovery mode. A single-slot semaphore serializes billing sends, and storage is keyed per
 * tenant, user type and user id. IsSendingCommand and PendingCommandChanged let the UI follow an
 * in-flight send.
 */
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Exceptions;
using System.Net.Http.Json;
using Microsoft.JSInterop;
using System.Linq;

namespace POS.Shared.Services;

public class InvoicesApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService, Microsoft.JSInterop.IJSRuntime jsRuntime, IOutletConnectivityService? connectivity = null)
{
    private IHttpClientFactory httpClientFactory = httpClientFactory;
    private IClientAuthService authService = authService;
    private Microsoft.JSInterop.IJSRuntime jsRuntime = jsRuntime;
    /// <summary>
    /// Lets one billing send run at a time in this instance, so the read, compare, save, post and
    /// remove steps on the stored command never interleave.
    /// </summary>
    private readonly SemaphoreSlim commandGate = new(1, 1);
    private IOutletConnectivityService? connectivity = connectivity;

    public event Action? PendingCommandChanged;
    public bool IsSendingCommand { get; private set; }

    /// <summary>
    /// Throws instead of returning null, so every storage access inside a send requires a signed-in
    /// user; the key joins tenant id, user type and user id with colons.
    /// </summary>
    private async Task<string> RecoveryScopeAsync()
    {
        var user = await authService.GetCurrentUserAsync() ?? throw new UnauthorizedAccessException("Sign in to recover billing requests.");
        return $"{user.ClientTenantId}:{user.UserType}:{user.UserId}";
    }

    /// <summary>
    /// Imports the module on each call; callers dispose the reference with await using.
    /// </summary>
    private Task<Microsoft.JSInterop.IJSObjectReference> RecoveryModuleAsync() => jsRuntime.InvokeAsync<Microsoft.JSInterop.IJSObjectReference>("import", "./_content/POS.Shared/billing-recovery.js").AsTask();
    public async Task<PendingBillingCommand?> GetPendingBillingAsync()
    {
        // Signed-out users get null here rather than the exception RecoveryScopeAsync would raise.
        if (await authService.GetCurrentUserAsync() is null) return null;
        try { await using var module = await RecoveryModuleAsync(); return await module.InvokeAsync<PendingBillingCommand?>("read", await RecoveryScopeAsync()); }
        catch (Microsoft.JSInterop.JSException ex) { throw new InvalidOperationException("The saved billing request cannot be read from this device.", ex); }
    }
    /// <summary>
    /// The saved command is read before the gate is entered and read again under it; if another
    /// send removed it meanwhile, recovery mode fails with "already resolved".
    /// </summary>
    public Task<ApiResult<InvoiceDetailDto>> RetryPendingBillingAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await SendBillingCommandAsync(await GetPendingBillingAsync() ?? throw new InvalidOperationException("There is no billing request awaiting confirmation."), true, cancellationToken), "Billing recovery");
    /// <summary>
    /// Compares commands by invoice id plus canonical JSON of the invoice or payment with CommandId
    /// (and InvoiceDate for invoices) left out, so resubmitting the same bill with a new command id
    /// or date counts as the same contents.
    /// </summary>
    private static string Contents(PendingBillingCommand command) =>
        $"{command.InvoiceId}:{(command.Invoice is not null ? BillingRequestFingerprint.CanonicalJson(command.Invoice, "CommandId", "InvoiceDate") : BillingRequestFingerprint.CanonicalJson(command.Payment, "CommandId"))}";
    private async Task<InvoiceDetailDto> SendBillingCommandAsync(PendingBillingCommand command, bool recovery, CancellationToken ct)
    {
        await commandGate.WaitAsync(ct);
        try
        {
            var key = await RecoveryScopeAsync();
            await using var storage = await RecoveryModuleAsync();
            var existing = await storage.InvokeAsync<PendingBillingCommand?>("read", key);
            // When a command is already stored, a new submission with different contents is
            // refused; with equal contents the stored command, keeping its original Id and
            // Authority, is sent instead of the new one.
            if (existing is not null)
            {
                if (!recovery && Contents(existing) != Contents(command)) throw new BusinessRuleException("A previous bill or payment is awaiting confirmation. Use Retry saved request before submitting another bill.");
                command = existing;
            }
            else if (recovery) throw new InvalidOperationException("This billing request was already resolved.");
            using var http = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            // Prefers the connectivity service's active address over the client's base address;
            // trimming the trailing slash keeps comparisons with a stored Authority stable.
            var authority = (connectivity?.GetActiveApiBaseAddress() ?? http.BaseAddress)?.AbsoluteUri.TrimEnd('/') ?? throw new InvalidOperationException("The billing endpoint is not configured.");
            // A saved command is bound to the first endpoint it was sent to, so a retry against
            // any other endpoint is refused.
            if (!string.IsNullOrEmpty(command.Authority) && command.Authority != authority) throw new BusinessRuleException("Reconnect to the original outlet endpoint to recover this saved billing request.");
            command.Authority = authority;
            http.DefaultRequestHeaders.Add("X-GaldaNo-Expected-Authority", authority);
            // Saved before the POST so that a lost response or closed page still leaves a copy for
            // RetryPendingBillingAsync.
            await storage.InvokeVoidAsync("save", key, command);
            IsSendingCommand = true; PendingCommandChanged?.Invoke();
            // A command without an invoice is a payment and goes to the invoice-specific payments
            // path.
            using var response = command.Invoice is null ? await http.PostAsJsonAsync($"api/invoices/{command.InvoiceId}/payments", command.Payment, ct)
                : await http.PostAsJsonAsync("api/invoices", command.Invoice, ct);
            // Removes the saved command on 400 or 422, since resending the same contents would be
            // rejected again; other failures keep it for retry before the next line throws.
            if (response.StatusCode is System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.UnprocessableEntity) await storage.InvokeVoidAsync("remove", key, command.Id);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            // An unreadable body throws while the command is still saved, so a retry can recover
            // the result.
            var result = await response.Content.ReadFromJsonAsync<InvoiceDetailDto>(ct) ?? throw new InvalidOperationException("The billing response was incomplete. Retry the saved request to recover its result.");
            // The saved command is removed only after a successful response has been parsed.
            await storage.InvokeVoidAsync("remove", key, command.Id);
            return result;
        }
        catch (Microsoft.JSInterop.JSException jsException) { throw new InvalidOperationException("Billing recovery storage is unavailable on this device. Restore browser storage and retry.", jsException); }
        finally { IsSendingCommand = false; commandGate.Release(); PendingCommandChanged?.Invoke(); }
    }

    /// <summary>
    /// A null body becomes an empty list; GetByIdAsync below passes a null detail through
    /// unchanged.
    /// </summary>
    public Task<ApiResult<List<InvoiceListDto>>> GetAllAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<List<InvoiceListDto>>("api/invoices", cancellationToken) ?? [], "Invoices");
    public Task<ApiResult<List<InvoiceListDto>>> GetByShiftAsync(int shiftId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<List<InvoiceListDto>>($"api/invoices/shift/{shiftId}", cancellationToken) ?? [], "Shift invoices");
    public Task<ApiResult<InvoiceDetailDto>> GetByIdAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<InvoiceDetailDto>($"api/invoices/{id}", cancellationToken), "Invoice detail");
    public Task<ApiResult<SalesReportDto>> GetSalesReportAsync(SalesReportRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<SalesReportDto>($"api/invoices/reports/sales?{BuildReportQuery(request)}", cancellationToken) ?? new SalesReportDto(), "Sales report");
    public Task<ApiResult<ProfitLossReportDto>> GetProfitLossReportAsync(SalesReportRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () => await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<ProfitLossReportDto>($"api/invoices/reports/profit-loss?{BuildReportQuery(request)}", cancellationToken) ?? new ProfitLossReportDto(), "Profit loss report");
    public Task<ApiResult<InvoiceDetailDto>> CreateAsync(CreateInvoiceDto request, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(() => SendBillingCommandAsync(new() { Id = request.CommandId, Invoice = request }, false, cancellationToken), "Invoice creation");
    /// <summary>
    /// The invoice date is sent in round-trip "O" format and escaped, and payment methods are
    /// appended only when any are given.
    /// </summary>
    public Task<ApiResult<InvoiceAccountingReadinessDto>> GetAccountingReadinessAsync(int outletId, DateTime invoiceDate, IEnumerable<PaymentMethod> paymentMethods, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService).GetFromJsonAsync<InvoiceAccountingReadinessDto>(
            $"api/invoices/accounting-readiness?outletId={outletId}&invoiceDate={Uri.EscapeDataString(invoiceDate.ToString("O"))}{BuildPaymentMethodsQuery(paymentMethods)}",
            cancellationToken) ?? new InvoiceAccountingReadinessDto(), "Invoice accounting readiness");
    private static string BuildPaymentMethodsQuery(IEnumerable<PaymentMethod> paymentMethods)
    {
        // Distinct drops repeated methods before joining with commas, and an empty collection
        // yields an empty value.
        var value = string.Join(',', paymentMethods.Distinct());
        // The comma list is escaped as one value; an empty list omits the parameter entirely.
        return string.IsNullOrWhiteSpace(value) ? string.Empty : $"&paymentMethods={Uri.EscapeDataString(value)}";
    }
    public Task<ApiResult<InvoiceDetailDto>> CollectPaymentAsync(int invoiceId, CollectInvoicePaymentDto request, CancellationToken cancellationToken = default) =>
        ApiClientHelper.ExecuteAsync(() => SendBillingCommandAsync(new() { Id = request.CommandId, InvoiceId = invoiceId, Payment = request }, false, cancellationToken), "Invoice settlement");

    /// <summary>
    /// Period is always included, dates only when set, and outletId only when positive, so null,
    /// zero or negative ids are left out; period "month" with outlet 3 and no dates gives
    /// "period=month&amp;outletId=3".
    /// </summary>
    private static string BuildReportQuery(SalesReportRequestDto request)
    {
        var parts = new List<string>
        {
            $"period={Uri.EscapeDataString(request.Period)}"
        };

        if (request.FromDate.HasValue)
            parts.Add($"fromDate={Uri.EscapeDataString(request.FromDate.Value.ToString("O"))}");

        if (request.ToDate.HasValue)
            parts.Add($"toDate={Uri.EscapeDataString(request.ToDate.Value.ToString("O"))}");

        if (request.OutletId is > 0)
            parts.Add($"outletId={request.OutletId.Value}");

        return string.Join("&", parts);
    }
}
