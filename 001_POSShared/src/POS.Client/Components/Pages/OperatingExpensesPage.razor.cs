/*
 * A Blazor page for recording, browsing and exporting operating expenses, with its markup built by
 * hand in BuildRenderTree instead of Razor. On first load it fetches the currency settings, the
 * outlets, the financial accounts and one page of expenses, in that order. Filter fields, paging
 * fields, the entry form and the active tab live in private fields that the event handlers change
 * and the render methods read. A save runs ValidateForm, fills the DTO from the form fields, calls
 * the API, resets the ledger filters to show the saved row, and reloads. The exports fetch up to
 * 5000 rows with the current filters, then build CSV text or printable HTML and hand it to the
 * browser through JS interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Services;
using POS.Shared.Constants;
using System.Net;
using System.Text;
using POS.Shared.Utilities;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Both routes open the same component, and only authenticated users can reach it. PosMainLayout
/// wraps the page.
/// </summary>
[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/operating-expenses")]
[Route("/owner-admin/operating-expenses")]
public class OperatingExpensesPage : ComponentBase
{
    /// <summary>
    /// The period names are the button captions in the toolbar, the values stored in _period, the
    /// switch keys in ResolveDates and, except for Custom, the text RangeLabel shows.
    /// </summary>
    private const string TodayPeriod = "Today";
    private const string MonthPeriod = "Month";
    private const string QuarterPeriod = "Quarter";
    private const string YearPeriod = "Year";
    private const string CustomPeriod = "Custom";
    /// <summary>
    /// These are tab keys, not captions. They are stored in _activeExpenseTab and compared by
    /// BuildRenderTree and ExpenseTabClass to decide which section to render and which tab button
    /// is highlighted.
    /// </summary>
    private const string ExpenseEntryTab = "entry";
    private const string ExpenseLedgerTab = "ledger";
    private const string ExpenseCategoryTab = "category";

    /// <summary>
    /// Services filled in by Blazor dependency injection. They are always set before
    /// OnInitializedAsync runs, so the null-forgiving initializers are never read.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = null!;
    [Inject] private FinancialAccountsApiClient FinancialAccountsApiClient { get; set; } = null!;
    [Inject] private OperatingExpensesApiClient ExpensesApiClient { get; set; } = null!;

    /// <summary>
    /// The last page of expenses plus its summary and paging numbers. The hero, summary tiles,
    /// ledger, category table and pager all read it, and LoadAsync replaces it on each fetch.
    /// </summary>
    private OperatingExpenseListResultDto _result = new();
    /// <summary>
    /// The DTO that the entry form edits directly. Id greater than zero means an existing expense
    /// is being edited, which changes the form header and adds the New button.
    /// </summary>
    private OperatingExpenseUpsertDto _form = NewForm();
    private List<OutletDto> _outlets = [];
    private List<FinancialAccountDto> _financialAccounts = [];
    /// <summary>
    /// Monthly view is the starting filter. SetPeriodAsync, ClearLedgerFiltersAsync,
    /// ShowAllSavedAsync and ResetLedgerFiltersForSavedExpense all change it.
    /// </summary>
    private string _period = MonthPeriod;
    /// <summary>
    /// Custom range bounds. ResolveDates reads them only while _period is Custom. They start at the
    /// first of the current month through today, the same range Month resolves to.
    /// </summary>
    private DateTime? _fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime? _toDate = DateTime.Today;
    /// <summary>
    /// Kept apart from _form.ExpenseDate because the date picker works with a nullable date.
    /// SaveAsync copies it into the DTO and uses today if it is null.
    /// </summary>
    private DateTime? _formDate = DateTime.Today;
    /// <summary>
    /// Outlets picked in the form's multi-select, kept distinct, positive and sorted by
    /// OnFormOutletSelectionChanged. The number of entries controls whether payment accounts can be
    /// listed at all.
    /// </summary>
    private List<int> _formOutletIds = [];
    /// <summary>
    /// Id of the chosen cash or bank account. Zero means none is chosen. SaveAsync and ValidateForm
    /// look it up in FormPaymentAccounts rather than in all accounts.
    /// </summary>
    private int _paymentAccountId;
    /// <summary>
    /// Ledger outlet filter. Zero stands for all outlets and is sent to the API as null.
    /// </summary>
    private int _outletId;
    /// <summary>
    /// Ledger category filter, holding a report category name rather than a purpose code. An empty
    /// string means all categories.
    /// </summary>
    private string _categoryFilter = string.Empty;
    private string _search = string.Empty;
    /// <summary>
    /// _errorMessage feeds the ApiUnavailableAlert at the top and is overwritten by every API
    /// call's result. _ledgerMessage is set only by a failed expense fetch and is shown inside the
    /// ledger card.
    /// </summary>
    private string? _errorMessage;
    private string? _ledgerMessage;
    /// <summary>
    /// One-based page number and rows per page sent to the API. LoadAsync replaces both with the
    /// values the response reports.
    /// </summary>
    private int _pageNumber = 1;
    private int _pageSize = 10;
    /// <summary>
    /// _isLoading shows the ReportLoader. _isSaving disables the Save button until the save call
    /// returns.
    /// </summary>
    private bool _isLoading;
    private bool _isSaving;
    /// <summary>
    /// The ledger tab opens first. SaveAsync switches back to it after a successful save, and Edit
    /// switches to the entry tab.
    /// </summary>
    private string _activeExpenseTab = ExpenseLedgerTab;
    /// <summary>
    /// Looks only at the current page. The PDF and EXCEL buttons are disabled when this page is
    /// empty, even though an export fetches every matching row.
    /// </summary>
    private bool HasExpenses => _result.Expenses.Any();
    /// <summary>
    /// For preset periods this is just the name, such as "Month". For Custom it is the formatted
    /// range, for example "01 Mar 2024 - 15 Mar 2024". A null bound formats as empty text.
    /// </summary>
    private string RangeLabel => _period == CustomPeriod ? $"{_fromDate:dd MMM yyyy} - {_toDate:dd MMM yyyy}" : _period;
    /// <summary>
    /// Takes the first category in the summary as returned by the API, so "top" depends on the
    /// server's ordering. Shows "-" when there are no categories.
    /// </summary>
    private string TopCategoryLabel => _result.Summary.Categories.FirstOrDefault()?.Category ?? "-";
    /// <summary>
    /// Builds the text shown above the ledger and in the empty-table messages from the resolved
    /// date range, the outlet label, and the category and search terms when they are present. Blank
    /// filters are left out. Parts are joined with " | ", so a search for " rent " under All
    /// outlets gives "range | All outlets | Search: rent".
    /// </summary>
    private string ActiveFilterLabel
    {
        get
        {
            var (from, to) = ResolveDates();
            var parts = new List<string> { $"{from:dd MMM yyyy} - {to:dd MMM yyyy}", SelectedOutletLabel };
            if (!string.IsNullOrWhiteSpace(_categoryFilter)) parts.Add(_categoryFilter);
            if (!string.IsNullOrWhiteSpace(_search)) parts.Add($"Search: {_search.Trim()}");
            return string.Join(" | ", parts);
        }
    }
    /// <summary>
    /// Uses the response's page figures, not the requested ones. For example, page 2 of 3 with 10
    /// per page and 25 rows reads "Page 2 of 3 | 11-20 of 25".
    /// </summary>
    private string ExpensePageLabel => _result.TotalCount == 0
        ? "No rows"
        : $"Page {_result.PageNumber} of {_result.TotalPages} | {FirstRowLabel}-{LastRowLabel} of {_result.TotalCount}";
    /// <summary>
    /// One-based index of the first row on the page: (page - 1) * size + 1, so page 3 at size 10
    /// gives 21. It stays 0 when there are no rows.
    /// </summary>
    private int FirstRowLabel => _result.TotalCount == 0 ? 0 : ((_result.PageNumber - 1) * _result.PageSize) + 1;
    /// <summary>
    /// Capped at the total so the last partial page reads correctly. Page 3 at size 10 with 25 rows
    /// gives min(25, 30) = 25.
    /// </summary>
    private int LastRowLabel => Math.Min(_result.TotalCount, _result.PageNumber * _result.PageSize);
    /// <summary>
    /// A new set is built on each render for the MudSelect's SelectedValues parameter. The list
    /// stays the source of truth.
    /// </summary>
    private IReadOnlyCollection<int> FormOutletSelection => _formOutletIds.ToHashSet();
    /// <summary>
    /// Lists accounts only when exactly one outlet is selected. It keeps active Asset accounts of
    /// that outlet whose code is exactly CASH or BANK. With zero or several outlets it is empty, so
    /// the Pay-from list is empty and ValidateForm rejects the form. The query runs again on each
    /// use, so it always reflects the current selection.
    /// </summary>
    private IEnumerable<FinancialAccountDto> FormPaymentAccounts => _formOutletIds.Count == 1
        ? _financialAccounts.Where(x => x.IsActive
            && x.OutletId == _formOutletIds[0]
            && x.AccountType == "Asset"
            && (x.Code == "CASH" || x.Code == "BANK"))
        : [];
    /// <summary>
    /// Helper text under Pay from. Like FormPaymentAccounts, it depends only on whether exactly one
    /// outlet is chosen.
    /// </summary>
    private string PayFromHelp => _formOutletIds.Count == 1
        ? "The selected outlet account is credited in the balanced ledger."
        : "Select one outlet first to load its cash and bank accounts.";
    /// <summary>
    /// Used as the multi-select's ToStringFunc to turn an outlet id into "Name (Code)". An id not
    /// found in _outlets gives an empty string.
    /// </summary>
    private string FormatExpenseOutlet(int outletId) =>
        _outlets.FirstOrDefault(x => x.Id == outletId) is { } outlet ? $"{outlet.Name} ({outlet.Code})" : string.Empty;
    /// <summary>
    /// Joins the chip labels for the outlet multi-select and drops blank ones, such as labels from
    /// ids that FormatExpenseOutlet could not resolve.
    /// </summary>
    private string FormatSelectedOutletLabels(IReadOnlyList<string> labels) =>
        string.Join(", ", labels.Where(x => !string.IsNullOrWhiteSpace(x)));
    /// <summary>
    /// ToStringFunc for the Pay-from select. It shows the account name with its formatted balance,
    /// or an empty string for 0 or an unknown id.
    /// </summary>
    private string FormatPaymentAccount(int accountId) =>
        _financialAccounts.FirstOrDefault(x => x.Id == accountId) is { } account
            ? $"{account.Name} · {Money(account.Balance)}"
            : string.Empty;
    /// <summary>
    /// Label for the outlet multi-select. No outlets reads as business-wide. Otherwise it shows
    /// only a count; FormOutletScopeSummary gives the names.
    /// </summary>
    private string FormOutletScopeLabel => _formOutletIds.Count == 0
        ? "Outlet scope - Business-wide"
        : $"Outlet scope - {_formOutletIds.Count} selected";
    /// <summary>
    /// Order here is the order of the period buttons in the toolbar.
    /// </summary>
    private static readonly string[] Periods = [TodayPeriod, MonthPeriod, QuarterPeriod, YearPeriod, CustomPeriod];
    /// <summary>
    /// Report category names from the shared catalog, used for the ledger filter. The entry form
    /// uses the catalog's purpose codes instead, and Edit maps between the two.
    /// </summary>
    private static readonly IReadOnlyList<string> Categories = ExpensePurposeCatalog.ReportCategories;

    /// <summary>
    /// Runs once when the page is created. The calls are sequential because the loader title and
    /// outlet labels need their data before the expense page renders. Each helper records its own
    /// errors instead of throwing on a failed response.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Set before the first await so the first render, which happens while these awaits are
        // pending, already shows the loader.
        _isLoading = true;
        await CurrencyDisplay.LoadAsync();
        await LoadOutletsAsync();
        await LoadFinancialAccountsAsync();
        // _period is Month here, so the custom-range check in LoadAsync cannot return early and
        // leave _isLoading true.
        await LoadAsync();
    }

    /// <summary>
    /// A failed call leaves the account list empty, which also empties every Pay-from list. The
    /// error shows as a warning snackbar only when the API gave a message.
    /// </summary>
    private async Task LoadFinancialAccountsAsync()
    {
        var result = await FinancialAccountsApiClient.GetAsync();
        // A success with no data also becomes an empty list.
        _financialAccounts = result.IsSuccess ? result.Data?.Accounts ?? [] : [];
        if (!result.IsSuccess && !string.IsNullOrWhiteSpace(result.ErrorMessage))
        {
            Snackbar.Add(result.ErrorMessage, Severity.Warning);
        }
    }

    /// <summary>
    /// Outlets feed the filter and form selects and the outlet labels. A missing list becomes
    /// empty.
    /// </summary>
    private async Task LoadOutletsAsync()
    {
        var outletsResult = await OwnerAdminApiClient.GetOutletsAsync();
        _outlets = outletsResult.Data ?? [];
        // This error goes to the top alert, and LoadAsync overwrites it with the expense call's
        // result right after.
        _errorMessage = outletsResult.ErrorMessage;
    }

    /// <summary>
    /// Fetches one page of expenses with the current filters and stores the result for every
    /// section of the page. An invalid custom range stops here with a warning, keeps the old
    /// result, and leaves _isLoading as it was. The finally block clears the loading flag even when
    /// the API call throws. The exception still propagates to the caller.
    /// </summary>
    private async Task LoadAsync()
    {
        // Only a Custom range with both dates set can be reversed. The preset periods always end
        // on today.
        if (_period == CustomPeriod && _fromDate is not null && _toDate is not null
            && _fromDate.Value > _toDate.Value)
        {
            Snackbar.Add("From date cannot be after to date.", Severity.Warning);
            return;
        }

        _isLoading = true;
        // Forces a render before the fetch so the loader appears at once, even when this is called
        // from an event handler that has not re-rendered yet.
        await InvokeAsync(StateHasChanged);

        try
        {
            var (from, to) = ResolveDates();
            // Take is sent as 5000 together with the page settings. GetExportResultAsync sends the
            // same filter shape, differing only in its page settings.
            var result = await ExpensesApiClient.GetAsync(new OperatingExpenseFilterDto
            {
                FromDate = from,
                ToDate = to,
                OutletId = _outletId > 0 ? _outletId : null,
                Category = _categoryFilter,
                Search = _search,
                Take = 5000,
                PageNumber = _pageNumber,
                PageSize = _pageSize
            });

            // A failed call with no data resets the page to an empty result, so old rows are not
            // shown under a new filter.
            _result = result.Data ?? new OperatingExpenseListResultDto();
            // Takes back the page number and size from the response, so any value the server
            // adjusted is used by the pager buttons and the next request.
            _pageNumber = _result.PageNumber;
            _pageSize = _result.PageSize;
            _errorMessage = result.ErrorMessage;
            // Cleared on success so an old failure message disappears once a fetch works.
            _ledgerMessage = result.IsSuccess ? null : result.ErrorMessage;
            if (!result.IsSuccess && !string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                Snackbar.Add(result.ErrorMessage, Severity.Warning);
            }
        }
        finally
        {
            // Only the loading flag is restored here. The re-render comes from the event callback
            // or the lifecycle method that awaited this call.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Saves the form in this order: validate, copy the form fields into _form, send it, then on
    /// success reset the ledger filters to where the new row will appear, clear the form, switch to
    /// the ledger and reload. A validation failure returns before _isSaving is set, so the button
    /// never gets stuck disabled. The finally block re-enables Save even when the API call throws.
    /// </summary>
    private async Task SaveAsync()
    {
        var validationError = ValidateForm();
        if (!string.IsNullOrWhiteSpace(validationError))
        {
            Snackbar.Add(validationError, Severity.Warning);
            return;
        }

        // Disables the Save button, through RenderEntryForm, while the request is pending so
        // repeated clicks do not send duplicates.
        _isSaving = true;

        try
        {
            // The picker can be cleared to null, in which case today's date is used.
            _form.ExpenseDate = _formDate ?? DateTime.Today;
            // The selection is normalized again in case it was set somewhere other than
            // OnFormOutletSelectionChanged, such as Edit. The DTO gets a distinct, positive,
            // sorted list.
            _form.OutletIds = _formOutletIds
                .Where(id => id > 0)
                .Distinct()
                .OrderBy(id => id)
                .ToList();
            // The single-outlet field is filled only when exactly one outlet is listed, otherwise
            // it is null. ValidateForm has already required exactly one.
            _form.OutletId = _form.OutletIds.Count == 1 ? _form.OutletIds[0] : null;
            // First throws if no account matches. ValidateForm checked that the account is in
            // FormPaymentAccounts, and nothing changes the selection between the two calls.
            var paymentAccount = FormPaymentAccounts.First(x => x.Id == _paymentAccountId);
            _form.PaymentAccountId = paymentAccount.Id;
            // Payment method comes from the account code, ignoring case. CASH gives "Cash", and
            // anything else in the list, which can only be BANK, gives "Bank Transfer".
            _form.PaymentMethod = paymentAccount.Code.Equals("CASH", StringComparison.OrdinalIgnoreCase)
                ? "Cash" : "Bank Transfer";

            var result = await ExpensesApiClient.SaveAsync(_form);
            _errorMessage = result.ErrorMessage;

            if (result.IsSuccess)
            {
                // Prefers the outlet name the server returned. If the response has none, it uses
                // the names of the selected outlets.
                var savedOutletScope = result.Data?.OutletName ?? FormOutletScopeSummary;
                Snackbar.Add(
                    $"Operating expense saved in {savedOutletScope}.",
                    Severity.Success);
                // Runs before ResetForm because it reads the saved DTO, not the form, to choose
                // the period that will contain the new row.
                ResetLedgerFiltersForSavedExpense(result.Data);
                ResetForm();
                _activeExpenseTab = ExpenseLedgerTab;
                // Reloads with the filters just reset, so the saved expense should be on page 1 of
                // the ledger.
                await LoadAsync();
            }
            else if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                Snackbar.Add(result.ErrorMessage, Severity.Warning);
            }
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Returns the first failing rule's message, or null when all pass, so the user fixes one
    /// problem at a time in this order: category, description, outlet count, payment account,
    /// amount, tax. SaveAsync depends on the outlet and account checks, because after them
    /// FormPaymentAccounts.First cannot throw.
    /// </summary>
    private string? ValidateForm()
    {
        if (string.IsNullOrWhiteSpace(_form.Category))
        {
            return "Select an expense category.";
        }

        if (string.IsNullOrWhiteSpace(_form.Description))
        {
            return "Enter a short expense description.";
        }

        // A multi-outlet or business-wide selection is rejected here, because payment accounts are
        // tied to one outlet.
        if (_formOutletIds.Count != 1)
        {
            return "Select one outlet so the exact cash or bank account can be used.";
        }

        // Checks against the filtered list, not all accounts, so an account id left over from a
        // different outlet fails.
        if (!FormPaymentAccounts.Any(x => x.Id == _paymentAccountId))
            return "Select the outlet account this expense was paid from.";

        // Zero is rejected, but tax may be zero.
        if (_form.Amount <= 0)
        {
            return "Expense amount must be greater than zero.";
        }

        if (_form.TaxAmount < 0)
        {
            return "Expense tax cannot be negative.";
        }

        return null;
    }

    /// <summary>
    /// Deletes by id with no prompt in this method, then reloads the current filters and page on
    /// success. A failure only shows the API message. The ledger stays as it was.
    /// </summary>
    private async Task DeleteAsync(int id)
    {
        var result = await ExpensesApiClient.DeleteAsync(id);
        _errorMessage = result.ErrorMessage;

        if (result.IsSuccess)
        {
            Snackbar.Add("Operating expense removed.", Severity.Success);
            await LoadAsync();
        }
        else if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
        {
            Snackbar.Add(result.ErrorMessage, Severity.Warning);
        }
    }

    /// <summary>
    /// Builds the report HTML from a fresh export fetch and asks the posPrint.printHtml browser
    /// function to open it. That function returns false when the window cannot open, which selects
    /// the popup warning instead of the success message.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        var report = await GetExportResultAsync();
        // The last argument "report" and the title are passed unchanged to the browser function.
        var opened = await JSRuntime.InvokeAsync<bool>(
            "posPrint.printHtml",
            "Operating Expenses Report",
            BuildReportHtml(report),
            "report");

        // Message and severity are both chosen from the same flag, so a success message always
        // goes with Severity.Success.
        Snackbar.Add(opened
            ? "Operating expenses report opened for PDF export."
            : "Browser blocked the export window. Allow popups and try again.",
            opened ? Severity.Success : Severity.Warning);
    }

    /// <summary>
    /// Writes the export rows as CSV, one line per expense, and downloads it through
    /// posPrint.downloadText. Text columns are quoted with Csv, and money columns use two decimals
    /// without currency formatting so spreadsheets read them as numbers.
    /// </summary>
    private async Task ExportExcelAsync()
    {
        var report = await GetExportResultAsync();
        var csv = new StringBuilder();
        // The header has twelve columns and matches the order of the values appended below. Adding
        // a field needs both lines changed.
        csv.AppendLine("Date,Category,Description,Vendor,Outlet,Payment Method,Amount,GST/Tax,Total,Reference,Recurring,Notes");

        foreach (var expense in report.Expenses)
        {
            // The date is formatted as "dd MMM yyyy" text, for example "05 Mar 2024". The
            // recurring flag becomes Yes or No.
            csv.AppendLine(string.Join(",",
                Csv(expense.ExpenseDate.ToString("dd MMM yyyy")),
                Csv(expense.Category),
                Csv(expense.Description),
                Csv(expense.VendorName),
                Csv(expense.OutletName),
                Csv(expense.PaymentMethod),
                expense.Amount.ToString("0.00"),
                expense.TaxAmount.ToString("0.00"),
                expense.TotalAmount.ToString("0.00"),
                Csv(expense.ReferenceNumber),
                Csv(expense.IsRecurring ? "Yes" : "No"),
                Csv(expense.Notes)));
        }

        // The file name carries the local time to the minute, for example
        // operating-expenses-20240305-1430.csv.
        await JSRuntime.InvokeVoidAsync(
            "posPrint.downloadText",
            $"operating-expenses-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            csv.ToString(),
            "text/csv;charset=utf-8");
        Snackbar.Add("Operating expenses CSV downloaded.", Severity.Success);
    }

    /// <summary>
    /// Repeats the ledger filter but asks for page 1 with 5000 rows, so the export covers every
    /// matching row up to that limit rather than the visible page. When the call returns no data it
    /// falls back to the current page result.
    /// </summary>
    private async Task<OperatingExpenseListResultDto> GetExportResultAsync()
    {
        var (from, to) = ResolveDates();
        var result = await ExpensesApiClient.GetAsync(new OperatingExpenseFilterDto
        {
            FromDate = from,
            ToDate = to,
            OutletId = _outletId > 0 ? _outletId : null,
            Category = _categoryFilter,
            Search = _search,
            Take = 5000,
            PageNumber = 1,
            PageSize = 5000
        });

        // The fallback keeps an export from failing outright. It then holds only the rows already
        // shown.
        return result.Data ?? _result;
    }

    /// <summary>
    /// Builds the printable report as an HTML string: a header with the range, outlet, generation
    /// time and total, then summary, category and ledger tables through ReportHtmlTableBuilder,
    /// then a footer line. Text written directly here is HTML-encoded with Html. Table cells are
    /// passed as plain strings to the builder.
    /// </summary>
    private string BuildReportHtml(OperatingExpenseListResultDto report)
    {
        var html = new StringBuilder();
        html.Append("""<main class="shift-report-print sales-performance-print"><header><div><span>Finance Report</span><h1>Operating Expenses</h1>""");
        // The range and outlet labels come from the page's current filters, not from the report
        // data.
        html.Append($"<p>{Html(RangeLabel)} | {Html(SelectedOutletLabel)}</p>");
        html.Append($"<p>Generated {Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))}</p></div>");
        html.Append($"""<div class="print-badge"><small>Total Overhead</small><strong>{Html(Money(report.Summary.Amount))}</strong></div></header>""");

        // Two metric/value pairs per row. The outlet label here also comes from the page filter.
        ReportHtmlTableBuilder.AppendTable(html, "Expense Summary",
            ["Metric", "Value", "Metric", "Value"],
            [
                ["Entries", report.Summary.Count.ToString(), "Amount before GST", Money(report.Summary.Amount)],
                ["Expense GST / tax", Money(report.Summary.TaxAmount), "Total paid", Money(report.Summary.TotalAmount)],
                ["Top category", report.Summary.Categories.FirstOrDefault()?.Category ?? "-", "Outlet", SelectedOutletLabel]
            ]);

        // One row per category in the order the API returned them.
        ReportHtmlTableBuilder.AppendTable(html, "Category Breakdown",
            ["Category", "Entries", "Amount", "GST / Tax", "Total"],
            report.Summary.Categories.Select(category => new[]
            {
                category.Category,
                category.Count.ToString(),
                Money(category.Amount),
                Money(category.TaxAmount),
                Money(category.TotalAmount)
            }).ToArray());

        // Blank vendor and reference values show as "-". Outlet, notes and the recurring flag are
        // left out of this table, although the CSV has them.
        ReportHtmlTableBuilder.AppendTable(html, "Expense Ledger",
            ["Date", "Category", "Description", "Vendor", "Payment", "Amount", "GST", "Total", "Reference"],
            report.Expenses.Select(expense => new[]
            {
                expense.ExpenseDate.ToString("dd MMM yyyy"),
                expense.Category,
                expense.Description,
                DisplayOrDash(expense.VendorName),
                expense.PaymentMethod,
                Money(expense.Amount),
                Money(expense.TaxAmount),
                Money(expense.TotalAmount),
                DisplayOrDash(expense.ReferenceNumber)
            }).ToArray());

        html.Append("""<p class="print-footnote">End of operating expenses report</p></main>""");
        return html.ToString();
    }

    /// <summary>
    /// Loads an existing expense into the form and switches to the entry tab. The outlet ids are
    /// copied into new lists so the form does not change the ledger row. The order matters:
    /// _formOutletIds must be set before SelectMatchingPaymentAccount, because the account list it
    /// reads is built from that selection.
    /// </summary>
    private void Edit(OperatingExpenseDto expense)
    {
        // The ledger shows report category names, but the form uses purpose codes. The name is
        // matched to a code, ignoring case. When several purposes share a name the first in
        // catalog order wins, and when none matches the raw name is kept.
        _form = new OperatingExpenseUpsertDto
        {
            Id = expense.Id,
            OutletId = expense.OutletId,
            OutletIds = [.. expense.OutletIds],
            ExpenseDate = expense.ExpenseDate,
            Category = ExpensePurposeCatalog.All.FirstOrDefault(x =>
                x.ReportCategory.Equals(expense.Category, StringComparison.OrdinalIgnoreCase))?.Code ?? expense.Category,
            Description = expense.Description,
            VendorName = expense.VendorName,
            PaymentMethod = expense.PaymentMethod,
            Amount = expense.Amount,
            TaxAmount = expense.TaxAmount,
            ReferenceNumber = expense.ReferenceNumber,
            Notes = expense.Notes,
            IsRecurring = expense.IsRecurring
        };
        // This skips the normalization in OnFormOutletSelectionChanged. SaveAsync normalizes again
        // before sending.
        _formOutletIds = expense.OutletIds.ToList();
        // The saved account id is not part of the row, so the account is chosen from the payment
        // method. This only finds one when the expense has exactly one outlet.
        SelectMatchingPaymentAccount(expense.PaymentMethod);
        _formDate = expense.ExpenseDate;
        _activeExpenseTab = ExpenseEntryTab;
    }

    /// <summary>
    /// Starts a new entry: fresh defaults from NewForm, no outlets, no account, today's date. Id
    /// returns to 0, so the next save creates a new expense.
    /// </summary>
    private void ResetForm()
    {
        _form = NewForm();
        _formOutletIds = [];
        _paymentAccountId = 0;
        _formDate = DateTime.Today;
    }

    /// <summary>
    /// Clears outlet, category and search filters and goes to page 1, then picks a period that
    /// contains the saved expense date. Today's date picks Today, another day in the current month
    /// picks Month, and any other date picks Custom with both bounds on that day. For example,
    /// saved 2024-02-10 while today is 2024-03-05 gives Custom 10 Feb to 10 Feb. Without a saved
    /// date, the period and custom dates stay as they were.
    /// </summary>
    private void ResetLedgerFiltersForSavedExpense(OperatingExpenseDto? savedExpense)
    {
        _outletId = 0;
        _categoryFilter = string.Empty;
        _search = string.Empty;
        _pageNumber = 1;

        // The pattern both checks for a null DTO and captures the date in one step.
        if (savedExpense?.ExpenseDate is not { } savedDate)
        {
            return;
        }

        var today = DateTime.Today;
        // Compares dates only, ignoring the time of day.
        _period = savedDate.Date == today
            ? TodayPeriod
            : savedDate.Year == today.Year && savedDate.Month == today.Month
                ? MonthPeriod
                : CustomPeriod;

        // Only Custom needs explicit bounds. The other periods resolve from today in ResolveDates.
        if (_period == CustomPeriod)
        {
            _fromDate = savedDate.Date;
            _toDate = savedDate.Date;
        }
    }

    /// <summary>
    /// Bound to the period buttons, so choosing a period reloads at once from page 1. Custom keeps
    /// whatever dates were set before.
    /// </summary>
    private async Task SetPeriodAsync(string period)
    {
        _period = period;
        _pageNumber = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Does nothing on the first page, so the page number never goes below 1.
    /// </summary>
    private async Task PreviousExpensePageAsync()
    {
        if (_pageNumber <= 1) return;
        _pageNumber--;
        await LoadAsync();
    }

    /// <summary>
    /// Bounded by the page count from the last response. When TotalPages is 0 the guard also holds.
    /// </summary>
    private async Task NextExpensePageAsync()
    {
        if (_pageNumber >= _result.TotalPages) return;
        _pageNumber++;
        await LoadAsync();
    }

    /// <summary>
    /// Going back to page 1 keeps the page number from pointing past the end when pages get larger.
    /// </summary>
    private async Task OnPageSizeChangedAsync(int pageSize)
    {
        _pageSize = pageSize;
        _pageNumber = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Restores the same filter state the fields start with, month to date and no filters, then
    /// reloads. The page size is kept.
    /// </summary>
    private async Task ClearLedgerFiltersAsync()
    {
        _period = MonthPeriod;
        _fromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        _toDate = DateTime.Today;
        _outletId = 0;
        _categoryFilter = string.Empty;
        _search = string.Empty;
        _pageNumber = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Widens the range to a fixed start of 1 January 2020 through one year after today, and clears
    /// the other filters. Rows dated outside that range are still left out.
    /// </summary>
    private async Task ShowAllSavedAsync()
    {
        _period = CustomPeriod;
        _fromDate = new DateTime(2020, 1, 1);
        _toDate = DateTime.Today.AddYears(1);
        _outletId = 0;
        _categoryFilter = string.Empty;
        _search = string.Empty;
        _pageNumber = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Normalizes the multi-select result to distinct positive ids in ascending order. It then
    /// selects the first listed payment account, or 0 when none applies, for example when two
    /// outlets are chosen.
    /// </summary>
    private void OnFormOutletSelectionChanged(IEnumerable<int> outletIds)
    {
        _formOutletIds = outletIds
            .Where(id => id > 0)
            .Distinct()
            .OrderBy(id => id)
            .ToList();
        // Runs after the list is updated so FormPaymentAccounts sees the new selection.
        _paymentAccountId = FormPaymentAccounts.FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// A payment method of "Cash", in any case, prefers the CASH account, and any other value
    /// prefers BANK. If the preferred code is missing it takes the first account listed, and with
    /// no accounts the id is 0.
    /// </summary>
    private void SelectMatchingPaymentAccount(string paymentMethod)
    {
        var wantsCash = string.Equals(paymentMethod, "Cash", StringComparison.OrdinalIgnoreCase);
        _paymentAccountId = FormPaymentAccounts.FirstOrDefault(x => wantsCash ? x.Code == "CASH" : x.Code == "BANK")?.Id
            ?? FormPaymentAccounts.FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// Turns the chosen period into a from/to date pair, where every preset ends today. Quarter
    /// starts on the first month of the current quarter: in August, (8 - 1) / 3 * 3 + 1 = 7, so 1
    /// July. Custom uses the stored dates and puts today in place of a null bound. Any unknown
    /// period value falls back to month to date.
    /// </summary>
    private (DateTime From, DateTime To) ResolveDates()
    {
        var today = DateTime.Today;
        return _period switch
        {
            TodayPeriod => (today, today),
            QuarterPeriod => (new DateTime(today.Year, ((today.Month - 1) / 3 * 3) + 1, 1), today),
            YearPeriod => (new DateTime(today.Year, 1, 1), today),
            CustomPeriod => (_fromDate ?? today, _toDate ?? today),
            _ => (new DateTime(today.Year, today.Month, 1), today)
        };
    }

    /// <summary>
    /// Returns the CSS class that highlights the button of the current period.
    /// </summary>
    private string PeriodClass(string period) => _period == period ? "active" : string.Empty;
    /// <summary>
    /// Compared ignoring case for the tab highlight only. BuildRenderTree compares exactly when
    /// choosing the section.
    /// </summary>
    private string ExpenseTabClass(string tab) =>
        string.Equals(_activeExpenseTab, tab, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;
    /// <summary>
    /// Always returns to /reports, whichever of the two routes opened this page.
    /// </summary>
    private void GoBack() => NavigationManager.NavigateTo("/reports");
    /// <summary>
    /// All money on the page and in the PDF goes through the currency settings loaded in
    /// OnInitializedAsync.
    /// </summary>
    private string Money(decimal value) => CurrencyDisplay.Format(value);
    /// <summary>
    /// Returns the vendor with a leading "| " for the ledger's second line, or an empty string when
    /// there is none.
    /// </summary>
    private static string DisplayVendor(OperatingExpenseDto expense) =>
        string.IsNullOrWhiteSpace(expense.VendorName) ? string.Empty : $"| {expense.VendorName}";
    /// <summary>
    /// Zero means all outlets. An id missing from the loaded outlets shows "Selected outlet"
    /// instead of a blank.
    /// </summary>
    private string SelectedOutletLabel => _outletId <= 0
        ? "All outlets"
        : _outlets.FirstOrDefault(outlet => outlet.Id == _outletId)?.Name ?? "Selected outlet";
    /// <summary>
    /// Names of the form's outlets joined with commas, skipping ids that do not resolve. SaveAsync
    /// uses it when the server returns no outlet name.
    /// </summary>
    private string FormOutletScopeSummary => _formOutletIds.Count == 0
        ? "Business-wide"
        : string.Join(", ", _formOutletIds
            .Select(id => _outlets.FirstOrDefault(outlet => outlet.Id == id)?.Name)
            .Where(name => !string.IsNullOrWhiteSpace(name)));
    /// <summary>
    /// Placeholder for blank optional columns in the PDF ledger.
    /// </summary>
    private static string DisplayOrDash(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "-" : value;
    /// <summary>
    /// HTML-encodes text inserted directly into the report HTML. Null becomes empty.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
    /// <summary>
    /// Quotes every CSV field and doubles embedded quotes, so commas and quotes inside values keep
    /// the columns intact. For example, 2" tape becomes "2"" tape".
    /// </summary>
    private static string Csv(string? value)
    {
        var text = (value ?? string.Empty).Replace("\"", "\"\"");
        return $"\"{text}\"";
    }
    /// <summary>
    /// Defaults for a new entry: today, the PACKAGING purpose code and Cash. Amounts are left at
    /// the DTO's own defaults.
    /// </summary>
    private static OperatingExpenseUpsertDto NewForm() => new() { ExpenseDate = DateTime.Today, Category = "PACKAGING", PaymentMethod = "Cash" };

    /// <summary>
    /// Builds the page markup. Each section helper opens its own region, so their internal sequence
    /// numbers start at 0 without clashing. The sequence numbers passed here must stay constant,
    /// because Blazor diffs renders by sequence number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "expense-page");
        // Always rendered. The alert component gets _errorMessage, which may be null.
        builder.OpenComponent<ApiUnavailableAlert>(2);
        builder.AddComponentParameter(3, "Message", _errorMessage);
        builder.CloseComponent();
        // Hero, toolbar, summary and tab strip render whatever the tab or loading state.
        RenderHero(builder, 10);
        RenderToolbar(builder, 20);
        // The loader is shown above the summary while the data is still present, so old figures
        // stay visible during a reload.
        if (_isLoading)
        {
            builder.OpenComponent<ReportLoader>(30);
            builder.AddComponentParameter(31, "Title", "Loading operating expenses");
            builder.AddComponentParameter(32, "Message", "Fetching expense entries, category totals, and tax details.");
            builder.CloseComponent();
        }
        // Summary figures come from the last loaded result.
        RenderSummary(builder, 40);
        RenderTabStrip(builder, 50);
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "expense-workspace tabbed");
        // The workspace wrapper always renders, but it only has content on the entry and ledger
        // tabs.
        if (_activeExpenseTab == ExpenseEntryTab)
        {
            RenderEntryForm(builder, 62);
        }
        if (_activeExpenseTab == ExpenseLedgerTab)
        {
            RenderLedger(builder, 63);
        }
        builder.CloseElement();
        // The category table sits outside the workspace wrapper, so on that tab the wrapper is
        // empty.
        if (_activeExpenseTab == ExpenseCategoryTab)
        {
            RenderCategoryMix(builder, 70);
        }
        builder.CloseElement();
        // The page's CSS is added as raw markup at the end of every render.
        builder.AddMarkupContent(80, PageStyles);
    }

    /// <summary>
    /// Renders the page banner: fixed heading text on the left, and on the right a box with the
    /// range label, the total paid including tax, and the entry count.
    /// </summary>
    private void RenderHero(RenderTreeBuilder builder, int sequence)
    {
        // A region gives this block its own sequence number space, which is why the numbers below
        // restart at 0.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-hero");
        builder.AddMarkupContent(2, "<div><span>Finance control</span>\n<h1>Operating expenses</h1>\n<p>Track rent, salary, packaging, commissions, wastage, utilities and every overhead that affects real net profit.</p></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "expense-hero-total");
        builder.OpenElement(5, "small");
        builder.AddContent(6, RangeLabel);
        builder.CloseElement();
        builder.OpenElement(7, "strong");
        // The hero shows TotalAmount, while the summary's main tile shows Amount before tax.
        builder.AddContent(8, Money(_result.Summary.TotalAmount));
        builder.CloseElement();
        builder.OpenElement(9, "em");
        builder.AddContent(10, $"{_result.Summary.Count} entries");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the period buttons, the filter controls and the action buttons. Period buttons
    /// reload at once. The outlet, category and search controls only update fields, and Load
    /// applies them.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-toolbar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "expense-periods");
        // Every loop iteration reuses sequence numbers 4 to 8, which Blazor accepts for repeated
        // content.
        foreach (var period in Periods)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", PeriodClass(period));
            // The loop variable is captured per iteration, so each button sends its own period.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPeriodAsync(period)));
            builder.AddContent(8, period);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "expense-filters");
        // The date pickers appear only in Custom mode, but their values are kept when the period
        // changes.
        if (_period == CustomPeriod)
        {
            RenderDatePicker(builder, 11, "From", _fromDate, value => _fromDate = value);
            RenderDatePicker(builder, 12, "To", _toDate, value => _toDate = value);
        }

        // Option 0 stands for all outlets and matches the zero meaning of _outletId.
        builder.OpenComponent<MudSelect<int>>(13);
        builder.AddComponentParameter(14, "Label", "Outlet");
        builder.AddComponentParameter(15, "Variant", Variant.Outlined);
        builder.AddComponentParameter(16, "Margin", Margin.Dense);
        builder.AddComponentParameter(17, "Value", _outletId);
        // Only updates the field. No fetch happens until Load is clicked.
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _outletId = value));
        // Options are sorted by name here, while _outlets keeps the API order.
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(items =>
        {
            RenderSelectItem(items, 0, 0, "All outlets");
            foreach (var outlet in _outlets.OrderBy(x => x.Name))
            {
                RenderSelectItem(items, 1, outlet.Id, $"{outlet.Name} ({outlet.Code})");
            }
        }));
        builder.CloseComponent();

        // The empty-string option means all categories. The other options are report category
        // names, matching the value sent as the Category filter.
        builder.OpenComponent<MudSelect<string>>(20);
        builder.AddComponentParameter(21, "Label", "Category");
        builder.AddComponentParameter(22, "Variant", Variant.Outlined);
        builder.AddComponentParameter(23, "Margin", Margin.Dense);
        builder.AddComponentParameter(24, "Value", _categoryFilter);
        builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _categoryFilter = value));
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(items =>
        {
            RenderSelectItem(items, 0, string.Empty, "All categories");
            foreach (var category in Categories)
            {
                RenderSelectItem(items, 1, category, category);
            }
        }));
        builder.CloseComponent();

        // Search text is sent unchanged. Only ActiveFilterLabel trims it.
        builder.OpenComponent<MudTextField<string>>(27);
        builder.AddComponentParameter(28, "Label", "Search vendor, ref, notes");
        builder.AddComponentParameter(29, "Variant", Variant.Outlined);
        builder.AddComponentParameter(30, "Margin", Margin.Dense);
        builder.AddComponentParameter(31, "Clearable", true);
        builder.AddComponentParameter(32, "Adornment", Adornment.Start);
        builder.AddComponentParameter(33, "AdornmentIcon", SearchIcon);
        builder.AddComponentParameter(34, "Value", _search);
        builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _search = value));
        builder.CloseComponent();

        // Load runs LoadAsync with the current page number, so changing a filter without going
        // back to page 1 can ask for a page beyond the new results.
        RenderButton(builder, 36, "Load", Variant.Filled, Color.Primary, RefreshIcon, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        RenderButton(builder, 37, "Clear filters", Variant.Outlined, Color.Primary, FilterOffIcon, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, ClearLedgerFiltersAsync));
        RenderButton(builder, 38, "Show all saved", Variant.Outlined, Color.Primary, ListIcon, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, ShowAllSavedAsync));

        // Navigates to the shared corrections page through Href instead of a click handler.
        builder.OpenComponent<MudButton>(39);
        builder.AddComponentParameter(40, "Href", "/shared-expense-corrections");
        builder.AddComponentParameter(41, "Variant", Variant.Outlined);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Shared corrections (online)")));
        builder.CloseComponent();

        // Export buttons depend on HasExpenses, so they are disabled when the current page has no
        // rows.
        RenderButton(builder, 43, "PDF", Variant.Outlined, Color.Primary, PdfIcon, !HasExpenses,
            EventCallback.Factory.Create<MouseEventArgs>(this, ExportPdfAsync));
        RenderButton(builder, 44, "EXCEL", Variant.Outlined, Color.Primary, TableIcon, !HasExpenses,
            EventCallback.Factory.Create<MouseEventArgs>(this, ExportExcelAsync));
        RenderButton(builder, 45, "BACK", Variant.Outlined, Color.Primary, BackIcon, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the summary band: the main tile with the amount before tax, then tiles for tax,
    /// total paid, entry count and top category.
    /// </summary>
    private void RenderSummary(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-summary");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "expense-summary-main");
        builder.AddMarkupContent(4, "<small>Total overhead</small>");
        builder.OpenElement(5, "strong");
        // The main figure excludes tax. The tax and total tiles follow.
        builder.AddContent(6, Money(_result.Summary.Amount));
        builder.CloseElement();
        builder.AddMarkupContent(7, "<span>Before expense GST</span>");
        builder.CloseElement();
        RenderSummaryTile(builder, 8, "Expense GST", Money(_result.Summary.TaxAmount));
        RenderSummaryTile(builder, 9, "Total paid", Money(_result.Summary.TotalAmount));
        RenderSummaryTile(builder, 10, "Entries", _result.Summary.Count.ToString());
        RenderSummaryTile(builder, 11, "Top category", TopCategoryLabel);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one label and value pair. The caller's sequence is wrapped in a region, so several
    /// tiles can share the same inner numbers.
    /// </summary>
    private static void RenderSummaryTile(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "strong");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders three tab buttons in a fixed order. Each carries its own tab key, icon name and
    /// captions.
    /// </summary>
    private void RenderTabStrip(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-tab-strip");
        RenderTab(builder, 2, ExpenseEntryTab, "add_card", "Entry", "Add or edit overheads");
        RenderTab(builder, 3, ExpenseLedgerTab, "receipt_long", "Ledger", "Recorded overheads");
        RenderTab(builder, 4, ExpenseCategoryTab, "donut_large", "Category mix", "Where spend is going");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one tab button. The icon string is shown as text inside an element with the
    /// material-icons class.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, int sequence, string tab, string icon, string title, string subtitle)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", ExpenseTabClass(tab));
        // Changing tabs only sets the field. It causes a re-render and no data fetch.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeExpenseTab = tab));
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "material-icons");
        builder.AddContent(6, icon);
        builder.CloseElement();
        builder.OpenElement(7, "strong");
        builder.AddContent(8, title);
        builder.CloseElement();
        builder.OpenElement(9, "small");
        builder.AddContent(10, subtitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the entry form bound straight to _form and the separate form fields. Outlet choice
    /// controls the Pay-from list, because accounts load only for a single outlet. Save runs
    /// SaveAsync, and both Clear and the header's New button run ResetForm.
    /// </summary>
    private void RenderEntryForm(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-form-card");
        builder.OpenElement(2, "header");
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "span");
        // Id greater than zero marks an edit, set by Edit and cleared by ResetForm.
        builder.AddContent(5, _form.Id > 0 ? "Edit entry" : "New entry");
        builder.CloseElement();
        builder.OpenElement(6, "h2");
        builder.AddContent(7, _form.Id > 0 ? "Update expense" : "Add expense");
        builder.CloseElement();
        builder.CloseElement();
        // The New button appears only while editing, so the user can leave edit mode without
        // saving.
        if (_form.Id > 0)
        {
            builder.OpenComponent<MudButton>(8);
            builder.AddComponentParameter(9, "Variant", Variant.Outlined);
            builder.AddComponentParameter(10, "Color", Color.Primary);
            builder.AddComponentParameter(11, "Size", Size.Small);
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(content => content.AddContent(0, "New")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "expense-form-grid");
        // Bound to _formDate, not to _form.ExpenseDate. SaveAsync copies the value across.
        RenderDatePicker(builder, 16, "Expense date", _formDate, value => _formDate = value);

        // Options are purpose codes with their labels. The stored value must be a code, which is
        // why Edit converts report names back to codes.
        builder.OpenComponent<MudSelect<string>>(17);
        builder.AddComponentParameter(18, "Label", "Business purpose");
        builder.AddComponentParameter(19, "Variant", Variant.Outlined);
        builder.AddComponentParameter(20, "Margin", Margin.Dense);
        builder.AddComponentParameter(21, "Value", _form.Category);
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _form.Category = value));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var purpose in ExpensePurposeCatalog.All)
            {
                RenderSelectItem(items, 0, purpose.Code, purpose.Label);
            }
        }));
        builder.CloseComponent();

        // Multi-selection is on, but ValidateForm accepts only one outlet for a save.
        builder.OpenComponent<MudSelect<int>>(24);
        builder.AddComponentParameter(25, "Label", FormOutletScopeLabel);
        builder.AddComponentParameter(26, "Variant", Variant.Outlined);
        builder.AddComponentParameter(27, "Margin", Margin.Dense);
        builder.AddComponentParameter(28, "MultiSelection", true);
        // These two functions control how a selected id and the joined selection appear in the
        // closed select.
        builder.AddComponentParameter(29, "ToStringFunc", new Func<int, string>(FormatExpenseOutlet));
        builder.AddComponentParameter(30, "MultiSelectionTextFunc", new Func<IReadOnlyList<string>, string>(FormatSelectedOutletLabels));
        // A new set is built from the list on each render.
        builder.AddComponentParameter(31, "SelectedValues", FormOutletSelection);
        // The callback runs OnFormOutletSelectionChanged, which also selects a payment account.
        builder.AddComponentParameter(32, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<int>>(this, OnFormOutletSelectionChanged));
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var outlet in _outlets.OrderBy(x => x.Name))
            {
                RenderSelectItem(items, 0, outlet.Id, $"{outlet.Name} ({outlet.Code})");
            }
        }));
        builder.CloseComponent();

        // Options come from FormPaymentAccounts, so the list changes as soon as the outlet
        // selection changes.
        builder.OpenComponent<MudSelect<int>>(34);
        builder.AddComponentParameter(35, "ToStringFunc", new Func<int, string>(FormatPaymentAccount));
        builder.AddComponentParameter(36, "Label", "Pay from");
        builder.AddComponentParameter(37, "HelperText", PayFromHelp);
        builder.AddComponentParameter(38, "Variant", Variant.Outlined);
        builder.AddComponentParameter(39, "Margin", Margin.Dense);
        builder.AddComponentParameter(40, "Required", true);
        // Disabled unless exactly one outlet is chosen, which is the same rule as
        // FormPaymentAccounts and ValidateForm.
        builder.AddComponentParameter(41, "Disabled", _formOutletIds.Count != 1);
        builder.AddComponentParameter(42, "Value", _paymentAccountId);
        builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _paymentAccountId = value));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var account in FormPaymentAccounts)
            {
                RenderSelectItem(items, 0, account.Id, $"{account.Name} · {Money(account.Balance)}");
            }
        }));
        builder.CloseComponent();

        RenderTextField(builder, 45, "Description", _form.Description, value => _form.Description = value);
        RenderTextField(builder, 46, "Vendor / payee", _form.VendorName, value => _form.VendorName = value);
        // Both numeric fields set a minimum of zero. ValidateForm still requires an amount greater
        // than zero.
        RenderNumericField(builder, 47, "Amount before GST", _form.Amount, value => _form.Amount = value);
        RenderNumericField(builder, 48, "GST / tax", _form.TaxAmount, value => _form.TaxAmount = value);
        RenderTextField(builder, 49, "Bill / UTR / reference", _form.ReferenceNumber, value => _form.ReferenceNumber = value);

        builder.OpenComponent<MudCheckBox<bool>>(50);
        builder.AddComponentParameter(51, "Label", "Recurring expense");
        builder.AddComponentParameter(52, "Color", Color.Primary);
        builder.AddComponentParameter(53, "Value", _form.IsRecurring);
        builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _form.IsRecurring = value));
        builder.CloseComponent();

        RenderTextField(builder, 55, "Notes", _form.Notes, value => _form.Notes = value, lines: 2, cssClass: "expense-span");
        builder.CloseElement();

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "expense-form-actions");
        // Clear resets the form with no confirmation, dropping unsaved edits and the edit Id.
        RenderButton(builder, 58, "Clear", Variant.Outlined, Color.Default, null, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
        // Disabled while _isSaving is true.
        RenderButton(builder, 59, "Save Expense", Variant.Filled, Color.Primary, SaveIcon, _isSaving,
            EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the ledger card: a header with the active filters and the total row count, an
    /// optional error line, a warning about pending shared corrections, a table of the current
    /// page, and a pager. The table has no pager of its own, so its rows are exactly the page the
    /// server returned, and paging goes through the custom controls at the bottom.
    /// </summary>
    private void RenderLedger(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-list-card");
        builder.OpenElement(2, "header");
        builder.OpenElement(3, "div");
        builder.AddMarkupContent(4, "<span>Expense ledger</span>\n<h2>Recorded overheads</h2>\n");
        builder.OpenElement(5, "small");
        // ActiveFilterLabel resolves dates from the current fields, so it can change before Load
        // is clicked.
        builder.AddContent(6, ActiveFilterLabel);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "strong");
        builder.AddContent(8, $"{_result.TotalCount} rows");
        builder.CloseElement();
        builder.CloseElement();

        // Set only after a failed fetch. A successful fetch clears it.
        if (!string.IsNullOrWhiteSpace(_ledgerMessage))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "expense-ledger-message");
            builder.AddContent(11, _ledgerMessage);
            builder.CloseElement();
        }

        // The alert shows only when the server reports pending shared corrections for this result.
        if (_result.PendingSharedCorrections > 0)
        {
            builder.OpenComponent<MudAlert>(12);
            builder.AddComponentParameter(13, "Severity", Severity.Warning);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(0, _result.PendingSharedCorrections);
                alert.AddContent(1, " shared correction(s) await outlet acknowledgements. Business-wide totals retain the previous expense until completion. ");
                alert.AddMarkupContent(2, "<a href=\"/shared-expense-corrections\">View progress</a>");
            }));
            builder.CloseComponent();
        }

        // The height is fixed with a sticky header, so long pages scroll inside the table.
        builder.OpenComponent<MudTable<OperatingExpenseDto>>(15);
        builder.AddComponentParameter(16, "Class", "expense-ledger-table");
        // Items is only the current server page. The row total comes from _result.TotalCount.
        builder.AddComponentParameter(17, "Items", _result.Expenses);
        builder.AddComponentParameter(18, "Hover", true);
        builder.AddComponentParameter(19, "Dense", true);
        builder.AddComponentParameter(20, "FixedHeader", true);
        builder.AddComponentParameter(21, "Height", "500px");
        builder.AddComponentParameter(22, "HeaderContent", (RenderFragment)(header =>
        {
            RenderHeaderCell(header, 0, "Date");
            RenderHeaderCell(header, 1, "Expense");
            RenderHeaderCell(header, 2, "Scope");
            RenderHeaderCell(header, 3, "Paid by");
            RenderHeaderCell(header, 4, "Total");
            RenderHeaderCell(header, 5, null);
        }));
        // A nested lambda: for each expense it returns a fragment that renders the row's cells.
        builder.AddComponentParameter(23, "RowTemplate", (RenderFragment<OperatingExpenseDto>)(expense => row =>
        {
            RenderCell(row, 0, null, cell => cell.AddContent(0, expense.ExpenseDate.ToString("dd MMM yyyy")));
            RenderCell(row, 1, null, cell =>
            {
                cell.OpenElement(0, "strong");
                cell.AddContent(1, expense.Description);
                cell.CloseElement();
                cell.AddMarkupContent(2, "<br>");
                cell.OpenElement(3, "small");
                cell.AddContent(4, expense.Category);
                cell.AddContent(5, " ");
                // Adds "| vendor" after the category, or nothing when there is no vendor.
                cell.AddContent(6, DisplayVendor(expense));
                cell.CloseElement();
            });
            RenderCell(row, 2, null, cell => cell.AddContent(0, expense.OutletName));
            RenderCell(row, 3, null, cell => cell.AddContent(0, expense.PaymentMethod));
            RenderCell(row, 4, null, cell =>
            {
                cell.OpenElement(0, "strong");
                cell.AddContent(1, Money(expense.TotalAmount));
                cell.CloseElement();
                cell.AddMarkupContent(2, "<br>");
                cell.OpenElement(3, "small");
                cell.AddContent(4, "GST " + Money(expense.TaxAmount));
                cell.CloseElement();
            });
            RenderCell(row, 5, null, cell => RenderExpenseActions(cell, expense));
        }));
        // Shown when the current page has no rows. It repeats the active filters and offers the
        // widest range through ShowAllSavedAsync.
        builder.AddComponentParameter(24, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenElement(0, "div");
            empty.AddAttribute(1, "class", "expense-empty");
            empty.AddMarkupContent(2, "<strong>No expenses recorded for this filter.</strong>\n");
            empty.OpenElement(3, "span");
            empty.AddContent(4, ActiveFilterLabel);
            empty.CloseElement();
            empty.OpenElement(5, "button");
            empty.AddAttribute(6, "type", "button");
            // The same handler as the toolbar's "Show all saved" button.
            empty.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAllSavedAsync));
            empty.AddContent(8, "Show all saved expenses");
            empty.CloseElement();
            empty.CloseElement();
        }));
        builder.CloseComponent();

        // Pager controls. Previous and Next are disabled by the response's page figures, and the
        // handlers check again.
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "expense-list-pager");
        // Disabled on the first page, the same limit PreviousExpensePageAsync checks.
        RenderButton(builder, 27, "Previous", Variant.Outlined, Color.Primary, PreviousIcon, _result.PageNumber <= 1,
            EventCallback.Factory.Create<MouseEventArgs>(this, PreviousExpensePageAsync));
        builder.OpenElement(28, "span");
        builder.AddContent(29, ExpensePageLabel);
        builder.CloseElement();

        // The choices are fixed at 5, 10, 25 and 50. Any change runs OnPageSizeChangedAsync, which
        // goes back to page 1.
        builder.OpenComponent<MudSelect<int>>(30);
        builder.AddComponentParameter(31, "Value", _pageSize);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPageSizeChangedAsync));
        builder.AddComponentParameter(33, "Variant", Variant.Outlined);
        builder.AddComponentParameter(34, "Margin", Margin.Dense);
        builder.AddComponentParameter(35, "Class", "expense-page-size");
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(items =>
        {
            RenderSelectItem(items, 0, 5, "5 / page");
            RenderSelectItem(items, 1, 10, "10 / page");
            RenderSelectItem(items, 2, 25, "25 / page");
            RenderSelectItem(items, 3, 50, "50 / page");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(37);
        builder.AddComponentParameter(38, "Variant", Variant.Outlined);
        builder.AddComponentParameter(39, "Color", Color.Primary);
        builder.AddComponentParameter(40, "EndIcon", NextIcon);
        // Disabled on the last page. This is also true when TotalPages is 0, so Next is off for an
        // empty result.
        builder.AddComponentParameter(41, "Disabled", _result.PageNumber >= _result.TotalPages);
        builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextExpensePageAsync));
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Next")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Chooses the action cell for one ledger row. Account-managed expenses show only a lock with a
    /// tooltip, shared ones show only a link to the corrections page, and the rest get edit and
    /// delete buttons. Each branch uses its own sequence numbers, so switching branches between
    /// renders does not mix up components.
    /// </summary>
    private void RenderExpenseActions(RenderTreeBuilder builder, OperatingExpenseDto expense)
    {
        // Checked first, so a row that is both account-managed and shared shows only the lock.
        if (expense.IsAccountManaged)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text", "Managed by Accounts · reverse or correct it from Accounts operation history");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIcon>(0);
                tooltip.AddComponentParameter(1, "Icon", LockIcon);
                tooltip.AddComponentParameter(2, "Color", Color.Success);
                tooltip.AddComponentParameter(3, "Size", Size.Small);
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // Shared expenses link to the corrections page instead of opening the inline form.
        if (expense.IsShared)
        {
            builder.OpenComponent<MudButton>(3);
            builder.AddComponentParameter(4, "Href", "/shared-expense-corrections");
            builder.AddComponentParameter(5, "Size", Size.Small);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Shared corrections (online)")));
            builder.CloseComponent();
            return;
        }

        // The lambdas capture this row's expense, so each button acts on its own row.
        builder.OpenComponent<MudIconButton>(7);
        builder.AddComponentParameter(8, "Icon", EditIcon);
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "Size", Size.Small);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(expense)));
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(12);
        builder.AddComponentParameter(13, "Icon", DeleteIcon);
        builder.AddComponentParameter(14, "Color", Color.Error);
        builder.AddComponentParameter(15, "Size", Size.Small);
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(expense.Id)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the category table from the summary of the last fetch. Unlike the ledger, this table
    /// pages on the client with MudTablePager, because the API returns all category totals at once.
    /// </summary>
    private void RenderCategoryMix(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "expense-category-card");
        builder.AddMarkupContent(2, "<header><div><span>Category mix</span>\n<h2>Where overhead is going</h2></div></header>\n");
        builder.OpenComponent<MudTable<OperatingExpenseCategorySummaryDto>>(3);
        builder.AddComponentParameter(4, "Class", "expense-category-table");
        // The categories cover the whole filtered result, not just the ledger page on screen.
        builder.AddComponentParameter(5, "Items", _result.Summary.Categories);
        builder.AddComponentParameter(6, "Hover", true);
        builder.AddComponentParameter(7, "Dense", true);
        builder.AddComponentParameter(8, "Elevation", 0);
        // The starting page size is 8, which is one of the pager's options.
        builder.AddComponentParameter(9, "RowsPerPage", 8);
        builder.AddComponentParameter(10, "HeaderContent", (RenderFragment)(header =>
        {
            RenderHeaderCell(header, 0, "Category");
            RenderHeaderCell(header, 1, "Entries");
            RenderHeaderCell(header, 2, "Amount");
            RenderHeaderCell(header, 3, "GST / Tax");
            RenderHeaderCell(header, 4, "Total");
        }));
        builder.AddComponentParameter(11, "RowTemplate", (RenderFragment<OperatingExpenseCategorySummaryDto>)(category => row =>
        {
            RenderCell(row, 0, "Category", cell =>
            {
                cell.OpenElement(0, "strong");
                cell.AddContent(1, category.Category);
                cell.CloseElement();
            });
            RenderCell(row, 1, "Entries", cell => cell.AddContent(0, category.Count));
            RenderCell(row, 2, "Amount", cell => cell.AddContent(0, Money(category.Amount)));
            RenderCell(row, 3, "GST / Tax", cell => cell.AddContent(0, Money(category.TaxAmount)));
            RenderCell(row, 4, "Total", cell =>
            {
                cell.OpenElement(0, "strong");
                cell.AddContent(1, Money(category.TotalAmount));
                cell.CloseElement();
            });
        }));
        builder.AddComponentParameter(12, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenElement(0, "div");
            empty.AddAttribute(1, "class", "expense-empty");
            empty.AddMarkupContent(2, "<strong>No category totals for this filter.</strong>\n");
            empty.OpenElement(3, "span");
            empty.AddContent(4, ActiveFilterLabel);
            empty.CloseElement();
            empty.CloseElement();
        }));
        // The pager offers 5, 8, 10 and 25 rows per page, separate from the ledger's page size.
        builder.AddComponentParameter(13, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(0);
            pager.AddComponentParameter(1, "PageSizeOptions", new[] { 5, 8, 10, 25 });
            pager.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a MudDatePicker bound to the given nullable date. The setter is wrapped in an
    /// EventCallback tied to this component, so each change triggers a re-render.
    /// </summary>
    private void RenderDatePicker(RenderTreeBuilder builder, int sequence, string label, DateTime? date, Action<DateTime?> setDate)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Date", date);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create(this, setDate));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders an outlined text field. Lines and Class are added only when given, so a default call
    /// leaves them at MudBlazor's defaults. The fixed sequence numbers stay the same whether or not
    /// the optional parameters are present.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string> setValue, int lines = 0, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        // Only the Notes field passes a line count, which makes it a two-line field.
        if (lines > 0)
        {
            builder.AddComponentParameter(4, "Lines", lines);
        }
        if (cssClass is not null)
        {
            builder.AddComponentParameter(5, "Class", cssClass);
        }
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a decimal field with a minimum of zero, so the control does not offer negative
    /// values. ValidateForm is still the check that blocks a save.
    /// </summary>
    private void RenderNumericField(RenderTreeBuilder builder, int sequence, string label, decimal value, Action<decimal> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Min", decimal.Zero);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a MudButton with text content. StartIcon is added only when an icon is given. The
    /// Clear button passes null.
    /// </summary>
    private static void RenderButton(RenderTreeBuilder builder, int sequence, string text, Variant variant, Color color, string? startIcon, bool disabled, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Color", color);
        if (startIcon is not null)
        {
            builder.AddComponentParameter(3, "StartIcon", startIcon);
        }
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.AddComponentParameter(5, "OnClick", onClick);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps one select option in its own region, so callers can reuse sequence numbers inside
    /// loops.
    /// </summary>
    private static void RenderSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null caption gives an empty header cell, used above the ledger's actions column.
    /// </summary>
    private static void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        if (text is not null)
        {
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Only the category table passes DataLabel values, which MudBlazor shows beside cell values
    /// when the table stacks on narrow screens.
    /// </summary>
    private static void RenderCell(RenderTreeBuilder builder, int sequence, string? dataLabel, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        if (dataLabel is not null)
        {
            builder.AddComponentParameter(1, "DataLabel", dataLabel);
        }
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The icon constants below hold SVG markup strings passed to the MudBlazor StartIcon, EndIcon
    /// and Icon parameters.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private static readonly string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.650 4-3.31 0-6-2.690-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>".Length > 0 ? RefreshIconPath : RefreshIconPath;
    private const string RefreshIconPath = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string FilterOffIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M19.79,5.61C20.3,4.95,19.83,4,19,4H6.83l7.97,7.97L19.79,5.61z\"/><path d=\"M2.81,2.81L1.39,4.22L10,13v6c0,0.55,0.45,1,1,1h2c0.55,0,1-0.45,1-1v-2.17l5.78,5.78l1.41-1.41L2.81,2.81z\"/></g></g>";
    private const string ListIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 5v14H5V5h14m1.1-2H3.9c-.5 0-.9.4-.9.9v16.2c0 .4.4.9.9.9h16.2c.4 0 .9-.5.9-.9V3.9c0-.5-.5-.9-.9-.9zM11 7h6v2h-6V7zm0 4h6v2h-6v-2zm0 4h6v2h-6zM7 7h2v2H7zm0 4h2v2H7zm0 4h2v2H7z\"/>";
    private const string PdfIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H8c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zm-8.5 7.5c0 .83-.67 1.5-1.5 1.5H9v2H7.5V7H10c.83 0 1.5.67 1.5 1.5v1zm5 2c0 .83-.67 1.5-1.5 1.5h-2.5V7H15c.83 0 1.5.67 1.5 1.5v3zm4-3H19v1h1.5V11H19v2h-1.5V7h3v1.5zM9 9.5h1v-1H9v1zM4 6H2v14c0 1.1.9 2 2 2h14v-2H4V6zm10 5.5h1v-3h-1v3z\"/>";
    private const string TableIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M10 10.02h5V21h-5zM17 21h3c1.1 0 2-.9 2-2v-9h-5v11zm3-18H5c-1.1 0-2 .9-2 2v3h19V5c0-1.1-.9-2-2-2zM3 19c0 1.1.9 2 2 2h3V10H3v9z\"/>";
    private const string BackIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string LockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string PreviousIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    private const string NextIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";

    /// <summary>
    /// The page's stylesheet, added to the render output as raw markup. Dark-theme rules apply only
    /// when both the html and body elements have the pos-dark-theme class. Layouts fall back to two
    /// columns below 1180px and one column below 760px.
    /// </summary>
    private const string PageStyles = """
<style>
    .expense-page {
        max-width: 1680px;
        margin: 0 auto;
        padding: 14px;
        display: flex;
        flex-direction: column;
        gap: 14px;
    }

    .expense-hero,
    .expense-toolbar,
    .expense-summary,
    .expense-tab-strip,
    .expense-form-card,
    .expense-list-card,
    .expense-category-card {
        border: 1px solid #d8e3dc;
        border-radius: 18px;
        background: #fff;
        box-shadow: 0 16px 36px rgba(15, 23, 42, .08);
    }

    .expense-hero {
        display: flex;
        justify-content: space-between;
        gap: 18px;
        padding: 20px;
        color: #fff;
        background: linear-gradient(135deg, #0b1f33, #0f766e);
    }

    .expense-hero span,
    .expense-hero-total small,
    .expense-hero-total em,
    .expense-summary span,
    .expense-summary small,
    .expense-form-card header span,
    .expense-list-card header span,
    .expense-category-card header span,
    .expense-category-grid span {
        font-size: 11px;
        font-weight: 950;
        text-transform: uppercase;
    }

    .expense-hero h1 {
        margin: 4px 0;
        font-size: 32px;
        font-weight: 950;
    }

    .expense-hero p {
        margin: 0;
        color: #e7fff4;
        font-weight: 750;
    }

    .expense-hero-total {
        min-width: 260px;
        padding: 16px;
        border-radius: 16px;
        background: rgba(255, 255, 255, .13);
        text-align: right;
    }

    .expense-hero-total strong {
        display: block;
        font-size: 34px;
        font-weight: 950;
    }

    .expense-hero-total small,
    .expense-hero-total em {
        color: #d9fff0;
        font-style: normal;
    }

    .expense-toolbar,
    .expense-periods,
    .expense-filters,
    .expense-form-actions {
        display: flex;
        align-items: center;
        gap: 10px;
        flex-wrap: wrap;
    }

    .expense-toolbar {
        justify-content: space-between;
        padding: 10px;
    }

    .expense-periods button {
        min-height: 42px;
        padding: 0 16px;
        border: 1px solid #cbd5e1;
        border-radius: 999px;
        color: #334155;
        background: #fff;
        font-weight: 950;
        cursor: pointer;
    }

    .expense-periods button.active {
        border-color: #0f766e;
        color: #fff;
        background: #0f766e;
    }

    .expense-summary {
        display: grid;
        grid-template-columns: 1.3fr repeat(4, minmax(0, 1fr));
        gap: 10px;
        padding: 12px;
        background: #f8fafc;
    }

    .expense-summary > div {
        padding: 13px;
        border: 1px solid #d8e3dc;
        border-radius: 15px;
        background: #fff;
    }

    .expense-summary strong {
        display: block;
        margin: 4px 0;
        color: #0f172a;
        font-size: 21px;
        font-weight: 950;
    }

    .expense-summary-main {
        color: #fff;
        background: linear-gradient(135deg, #0b3f22, #0f766e) !important;
    }

    .expense-summary-main strong {
        color: #fff;
        font-size: 28px;
    }

    .expense-workspace {
        display: grid;
        grid-template-columns: minmax(360px, .75fr) minmax(0, 1.25fr);
        gap: 14px;
    }

    .expense-workspace.tabbed {
        grid-template-columns: 1fr;
    }

    .expense-tab-strip {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 8px;
        padding: 8px;
        background:
            linear-gradient(135deg, rgba(240, 253, 250, .72), rgba(255, 255, 255, .96));
    }

    .expense-tab-strip button {
        min-height: 54px;
        display: grid;
        grid-template-columns: 34px minmax(0, 1fr);
        grid-template-rows: auto auto;
        align-items: center;
        gap: 10px;
        column-gap: 10px;
        row-gap: 2px;
        padding: 8px 12px;
        border: 1px solid #d8e3dc;
        border-radius: 12px;
        color: #0f172a;
        background: rgba(255, 255, 255, .86);
        text-align: left;
        cursor: pointer;
    }

    .expense-tab-strip button .material-icons {
        grid-row: 1 / 3;
        grid-column: 1;
        width: 34px;
        height: 34px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border-radius: 10px;
        color: #0f766e;
        background: #e6f8f2;
        font-size: 19px;
    }

    .expense-tab-strip button strong,
    .expense-tab-strip button small {
        display: block;
    }

    .expense-tab-strip button strong {
        grid-column: 2;
        grid-row: 1;
        font-size: 14px;
        font-weight: 950;
        line-height: 1.15;
        white-space: normal;
    }

    .expense-tab-strip button small {
        grid-column: 2;
        grid-row: 2;
        margin-top: 3px;
        color: #64748b;
        font-size: 11px;
        font-weight: 850;
        line-height: 1.2;
        white-space: normal;
    }

    .expense-tab-strip button.active {
        border-color: #0f766e;
        color: #fff;
        background: linear-gradient(135deg, #0b5f45, #0f766e);
        box-shadow: 0 14px 26px rgba(15, 118, 110, .2);
    }

    .expense-tab-strip button.active .material-icons {
        color: #0f766e;
        background: #d9fff0;
    }

    .expense-tab-strip button.active small {
        color: #d9fff0;
    }

    .expense-form-card,
    .expense-list-card,
    .expense-category-card {
        overflow: hidden;
    }

    .expense-form-card header,
    .expense-list-card header,
    .expense-category-card header {
        display: flex;
        justify-content: space-between;
        gap: 12px;
        padding: 14px 16px;
        border-bottom: 1px solid #e2e8f0;
        background: #f8fafc;
    }

    .expense-form-card h2,
    .expense-list-card h2,
    .expense-category-card h2 {
        margin: 2px 0 0;
        font-size: 21px;
        font-weight: 950;
    }

    .expense-form-grid {
        padding: 14px;
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 10px;
    }

    .expense-span {
        grid-column: 1 / -1;
    }

    .expense-form-actions {
        justify-content: flex-end;
        padding: 0 14px 14px;
    }

    .expense-list-pager {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 10px;
        padding: 12px 14px;
        border-top: 1px solid #e2e8f0;
        color: #64748b;
        font-weight: 850;
    }

    .expense-page-size {
        width: 130px;
    }

    .expense-list-card header strong {
        color: #0f766e;
        font-weight: 950;
    }

    .expense-empty {
        min-height: 120px;
        display: grid;
        place-items: center;
        gap: 8px;
        color: #64748b;
        font-weight: 850;
    }

    .expense-empty strong {
        color: #0f172a;
        font-size: 14px;
    }

    .expense-empty span {
        color: #64748b;
        font-size: 12px;
    }

    .expense-empty button {
        min-height: 36px;
        padding: 0 14px;
        border: 1px solid #0f766e;
        border-radius: 999px;
        color: #0f766e;
        background: #fff;
        font-weight: 950;
        cursor: pointer;
    }

    .expense-ledger-message {
        margin: 12px 14px 0;
        padding: 10px 12px;
        border: 1px solid #fecdd3;
        border-radius: 12px;
        color: #be123c;
        background: #fff1f2;
        font-size: 13px;
        font-weight: 850;
    }

    .expense-category-grid {
        padding: 14px;
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 10px;
    }

    .expense-category-grid div {
        padding: 13px;
        border: 1px solid #d8e3dc;
        border-radius: 15px;
        background: linear-gradient(135deg, #f0fdfa, #fff);
    }

    .expense-category-grid strong {
        display: block;
        margin: 4px 0;
        font-size: 20px;
        font-weight: 950;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-page {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-hero {
        border-color: rgba(45, 212, 191, .38);
        background: linear-gradient(135deg, rgba(6, 22, 39, .98), rgba(13, 116, 105, .94));
        box-shadow: 0 18px 38px rgba(0, 0, 0, .28);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-hero-total {
        border: 1px solid rgba(204, 251, 241, .16);
        background: rgba(255, 255, 255, .12);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-toolbar,
    html.pos-dark-theme body.pos-dark-theme .expense-summary,
    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip,
    html.pos-dark-theme body.pos-dark-theme .expense-form-card,
    html.pos-dark-theme body.pos-dark-theme .expense-list-card,
    html.pos-dark-theme body.pos-dark-theme .expense-category-card {
        border-color: rgba(51, 65, 85, .95);
        background: #111827;
        box-shadow: 0 18px 36px rgba(0, 0, 0, .24);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-toolbar,
    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip {
        background: linear-gradient(180deg, rgba(17, 24, 39, .98), rgba(15, 23, 42, .98));
    }

    html.pos-dark-theme body.pos-dark-theme .expense-periods button {
        border-color: rgba(148, 163, 184, .42);
        color: #e2e8f0;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-periods button.active {
        border-color: rgba(45, 212, 191, .75);
        color: #ffffff;
        background: linear-gradient(135deg, #047857, #0f766e);
        box-shadow: 0 12px 24px rgba(20, 184, 166, .16);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input-control,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input-control,
    html.pos-dark-theme body.pos-dark-theme .expense-page-size {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input,
    html.pos-dark-theme body.pos-dark-theme .expense-page-size .mud-input {
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input-slot,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input-slot,
    html.pos-dark-theme body.pos-dark-theme .expense-page-size .mud-input-slot {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input-label,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input-label,
    html.pos-dark-theme body.pos-dark-theme .expense-page-size .mud-input-label,
    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input-adornment,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input-adornment {
        color: #93c5fd;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-input-outlined-border,
    html.pos-dark-theme body.pos-dark-theme .expense-form-grid .mud-input-outlined-border,
    html.pos-dark-theme body.pos-dark-theme .expense-page-size .mud-input-outlined-border {
        border-color: rgba(148, 163, 184, .36);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-button,
    html.pos-dark-theme body.pos-dark-theme .expense-form-actions .mud-button,
    html.pos-dark-theme body.pos-dark-theme .expense-list-pager .mud-button {
        border-color: rgba(148, 163, 184, .42);
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-filters .mud-button-filled,
    html.pos-dark-theme body.pos-dark-theme .expense-form-actions .mud-button-filled {
        border-color: rgba(45, 212, 191, .58);
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-summary > div {
        border-color: rgba(51, 65, 85, .95);
        background: linear-gradient(145deg, rgba(19, 78, 74, .72), rgba(15, 23, 42, .98) 70%);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-summary strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-summary span,
    html.pos-dark-theme body.pos-dark-theme .expense-summary small,
    html.pos-dark-theme body.pos-dark-theme .expense-form-card header span,
    html.pos-dark-theme body.pos-dark-theme .expense-list-card header span,
    html.pos-dark-theme body.pos-dark-theme .expense-category-card header span,
    html.pos-dark-theme body.pos-dark-theme .expense-category-grid span {
        color: #a7f3d0;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip button {
        border-color: rgba(51, 65, 85, .95);
        color: #f8fafc;
        background: rgba(19, 78, 74, .66);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip button .material-icons {
        color: #22c55e;
        background: rgba(34, 197, 94, .16);
        border: 1px solid rgba(34, 197, 94, .35);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip button small {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip button.active {
        border-color: rgba(45, 212, 191, .76);
        background: linear-gradient(135deg, #047857, #0f766e);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-tab-strip button.active .material-icons {
        color: #064e3b;
        background: #d1fae5;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-form-card header,
    html.pos-dark-theme body.pos-dark-theme .expense-list-card header,
    html.pos-dark-theme body.pos-dark-theme .expense-category-card header {
        border-color: rgba(51, 65, 85, .95);
        background: rgba(19, 78, 74, .72);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-form-card h2,
    html.pos-dark-theme body.pos-dark-theme .expense-list-card h2,
    html.pos-dark-theme body.pos-dark-theme .expense-category-card h2,
    html.pos-dark-theme body.pos-dark-theme .expense-list-card header strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-message {
        border-color: rgba(251, 146, 60, .38);
        color: #fed7aa;
        background: rgba(124, 45, 18, .34);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table,
    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-container,
    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-root,
    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-body,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-container,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-root,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-body,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-pagination {
        color: #f8fafc;
        background: #111827;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-head,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-head {
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-head .mud-table-cell,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-head .mud-table-cell {
        border-color: rgba(94, 234, 212, .18);
        color: #ecfeff;
        font-weight: 950;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-cell,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-cell {
        border-color: rgba(51, 65, 85, .95);
        color: #ffffff;
        font-weight: 750;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-table-row:hover,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-row:hover {
        background: rgba(20, 184, 166, .10);
    }

    html.pos-dark-theme body.pos-dark-theme .expense-ledger-table .mud-icon-button {
        color: #22c55e;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-list-pager,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-pagination {
        border-color: rgba(51, 65, 85, .95);
        color: #e2e8f0;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-pagination-toolbar,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-pagination-caption,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-select,
    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-select-input {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-category-table .mud-table-pagination-actions .mud-icon-button {
        margin-left: 6px;
        border: 1px solid rgba(148, 163, 184, .18);
        background: rgba(30, 41, 59, .78);
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-empty {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-empty strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-empty span {
        color: #a7f3d0;
    }

    html.pos-dark-theme body.pos-dark-theme .expense-empty button {
        border-color: rgba(45, 212, 191, .58);
        color: #ccfbf1;
        background: rgba(20, 184, 166, .12);
    }

    @media (max-width: 1180px) {
        .expense-summary,
        .expense-workspace,
        .expense-tab-strip,
        .expense-category-grid {
            grid-template-columns: 1fr 1fr;
        }

        .expense-summary-main {
            grid-column: 1 / -1;
        }
    }

    @media (max-width: 760px) {
        .expense-page {
            padding: 8px;
        }

        .expense-hero,
        .expense-toolbar {
            flex-direction: column;
            align-items: stretch;
        }

        .expense-hero-total {
            min-width: 0;
            text-align: left;
        }

        .expense-summary,
        .expense-workspace,
        .expense-tab-strip,
        .expense-form-grid,
        .expense-category-grid {
            grid-template-columns: 1fr;
        }
    }
</style>
""";
}
