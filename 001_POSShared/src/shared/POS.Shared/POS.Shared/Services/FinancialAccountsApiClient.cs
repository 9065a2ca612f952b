/*
 * Wraps the financial-accounts HTTP API. Each public method builds a path under
 * api/financial-accounts, gets an authorized HttpClient from ApiClientHelper, sends one request
 * and passes that work to ApiClientHelper.ExecuteAsync with a short label. Reads build their query
 * string in a list that starts with the tenant filter from AddTenant, and they fall back to an
 * empty DTO when the JSON body is null. Most writes go through PostAsync, which first writes
 * ClientTenantId into the request body by reflection. ClientTenantId is the only shared state, so
 * setting it scopes every later call to that tenant.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using POS.Shared.Dtos;
using POS.Shared.Helpers;

namespace POS.Shared.Services
{
    /// <summary>
    /// Apart from ClientTenantId, instances keep no state between calls, and each method asks the
    /// factory for a new authorized client.
    /// </summary>
    public class FinancialAccountsApiClient
    {
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private readonly IClientAuthService _clientAuthService;
        /// <summary>
        /// Both dependencies are only ever handed on to
        /// ApiClientHelper.CreateAuthorizedClientAsync.
        /// </summary>
        public FinancialAccountsApiClient(System.Net.Http.IHttpClientFactory factory, IClientAuthService auth)
        {
            _httpClientFactory = factory;
            _clientAuthService = auth;
        }

        /// <summary>
        /// Tenant whose books are read or written. When set, it is added to every
        /// query and copied into request bodies that carry a ClientTenantId.
        /// </summary>
        public int? ClientTenantId { get; set; }

        /// <summary>
        /// Adds the tenant filter only for a positive id. Null, zero or a negative value leave the
        /// list unchanged, while ClientTenantId 7 adds "clientTenantId=7".
        /// </summary>
        private void AddTenant(List<string> query)
        {
            if (ClientTenantId is > 0) query.Add($"clientTenantId={ClientTenantId}");
        }

        /// <summary>
        /// Writes ClientTenantId into the body's public property of that name through reflection,
        /// which changes the caller's object in place.
        /// </summary>
        private void ApplyTenant<T>(T body)
        {
            var property = body?.GetType().GetProperty("ClientTenantId");
            // Returns early when no positive tenant is set, the body is null, or it has no
            // writable ClientTenantId. A string body, such as the reversal reason, stops here
            // because string has no such property.
            if (ClientTenantId is not > 0 || body == null || property == null || !property.CanWrite) return;
            // Only int and int? properties are set. A property of any other type, such as long or
            // string, is left as it is and no error is raised.
            if (property.PropertyType == typeof(int))
            {
                property.SetValue(body, ClientTenantId.Value);
                return;
            }
            if (property.PropertyType == typeof(int?)) property.SetValue(body, (int?)ClientTenantId.Value);
        }

        /// <summary>
        /// Dates are sent in round-trip "O" format and URL-escaped, because that format contains
        /// colons and may contain a plus sign in the offset.
        /// </summary>
        public Task<ApiResult<FinancialAccountSummaryDto>> GetAsync(int? outletId = null, DateTime? from = null,
            DateTime? to = null, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string>(); AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                if (from.HasValue) query.Add("fromDate=" + Uri.EscapeDataString(from.Value.ToString("O")));
                if (to.HasValue) query.Add("toDate=" + Uri.EscapeDataString(to.Value.ToString("O")));
                // With no tenant and no filters the list is empty and the path ends in a bare "?".
                // With tenant 7 and outlet 3 it becomes
                // api/financial-accounts?clientTenantId=7&outletId=3.
                var path = "api/financial-accounts?" + string.Join("&", query);
                // GetFromJsonAsync throws on a non-success status, so failures reach ExecuteAsync
                // as exceptions, and a null JSON body is replaced by an empty summary.
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<FinancialAccountSummaryDto>(path, token)
                       ?? new FinancialAccountSummaryDto();
            }, "Financial accounts");

        public Task<ApiResult<FinancialAccountDto>> SaveAsync(FinancialAccountUpsertDto request, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                // ApplyTenant runs before serialization, so the posted JSON already carries the
                // tenant id.
                ApplyTenant(request); var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService);
                var response = await client.PostAsJsonAsync("api/financial-accounts", request, token);
                // The status check runs before the body is read as an account.
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                // Unlike the read methods there is no fallback here, so a null JSON body gives
                // null as the result value.
                return await response.Content.ReadFromJsonAsync<FinancialAccountDto>(token);
            }, "Save financial account");

        public Task<ApiResult<AccountingWorkspaceDto>> GetWorkspaceAsync(int? outletId = null, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string>(); AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                var path = "api/financial-accounts/workspace?" + string.Join("&", query);
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<AccountingWorkspaceDto>(path, token)
                       ?? new AccountingWorkspaceDto();
            }, "Accounting workspace");

        /// <summary>
        /// pageNumber and pageSize are sent on every call, even when zero. The id filters are added
        /// only when positive, and the payment method only when it is not blank.
        /// </summary>
        public Task<ApiResult<FinancialJournalPageDto>> GetTransactionsAsync(int? outletId, int? financialAccountId,
            string? paymentMethod, DateTime? from, DateTime? to, int pageNumber, int pageSize,
            CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string> { $"pageNumber={pageNumber}", $"pageSize={pageSize}" };
                AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                if (financialAccountId > 0) query.Add($"financialAccountId={financialAccountId}");
                if (!string.IsNullOrWhiteSpace(paymentMethod)) query.Add("paymentMethod=" + Uri.EscapeDataString(paymentMethod));
                // These dates use yyyy-MM-dd, so any time of day is dropped and only the calendar
                // day reaches the server, unlike GetAsync, which keeps the full timestamp.
                if (from.HasValue) query.Add($"fromDate={from.Value:yyyy-MM-dd}");
                if (to.HasValue) query.Add($"toDate={to.Value:yyyy-MM-dd}");
                var path = "api/financial-accounts/transactions?" + string.Join("&", query);
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<FinancialJournalPageDto>(path, token)
                       ?? new FinancialJournalPageDto();
            }, "Account transactions");

        /// <summary>
        /// Uses the same paging and day-only date handling as GetTransactionsAsync, but filters by
        /// operation type instead of account.
        /// </summary>
        public Task<ApiResult<FinancialOperationPageDto>> GetOperationsAsync(int? outletId, string? operationType,
            DateTime? from, DateTime? to, int pageNumber, int pageSize, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string> { $"pageNumber={pageNumber}", $"pageSize={pageSize}" };
                AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                if (!string.IsNullOrWhiteSpace(operationType)) query.Add("operationType=" + Uri.EscapeDataString(operationType));
                if (from.HasValue) query.Add($"fromDate={from.Value:yyyy-MM-dd}");
                if (to.HasValue) query.Add($"toDate={to.Value:yyyy-MM-dd}");
                var path = "api/financial-accounts/operations?" + string.Join("&", query);
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<FinancialOperationPageDto>(path, token)
                       ?? new FinancialOperationPageDto();
            }, "Financial operations");

        /// <summary>
        /// A null JSON body yields an empty list, so callers can enumerate the result without a
        /// null check.
        /// </summary>
        public Task<ApiResult<List<FinancialStaffDto>>> GetFinancialStaffAsync(int? outletId, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string>(); AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                var path = "api/financial-accounts/staff?" + string.Join("&", query);
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<List<FinancialStaffDto>>(path, token)
                       ?? new List<FinancialStaffDto>();
            }, "Payroll employees");

        public Task<ApiResult<bool>> PostFinancialOperationAsync(FinancialOperationCreateDto r, CancellationToken token = default) => PostAsync("operations", r, "Post financial operation", token);

        /// <summary>
        /// The reason string is the JSON body, serialized as a quoted string, and the operation id
        /// travels in the path.
        /// </summary>
        public Task<ApiResult<bool>> ReverseFinancialOperationAsync(long id, string reason, CancellationToken token = default)
            => PostAsync($"operations/{id}/reverse", reason, "Reverse financial operation", token);

        public Task<ApiResult<FinancialReportDto>> GetReportsAsync(int? outletId, DateTime from, DateTime to, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService);
                // Financial reports are point-in-time calculations. A unique cache key
                // plus NoCache/NoStore prevents an older browser/server response from
                // masking a just-posted entry.
                var path = $"api/financial-accounts" +
                           $"/reports?fromDate={from:yyyy-MM-dd}&toDate={to:yyyy-MM-dd}" +
                           $"{(ClientTenantId is > 0 ? $"&clientTenantId={ClientTenantId}" : "")}" +
                           $"{(outletId > 0 ? $"&outletId={outletId}" : "")}" +
                           $"&fresh={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
                // The request is built by hand because GetFromJsonAsync offers no way to set
                // per-request cache headers.
                using var request = new HttpRequestMessage(HttpMethod.Get, path);
                request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue
                {
                    NoCache = true,
                    NoStore = true
                };
                // ResponseHeadersRead returns once the headers arrive, and ReadFromJsonAsync then
                // streams the body. Both using declarations dispose the request and response when
                // the lambda ends.
                using var response = await client.SendAsync(
                    request, HttpCompletionOption.ResponseHeadersRead, token);
                // The status is checked before any attempt to parse the report body.
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                return await response.Content.ReadFromJsonAsync<FinancialReportDto>(token)
                       ?? new FinancialReportDto();
            }, "Financial reports");

        /// <summary>
        /// Each of these posts its body to the named sub-path through PostAsync and reports only
        /// whether it completed, not any data the server returns.
        /// </summary>
        public Task<ApiResult<bool>> TransferAsync(FinancialTransferRequestDto r, CancellationToken token = default) => PostAsync("transfers", r, "Transfer funds", token);
        public Task<ApiResult<bool>> JournalAsync(ManualJournalRequestDto r, CancellationToken token = default) => PostAsync("journals", r, "Post journal", token);
        public Task<ApiResult<bool>> SaveMappingAsync(PaymentAccountMappingDto r, CancellationToken token = default) => PostAsync("payment-mappings", r, "Save payment routing", token);
        public Task<ApiResult<bool>> SavePeriodAsync(AccountingPeriodUpsertDto r, CancellationToken token = default) => PostAsync("periods", r, "Save accounting period", token);
        public Task<ApiResult<bool>> ReconcileAsync(BankReconciliationSaveDto r, CancellationToken token = default) => PostAsync("reconciliations", r, "Save reconciliation", token);

        public Task<ApiResult<bool>> PaySupplierAsync(SupplierPaymentRequestDto r, CancellationToken token = default) => PostAsync("supplier-payments", r, "Pay supplier", token);
        public Task<ApiResult<bool>> SetOpeningBalanceAsync(OpeningBalanceRequestDto r, CancellationToken token = default) => PostAsync("opening-balances", r, "Set opening balance", token);
        public Task<ApiResult<bool>> ImportBankStatementAsync(BankStatementImportDto r, CancellationToken token = default) => PostAsync("bank-statements", r, "Import bank statement", token);

        /// <summary>
        /// Built like GetReportsAsync but without the fresh stamp or cache headers, so a cached
        /// response is not ruled out here. The request is sent through GetFromJsonAsync.
        /// </summary>
        public Task<ApiResult<FinancialGovernanceDto>> GetGovernanceAsync(int? outletId, DateTime from, DateTime to,
            CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService);
                var path = $"api/financial-accounts" +
                           $"/governance?fromDate={from:yyyy-MM-dd}&toDate={to:yyyy-MM-dd}" +
                           $"{(ClientTenantId is > 0 ? $"&clientTenantId={ClientTenantId}" : "")}" +
                           $"{(outletId > 0 ? $"&outletId={outletId}" : "")}";
                return await client.GetFromJsonAsync<FinancialGovernanceDto>(path, token)
                       ?? new FinancialGovernanceDto();
            }, "Financial governance");

        public Task<ApiResult<bool>> ClosePeriodGovernedAsync(GovernedPeriodCloseDto r, CancellationToken token = default)
            => PostAsync("governance/close", r, "Close period", token);

        /// <summary>
        /// Creates the package with a POST that has no content, so every input travels in the query
        /// string.
        /// </summary>
        public Task<ApiResult<FinancialAuditPackageDto>> CreateAuditPackageAsync(int? outletId,
            DateTime from, DateTime to, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var client = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService);
                // Unlike reports and governance, these dates keep the time of day, using escaped
                // round-trip format.
                var path = $"api/financial-accounts" +
                           $"/audit-package?fromDate={Uri.EscapeDataString(from.ToString("O"))}" +
                           $"&toDate={Uri.EscapeDataString(to.ToString("O"))}" +
                           $"{(ClientTenantId is > 0 ? $"&clientTenantId={ClientTenantId}" : "")}" +
                           $"{(outletId > 0 ? $"&outletId={outletId}" : "")}";
                var response = await client.PostAsync(path, null, token);
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                // There is no fallback for a null body, so the result value may be null.
                return await response.Content.ReadFromJsonAsync<FinancialAuditPackageDto>(token);
            }, "Create audit package");

        /// <summary>
        /// Same query building as GetWorkspaceAsync, and an empty DTO stands in for a null body.
        /// </summary>
        public Task<ApiResult<FinancialControlWorkspaceDto>> GetControlsAsync(int? outletId, CancellationToken token = default)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                var query = new List<string>(); AddTenant(query);
                if (outletId > 0) query.Add($"outletId={outletId}");
                var path = "api/financial-accounts/controls?" + string.Join("&", query);
                return await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService)).GetFromJsonAsync<FinancialControlWorkspaceDto>(path, token)
                       ?? new FinancialControlWorkspaceDto();
            }, "Financial controls");
        /// <summary>
        /// These follow the same PostAsync pattern as the transfer and journal methods above.
        /// </summary>
        public Task<ApiResult<bool>> SaveRecurringExpenseAsync(RecurringExpenseDto r, CancellationToken token = default) => PostAsync("recurring-expenses", r, "Save recurring expense", token);
        public Task<ApiResult<bool>> SaveBudgetAsync(FinancialBudgetDto r, CancellationToken token = default) => PostAsync("budgets", r, "Save budget", token);
        public Task<ApiResult<bool>> AllocateReceivableAsync(ReceivableAllocationDto r, CancellationToken token = default) => PostAsync("receivable-allocations", r, "Allocate receivable", token);
        public Task<ApiResult<bool>> SaveAccountantIntegrationAsync(AccountantIntegrationDto r, CancellationToken token = default) => PostAsync("accountant-integrations", r, "Save accountant integration", token);
        public Task<ApiResult<bool>> SaveApprovalThresholdAsync(FinancialApprovalThresholdDto r, CancellationToken token = default) => PostAsync("approval-thresholds", r, "Save approval threshold", token);

        /// <summary>
        /// Shared write path for the bool-returning methods. The generic type keeps the body's real
        /// type for serialization, and the label is passed straight to ExecuteAsync.
        /// </summary>
        private Task<ApiResult<bool>> PostAsync<T>(string path, T body, string label, CancellationToken token)
            => ApiClientHelper.ExecuteAsync(async () =>
            {
                // The tenant must be written before PostAsJsonAsync serializes the body, otherwise
                // the JSON would go out without it.
                ApplyTenant(body);
                var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _clientAuthService))
                    .PostAsJsonAsync("api/financial-accounts/" + path, body, token);
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                // The response body is never read. True is returned once the status check has run.
                return true;
            }, label);
    }
}
