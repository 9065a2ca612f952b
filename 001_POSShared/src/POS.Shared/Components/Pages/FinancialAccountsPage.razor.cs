/*
 * Code-behind for a Blazor financial accounts page. It loads an accounting workspace, cashbook
 * transactions, reports and readiness checks, and it posts transfers, journals, periods,
 * reconciliations, supplier payments, opening balances and bank statement imports through
 * FinancialAccountsApiClient. A super admin first picks a client tenant, and SelectClient passes
 * that tenant id to the API client before any workspace loads. _outletId is read by every loader,
 * and the _from/_to range is read by the cashbook, report, governance and audit calls, so a filter
 * change must be followed by the matching reload. Exports build CSV or XML text in memory and pass
 * it to the JavaScript function downloadTextFile.
 */
#pragma warning disable
using System.Net.Http.Json;
using System.Security;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;


namespace POS.Shared.Components.Pages
{
    public partial class FinancialAccountsPage
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private IClientAuthService AuthService { get; set; }
        [Inject] private OwnerAdminApiClient OwnerAdminApi { get; set; }
        [Inject] private JobsheetsApiClient JobsheetsApi { get; set; }
        [Inject] private InvoicesApiClient InvoicesApi { get; set; }
        [Inject] private FinancialAccountsApiClient Api { get; set; }

        /// <summary>
        /// Sets the first-render defaults: the overview tab, page 1 of each list, a one-month
        /// filter window ending today, and dates of today for each form.
        /// </summary>
        public FinancialAccountsPage()
        {
            _loading = true;
            _tab = "overview";
            _reportTab = "trial";
            _operationsView = "money";
            _clientOptions = new();
            _accountPage = 1;
            _mappingPage = 1;
            _periodPage = 1;
            _cashbook = new();
            _from = DateTime.Today.AddMonths(-1);
            _to = DateTime.Today;
            _reconcileDate = DateTime.Today;
            _supplierPaymentDate = DateTime.Today;
            _periodStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Adding one month to the first of the month and then subtracting a day gives the last
            // day of the current month whatever its length, so in a 30-day month _periodEnd falls
            // on day 30.
            _periodEnd = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(-1);
            _workspace = new();
            _reports = new();
            _governance = new();
            _transfer = new();
            _journal = new();
            _reconcile = new();
            _period = new();
            _supplierPayment = new();
            _opening = new();
            _statement = new();
            _openingDate = DateTime.Today;
            _statementDate = DateTime.Today;
            _statementCsv = string.Empty;
            _cashbookPaymentMethod = string.Empty;
            _outstandingPage = 1;
            _outstandingSearch = string.Empty;
            _outstandingRisk = "all";
            _outstandingSort = "newest";
            _borrowView = "all";
        }

        /// <summary>
        /// Opens the settlement dialog prefilled with the jobsheet's balance due. On confirmation
        /// it posts the payment against the jobsheet, then refreshes both the workspace and the
        /// reports so balances agree.
        /// </summary>
        private async Task CollectOutstandingRepair(OutstandingJobsheetDto repair)
        {
            var dialog = await DialogService.ShowAsync<POS.Shared.Components.Dialogs.InvoiceSettlementDialog>(
                "Collect Repair Payment",
                new DialogParameters<POS.Shared.Components.Dialogs.InvoiceSettlementDialog>
                {
                    { d => d.InvoiceNumber, repair.JobsheetNumber },
                    { d => d.CustomerName, repair.CustomerName },
                    { d => d.OutstandingAmount, repair.BalanceDue },
                    { d => d.IsRefund, false },
                    { d => d.SourceLabel, "Repair jobsheet" }
                },
                new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });

            var result = await dialog.Result;
            // A null result, a cancel, or dialog data of another type ends the flow before the
            // busy flag is set or anything is posted.
            if (result is null || result.Canceled || result.Data is not CollectInvoicePaymentDto settlement) return;
            _collectionBusy = true;
            await InvokeAsync(StateHasChanged);
            // Rendering and then yielding lets the busy state show before the API call starts.
            await Task.Yield();

            try
            {
                var operation = await JobsheetsApi.CollectOutstandingAsync(new JobsheetReceivablePaymentDto
                {
                    JobsheetId = repair.JobsheetId,
                    Amount = settlement.Amount,
                    Method = settlement.Method.ToString(),
                    ReferenceNumber = settlement.ReferenceNumber ?? string.Empty
                });
                if (!operation.IsSuccess)
                {
                    Snackbar.Add(operation.ErrorMessage ?? "Unable to collect repair payment.", Severity.Warning);
                    return;
                }

                // showLoader is false, so the page content stays visible during the refresh.
                await LoadWorkspace(showLoader: false);
                await LoadReports();
                Snackbar.Add($"Payment collected for {repair.JobsheetNumber}. Receivable and accounts were updated.", Severity.Success);
            }
            finally
            {
                // The finally block clears the busy flag on the warning return and on exceptions
                // too.
                _collectionBusy = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// A super admin gets only the client list here, and nothing loads until a tenant is
        /// chosen. _loading is cleared by hand on that path because Load is never called.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var currentUser = await AuthService.GetCurrentUserAsync();
            // The comparison ignores case, and a null user is treated as not a super admin.
            _isSuperAdmin = string.Equals(currentUser?.UserType, "SuperAdmin", StringComparison.OrdinalIgnoreCase);
            if (_isSuperAdmin)
            {
                var clientsResult = await OwnerAdminApi.GetClientsAsync();
                // A failed request or null data leaves an empty client list.
                _clientOptions = clientsResult.IsSuccess ? clientsResult.Data ?? [] : [];
                if (!clientsResult.IsSuccess)
                {
                    Snackbar.Add(clientsResult.ErrorMessage ?? "Unable to load client workspaces.", Severity.Warning);
                }

                _loading = false;
                return;
            }

            await Load();
        }

        private Task Load() => LoadWorkspace(showLoader: true);

        /// <summary>
        /// Switches the tenant scope. The outlet filter, paging and every cached data set are
        /// cleared because they belong to the previous tenant. A null or non-positive id only
        /// clears the view.
        /// </summary>
        private async Task SelectClient(int? clientTenantId)
        {
            _clientTenantId = clientTenantId;
            // Setting this on the shared API client scopes its later calls to the chosen tenant.
            Api.ClientTenantId = clientTenantId;
            _outletId = null;
            _accountPage = _mappingPage = _periodPage = 1;
            _workspace = new();
            _cashbook = new();
            _reports = new();
            _governance = new();
            if (clientTenantId.HasValue && clientTenantId.Value > 0)
            {
                await LoadWorkspace(showLoader: true);
            }
        }

        /// <summary>
        /// With showLoader false the refresh runs without the page-wide spinner. On failure
        /// _workspace keeps its previous data and a warning is shown.
        /// </summary>
        private async Task LoadWorkspace(bool showLoader)
        {
            if (showLoader) _loading = true;
            try
            {
                var result = await Api.GetWorkspaceAsync(_outletId);
                if (result.IsSuccess)
                {
                    _workspace = result.Data ?? new();
                    return;
                }
                Snackbar.Add(result.ErrorMessage ?? "Unable to load accounting workspace.", Severity.Warning);
            }
            finally
            {
                // The flag is reset only when this call set it, so a background refresh never ends
                // a spinner started elsewhere.
                if (showLoader) _loading = false;
            }
        }

        /// <summary>
        /// The workspace always reloads. The cashbook reloads only when its tab is showing, and
        /// other tabs pick up the outlet when they are next selected.
        /// </summary>
        private async Task FilterOutlet(int? id)
        {
            _outletId = id;
            _accountPage = 1;
            await Load();
            if (_tab == "cashbook") await LoadCashbook(1);
        }

        /// <summary>
        /// The reports tab always reloads. The operations tab loads reports only while the trial
        /// balance is empty, which serves as the "not loaded yet" test.
        /// </summary>
        private async Task SelectTab(string tab)
        {
            _tab = tab;
            if (tab == "cashbook") await LoadCashbook(1);
            if (tab == "reports") await LoadReports();
            else if (tab == "operations" && _reports.TrialBalance.Count == 0) await LoadReports();
            if (tab == "governance") await LoadGovernance();
        }

        /// <summary>
        /// Uses the same empty trial balance test to load reports just once before the opening
        /// balance form appears.
        /// </summary>
        private async Task OpenStartingBalanceSetup()
        {
            _tab = "operations";
            _operationsView = "opening";
            if (_reports.TrialBalance.Count == 0)
            {
                await LoadReports();
            }
        }

        private Task ReloadCashbook() => LoadCashbook(1);
        private Task CashbookPageChanged(int page) => LoadCashbook(page);

        /// <summary>
        /// Fetches one page of 25 rows using the outlet, account, payment method and date filters.
        /// On failure the previous page stays on screen.
        /// </summary>
        private async Task LoadCashbook(int page)
        {
            _cashbookBusy = true;
            try
            {
                var result = await Api.GetTransactionsAsync(_outletId, _cashbookAccountId, _cashbookPaymentMethod, _from, _to, page, 25);
                if (result.IsSuccess)
                {
                    _cashbook = result.Data ?? new();
                    return;
                }
                Snackbar.Add(result.ErrorMessage ?? "Unable to load transactions.", Severity.Warning);
            }
            finally { _cashbookBusy = false; }
        }

        /// <summary>
        /// Writes the chosen account id onto the passed mapping row itself before saving, then
        /// reloads the workspace after a success.
        /// </summary>
        private async Task SaveMapping(PaymentAccountMappingDto item, int id)
        {
            item.FinancialAccountId = id;
            var result = await Api.SaveMappingAsync(item);
            Toast(result, "Payment routing updated.");
            if (result.IsSuccess) await Load();
        }

        /// <summary>
        /// OccurredAt is stamped with the current UTC time when the form is submitted. The form is
        /// reset only on success, so a rejected transfer can be corrected and sent again.
        /// </summary>
        private async Task SaveTransfer()
        {
            _transfer.OccurredAt = DateTime.UtcNow;
            var result = await Api.TransferAsync(_transfer);
            Toast(result, "Fund transfer posted.");
            if (result.IsSuccess) { _transfer = new(); await Load(); }
        }

        private async Task SaveJournal()
        {
            _journal.OccurredAt = DateTime.UtcNow;
            var result = await Api.JournalAsync(_journal);
            Toast(result, "Balanced journal posted.");
            if (result.IsSuccess) { _journal = new(); await Load(); }
        }

        /// <summary>
        /// Resends the period's own name and dates with ClosePeriod false, scoped to the page's
        /// selected tenant.
        /// </summary>
        private async Task CancelPeriodClose(AccountingPeriodDto period)
        {
            var result = await Api.SavePeriodAsync(new AccountingPeriodUpsertDto
            {
                Id = period.Id,
                ClientTenantId = _clientTenantId,
                Name = period.Name,
                StartDate = period.StartDate,
                EndDate = period.EndDate,
                ClosePeriod = false
            });
            Toast(result, "Closing cancelled. Outlet posting resumes after its next configuration sync.");
            if (result.IsSuccess) await Load();
        }

        private async Task SavePeriod()
        {
            // An empty date picker falls back to today.
            _period.StartDate = _periodStart ?? DateTime.Today; _period.EndDate = _periodEnd ?? DateTime.Today;
            var result = await Api.SavePeriodAsync(_period);
            // The message depends on ClosePeriod, because a close is only requested here and
            // completes after outlet synchronization.
            Toast(result, _period.ClosePeriod
                ? "Close requested. Check the period status; connected outlets must finish synchronization before closing completes."
                : "Accounting period saved.");
            if (result.IsSuccess) { _period = new(); await Load(); }
        }

        private async Task SaveReconciliation()
        {
            _reconcile.StatementDate = _reconcileDate ?? DateTime.Today;
            var result = await Api.ReconcileAsync(_reconcile);
            Toast(result, "Bank reconciliation saved.");
            if (result.IsSuccess) { _reconcile = new(); await Load(); }
        }

        /// <summary>
        /// Clears the supplier, account and amount because they were chosen for the previous
        /// outlet. It also moves the page's outlet filter so the workspace and reports reflect the
        /// new outlet.
        /// </summary>
        private async Task SupplierOutletChanged(int outletId)
        {
            _supplierPayment.OutletId = outletId;
            _supplierPayment.SupplierId = 0;
            _supplierPayment.FinancialAccountId = 0;
            _supplierPayment.Amount = 0;
            _outletId = outletId;
            await LoadWorkspace(false);
            await LoadReports();
        }

        private void SupplierChanged(int supplierId)
        {
            _supplierPayment.SupplierId = supplierId;
            // The amount is reset so a value entered for another supplier is not carried over.
            _supplierPayment.Amount = 0;
        }

        private async Task PaySupplier()
        {
            // Posting is refused with a warning while CanPostSupplierPayment is false.
            if (!CanPostSupplierPayment)
            {
                Snackbar.Add("Select an outlet, supplier, payment account and an amount within the outstanding balance.", Severity.Warning);
                return;
            }

            _supplierPaymentBusy = true;
            try
            {
                _supplierPayment.PaymentDate = _supplierPaymentDate ?? DateTime.Today;
                var result = await Api.PaySupplierAsync(_supplierPayment);
                Toast(result, "Supplier payment posted and supplier balance updated.");
                if (result.IsSuccess)
                {
                    var outletId = _supplierPayment.OutletId;
                    // The form is cleared but keeps its outlet, so the next payment stays in the
                    // same outlet.
                    _supplierPayment = new() { OutletId = outletId };
                    _supplierPaymentDate = DateTime.Today;
                    await LoadWorkspace(false);
                    await LoadReports();
                }
            }
            finally { _supplierPaymentBusy = false; }
        }

        /// <summary>
        /// Reports are refreshed only if they were loaded before, judged by a non-empty trial
        /// balance.
        /// </summary>
        private async Task RefreshAfterOperation()
        {
            await Load();
            if (_reports.TrialBalance.Count > 0) await LoadReports();
        }

        private async Task SaveOpening()
        {
            _opening.AsOfDate = _openingDate ?? DateTime.Today;
            var result = await Api.SetOpeningBalanceAsync(_opening);
            Toast(result, "Opening balance posted.");
            if (result.IsSuccess) { _opening = new(); await Load(); }
        }

        /// <summary>
        /// Parses the pasted rows and stops before calling the API when none are valid. Any
        /// exception becomes a warning message. On success both the request and the pasted text are
        /// cleared.
        /// </summary>
        private async Task ImportStatement()
        {
            try
            {
                _statement.StatementDate = _statementDate ?? DateTime.Today;
                _statement.Lines = ParseStatement(_statementCsv);
                if (_statement.Lines.Count == 0)
                {
                    Snackbar.Add("Paste at least one valid statement row.", Severity.Warning);
                    return;
                }
                var result = await Api.ImportBankStatementAsync(_statement);
                Toast(result, $"{_statement.Lines.Count} statement rows imported and matched.");
                if (result.IsSuccess) { _statement = new(); _statementCsv = string.Empty; await Load(); }
            }
            catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Warning); }
        }

        /// <summary>
        /// A missing range falls back to the last month up to today. The explicit re-render on
        /// success shows the new data at once, and a failure keeps the old reports.
        /// </summary>
        private async Task LoadReports()
        {
            _reportsBusy = true;
            try
            {
                var result = await Api.GetReportsAsync(_outletId, _from ?? DateTime.Today.AddMonths(-1), _to ?? DateTime.Today);
                if (result.IsSuccess)
                {
                    _reports = result.Data ?? new();
                    await InvokeAsync(StateHasChanged);
                    return;
                }
                Snackbar.Add(result.ErrorMessage ?? "Unable to load reports.", Severity.Warning);
            }
            finally { _reportsBusy = false; }
        }

        /// <summary>
        /// Runs the readiness checks over the current outlet and date range, and keeps the previous
        /// result on failure.
        /// </summary>
        private async Task LoadGovernance()
        {
            _governanceBusy = true;
            var result = await Api.GetGovernanceAsync(_outletId, _from ?? DateTime.Today.AddMonths(-1), _to ?? DateTime.Today);
            if (result.IsSuccess) _governance = result.Data ?? new();
            else Snackbar.Add(result.ErrorMessage ?? "Unable to run financial readiness checks.", Severity.Warning);
            _governanceBusy = false;
        }

        /// <summary>
        /// Requests a close for the current filter range. The period name is the start month
        /// formatted as MMM yyyy followed by " close". On success the workspace and checks are
        /// reloaded.
        /// </summary>
        private async Task CloseGovernedPeriod()
        {
            _governanceBusy = true;
            var start = _from ?? DateTime.Today.AddMonths(-1);
            var end = _to ?? DateTime.Today;
            var result = await Api.ClosePeriodGovernedAsync(new GovernedPeriodCloseDto
            {
                StartDate = start,
                EndDate = end,
                Name = $"{start:MMM yyyy} close"
            });
            Toast(result, "Close requested. Check the period status; connected outlets must finish synchronization before closing completes.");
            if (result.IsSuccess)
            {
                await Load();
                await LoadGovernance();
            }
            _governanceBusy = false;
        }

        /// <summary>
        /// Downloads the returned JSON snapshot and shows the first 12 characters of its Sha256
        /// string, then reloads the checks.
        /// </summary>
        private async Task CreateAuditPackage()
        {
            _governanceBusy = true;
            var result = await Api.CreateAuditPackageAsync(_outletId, _from ?? DateTime.Today.AddMonths(-1), _to ?? DateTime.Today);
            if (result.IsSuccess && result.Data is not null)
            {
                await DownloadText(result.Data.FileName, result.Data.Content, "application/json;charset=utf-8");
                // The slice expects Sha256 to hold at least 12 characters.
                Snackbar.Add($"Audit snapshot downloaded · SHA-256 {result.Data.Sha256[..12]}…", Severity.Success);
                await LoadGovernance();
            }
            else Snackbar.Add(result.ErrorMessage ?? "Unable to create audit snapshot.", Severity.Warning);
            _governanceBusy = false;
        }

        /// <summary>
        /// Shared reporter for posting results: it shows the success text, or the server error, or
        /// a generic fallback when the error is null.
        /// </summary>
        private void Toast(ApiResult<bool> result, string success)
            => Snackbar.Add(result.IsSuccess ? success : result.ErrorMessage ?? "Financial operation failed.",
                result.IsSuccess ? Severity.Success : Severity.Warning);

        /// <summary>
        /// Exports only the page already loaded, not the whole filtered set.
        /// </summary>
        private Task ExportJournal() => DownloadCsv("cashbook-page.csv", CashbookCsv(_cashbook.Items));

        /// <summary>
        /// Fetches pages of 100 with the cashbook filters until page reaches TotalPages; when
        /// TotalPages is 0 the loop stops after the first page. Any failed page stops the export
        /// with a warning and no download. The file name uses local time.
        /// </summary>
        private async Task ExportAllJournal()
        {
            _cashbookExportBusy = true;
            try
            {
                var rows = new List<FinancialJournalDto>();
                var page = 1;
                while (true)
                {
                    var result = await Api.GetTransactionsAsync(_outletId, _cashbookAccountId, _cashbookPaymentMethod, _from, _to, page, 100);
                    if (!result.IsSuccess)
                    {
                        Snackbar.Add(result.ErrorMessage ?? "Unable to export filtered transactions.", Severity.Warning);
                        return;
                    }
                    var data = result.Data ?? new();
                    rows.AddRange(data.Items);
                    if (page >= data.TotalPages) break;
                    page++;
                }
                await DownloadCsv($"cashbook-filtered-{DateTime.Now:yyyyMMdd-HHmm}.csv", CashbookCsv(rows));
                Snackbar.Add($"Exported {rows.Count:N0} filtered money movement(s).", Severity.Success);
            }
            finally { _cashbookExportBusy = false; }
        }

        /// <summary>
        /// Text columns are quoted through Csv, while codes, reference fields and amounts are
        /// written raw. An empty sequence yields just the header and a newline.
        /// </summary>
        private static string CashbookCsv(IEnumerable<FinancialJournalDto> rows)
            => "Date,Outlet,Account,Account Code,Payment Method,Type,Reference,Description,Debit (Money Out),Credit (Money In),Balance\n"
               + string.Join("\n", rows.Select(x => $"{x.OccurredAt:yyyy-MM-dd HH:mm},{Csv(x.OutletName)},{Csv(x.AccountName)},{x.AccountCode},{Csv(x.PaymentMethod)},{x.ReferenceType},{x.ReferenceId},{Csv(x.Description)},{x.MoneyOutAmount},{x.MoneyInAmount},{x.RunningBalance}"));

        /// <summary>
        /// Writes one row per trial balance entry with its debit, credit and balance.
        /// </summary>
        private Task ExportLedgerSummary()
            => DownloadCsv("ledger-summary.csv", "Account,Code,Type,Outlet,Debit,Credit,Balance\n" + string.Join("\n", _reports.TrialBalance.Select(x => $"{Csv(x.AccountName)},{x.AccountCode},{x.AccountType},{Csv(x.OutletName)},{x.Debit},{x.Credit},{x.Balance}")));

        /// <summary>
        /// Writes a five-column chart with balances. The outlet name goes into the Description
        /// column.
        /// </summary>
        private Task ExportZoho()
            => DownloadCsv("zoho-books-chart-and-balances.csv", "Account Name,Account Code,Account Type,Description,Balance\n" + string.Join("\n", _reports.TrialBalance.Select(x => $"{Csv(x.AccountName)},{x.AccountCode},{x.AccountType},{Csv(x.OutletName)},{x.Balance}")));

        /// <summary>
        /// Wraps one LEDGER element per trial balance entry in an import envelope. Names and types
        /// are escaped, and each balance is written with two decimals.
        /// </summary>
        private Task ExportTally()
        {
            var ledgers = string.Join("", _reports.TrialBalance.Select(x => $"<LEDGER NAME=\"{Xml(x.AccountName)}\"><PARENT>{Xml(x.AccountType)}</PARENT><OPENINGBALANCE>{x.Balance:0.00}</OPENINGBALANCE></LEDGER>"));
            var xml = "<ENVELOPE><HEADER><TALLYREQUEST>Import Data</TALLYREQUEST></HEADER><BODY><IMPORTDATA><REQUESTDESC><REPORTNAME>All Masters</REPORTNAME></REQUESTDESC><REQUESTDATA>" + ledgers + "</REQUESTDATA></IMPORTDATA></BODY></ENVELOPE>";
            return DownloadText("tally-ledgers.xml", xml, "application/xml;charset=utf-8");
        }

        /// <summary>
        /// Both helpers depend on downloadTextFile being registered in the page's JavaScript.
        /// </summary>
        private Task DownloadCsv(string name, string csv) => JS.InvokeVoidAsync("downloadTextFile", name, csv, "text/csv;charset=utf-8").AsTask();
        private Task DownloadText(string name, string content, string type) => JS.InvokeVoidAsync("downloadTextFile", name, content, type).AsTask();
        /// <summary>
        /// Escapes XML special characters for element text and attribute values, and null becomes
        /// an empty string.
        /// </summary>
        private static string Xml(string value) => SecurityElement.Escape(value ?? string.Empty) ?? string.Empty;

        /// <summary>
        /// Each line needs at least five comma-separated fields and a first field that parses as a
        /// date; other lines are skipped. The fields used are date, description, reference, and the
        /// last two as debit and credit. For example, a row with a valid date followed by
        /// Fee,R1,x,12.50,0 gives debit 12.50 and credit 0, and x is ignored.
        /// </summary>
        private static List<BankStatementLineDto> ParseStatement(string csv)
        {
            var lines = new List<BankStatementLineDto>();
            foreach (var row in (csv ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                // Trim also drops a trailing carriage return left by splitting on '\n' alone.
                var p = row.Trim().Split(',');
                if (p.Length >= 5 && DateTime.TryParse(p[0].Trim(), out var date))
                {
                    // An amount that fails to parse becomes 0 instead of rejecting the row.
                    decimal.TryParse(p[^2].Trim(), out var debit); decimal.TryParse(p[^1].Trim(), out var credit);
                    lines.Add(new() { TransactionDate = date, Description = p[1].Trim(), ReferenceNumber = p[2].Trim(), DebitAmount = debit, CreditAmount = credit });
                }
            }
            return lines;
        }

        /// <summary>
        /// Wraps the value in quotes and doubles embedded quotes, so Ann "A" becomes "Ann ""A"""
        /// and a null becomes "".
        /// </summary>
        private static string Csv(string? value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
