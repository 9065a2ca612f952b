/*
 * Renders a signed-in profit and loss report page. It fetches a report for a chosen period and
 * outlet, shows a summary statement and one tabbed table, and exports the same data as HTML for
 * printing to PDF or for download as an .xls file. On start it checks the user's role and
 * permissions, applies the period from the route, loads currency settings, then the outlets and
 * then the report. A route change, a period button and the Run P&L button all reload through the
 * same LoadAsync path. Every section reads the shared _report, _period, _outletId, date and tab
 * fields, so a load changes what they all show at the next render.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Authorize only requires sign-in; the finer role and permission test is CanViewSalesReports. The
/// second route puts a segment such as /reports/profit-loss/quarter into PeriodRoute.
/// </summary>
[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/reports/profit-loss")]
[Route("/reports/profit-loss/{PeriodRoute}")]
public class ProfitLossReportsPage : ComponentBase
{
    /// <summary>
    /// These period names are used three ways: as the button labels, as the Period value sent in
    /// the request, and, lowercased, as the route segment that SetPeriodAsync writes.
    /// </summary>
    private const string TodayPeriod = "Today";
    private const string MonthPeriod = "Month";
    private const string QuarterPeriod = "Quarter";
    private const string YearPeriod = "Year";
    private const string CustomPeriod = "Custom";
    /// <summary>
    /// Tab keys that are compared with _activePlTab. They pick which single report card is rendered
    /// and which tab button gets the active class.
    /// </summary>
    private const string PlProductTab = "product";
    private const string PlCategoryTab = "category";
    private const string PlExpenseTab = "expenses";

    /// <summary>
    /// The order of this array is the order of the period buttons in the toolbar.
    /// </summary>
    private static readonly string[] Periods = [TodayPeriod, MonthPeriod, QuarterPeriod, YearPeriod, CustomPeriod];
    /// <summary>
    /// Page sizes offered by each table's pager. The tables start at 10 rows per page, which is one
    /// of these options.
    /// </summary>
    private static readonly int[] PageSizeOptions = [5, 10, 25, 50];
    /// <summary>
    /// Starts as an empty report so the hero, statement and tables can render zero values before
    /// the first load finishes, or after a call returns no data.
    /// </summary>
    private ProfitLossReportDto _report = new();
    private List<OutletDto> _outlets = [];
    /// <summary>
    /// Month is the fallback when the route has no period segment or an unrecognised one.
    /// </summary>
    private string _period = MonthPeriod;
    /// <summary>
    /// 0 means all outlets. LoadAsync then sends no outlet filter, and SelectedOutletLabel prints
    /// All outlets.
    /// </summary>
    private int _outletId;
    /// <summary>
    /// The defaults give a month-to-date range, from the 1st of the current month through today.
    /// The dates reach the request only when the Custom period is selected.
    /// </summary>
    private DateTime? _fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime? _toDate = DateTime.Today;
    /// <summary>
    /// Shown by ApiUnavailableAlert at the top of the page. It also holds the role message when
    /// access is refused.
    /// </summary>
    private string? _errorMessage;
    private string _activePlTab = PlProductTab;
    /// <summary>
    /// True while a load runs. The loader appears above the statement, and the statement keeps
    /// showing the previous report in the meantime.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// Drives the Disabled state of the PDF and Excel buttons. A report counts as having data if it
    /// has at least one invoice or any item, category or expense row. Totals such as repair revenue
    /// with zero invoices and no rows leave the exports disabled.
    /// </summary>
    private bool HasReportData =>
        _report.Summary.InvoiceCount > 0 ||
        _report.Lines.Any() ||
        _report.Categories.Any() ||
        _report.OperatingExpenses.Any();

    /// <summary>
    /// Raw route segment. ApplyPeriodFromRoute normalises it before use, so any casing or known
    /// alias works.
    /// </summary>
    [Parameter] public string? PeriodRoute { get; set; }
    [Inject] private IClientAuthService AuthService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private InvoicesApiClient InvoicesApiClient { get; set; } = default!;

    /// <summary>
    /// Order matters here. The permission check comes first, so a refused user gets only the
    /// message and none of the loads below. Outlets load before the report so the outlet select and
    /// SelectedOutletLabel have names to show.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Set before the first await, because Blazor renders while this method is suspended and
        // that first render should already show the loader.
        _isLoading = true;
        var user = await AuthService.GetCurrentUserAsync();
        // On refusal the loader is switched off and the method stops, so the route period,
        // currency, outlets and report are not fetched here.
        if (!CanViewSalesReports(user))
        {
            _errorMessage = "Profit and loss reporting is not enabled for your role. Ask the Owner Admin to assign View sales reports or View reports, then sign in again.";
            _isLoading = false;
            return;
        }

        // Applying the route period here means OnParametersSetAsync, which Blazor calls right
        // after this method, sees no change and skips a second report load.
        ApplyPeriodFromRoute();
        // Awaited before any report figure is shown through Money, which formats with
        // CurrencyDisplay.
        await CurrencyDisplay.LoadAsync();
        await LoadOutletsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Grants access when the user has the SuperAdmin user type, holds the OWNER role, or has the
    /// wildcard, reports.view or reports.sales.view permission. Every comparison ignores case, so
    /// OWNER and owner both pass. A null user is refused. Called on start and again at the top of
    /// every LoadAsync.
    /// </summary>
    private static bool CanViewSalesReports(AuthUserDto? user) =>
        user is not null &&
        (user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) ||
         user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase) ||
         user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase) ||
         user.PermissionCodes.Contains("reports.view", StringComparer.OrdinalIgnoreCase) ||
         user.PermissionCodes.Contains("reports.sales.view", StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Runs on the first render and whenever the route parameter changes, e.g. navigating from
    /// /reports/profit-loss/month to /reports/profit-loss/year. The report reloads only when the
    /// normalised period differs, so moving from year to the alias annual sends no extra request.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var previousPeriod = _period;
        ApplyPeriodFromRoute();
        // SetPeriodAsync updates _period before it navigates. The parameter update caused by that
        // navigation therefore finds the period unchanged and does not load a second time.
        if (_period != previousPeriod) await LoadAsync();
    }

    /// <summary>
    /// Fills the outlet dropdown. A missing Data list becomes empty, so only All outlets is
    /// offered.
    /// </summary>
    private async Task LoadOutletsAsync()
    {
        var result = await OwnerAdminApiClient.GetOutletsAsync();
        _outlets = result.Data ?? [];
        // A completed report call in LoadAsync assigns _errorMessage from its own result, which
        // replaces whatever this sets.
        _errorMessage = result.ErrorMessage;
    }

    /// <summary>
    /// Single path for every report fetch: start-up, route change, period buttons and Run P&amp;L.
    /// Each time it rechecks permission, validates a custom range, shows the loader, sends the
    /// filters and swaps in the new report.
    /// </summary>
    private async Task LoadAsync()
    {
        // Returns silently on refusal, so the role message set during start-up stays on screen.
        if (!CanViewSalesReports(await AuthService.GetCurrentUserAsync())) return;
        // Only a Custom range is validated, and only when both dates are set. For example, From
        // the 20th and To the 5th of the same month stops here with a warning and keeps the
        // previous report. An empty date is passed through as null.
        if (_period == CustomPeriod && _fromDate.HasValue && _toDate.HasValue && _fromDate.Value > _toDate.Value)
        {
            // The warning returns before _isLoading is set, so the loader does not flash for a
            // rejected range.
            Snackbar.Add("From date cannot be after to date.", Severity.Warning);
            return;
        }

        _isLoading = true;
        // Forces a render so the loader appears before the network wait. InvokeAsync keeps the
        // call on the renderer's context whether LoadAsync is triggered by an event or by a
        // lifecycle method.
        await InvokeAsync(StateHasChanged);
        try
        {
            // Preset periods send only the period name, and the dates are left for the server to
            // work out; only Custom sends the picker dates. An outlet id of 0 becomes null, which
            // means no outlet filter.
            var result = await InvoicesApiClient.GetProfitLossReportAsync(new SalesReportRequestDto
            {
                Period = _period,
                FromDate = _period == CustomPeriod ? _fromDate : null,
                ToDate = _period == CustomPeriod ? _toDate : null,
                OutletId = _outletId > 0 ? _outletId : (int?)null
            });
            _errorMessage = result.ErrorMessage;
            // A missing payload resets to an empty report instead of keeping the old figures, so
            // HasReportData becomes false and the exports are disabled.
            _report = result.Data ?? new ProfitLossReportDto();
        }
        finally
        {
            // Clearing the flag in finally stops the loader from staying on if the API call
            // throws. The exception itself still propagates.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Normalises the clicked label and writes it to the URL in lowercase, e.g. Quarter becomes
    /// /reports/profit-loss/quarter. It then loads directly instead of waiting for the parameter
    /// change.
    /// </summary>
    private async Task SetPeriodAsync(string period)
    {
        _period = NormalizePeriod(period);
        NavigationManager.NavigateTo($"/reports/profit-loss/{_period.ToLowerInvariant()}");
        await LoadAsync();
    }

    /// <summary>
    /// An empty or whitespace segment, as on the bare /reports/profit-loss route, leaves the
    /// current _period as it is.
    /// </summary>
    private void ApplyPeriodFromRoute()
    {
        if (!string.IsNullOrWhiteSpace(PeriodRoute))
            _period = NormalizePeriod(PeriodRoute);
    }

    /// <summary>
    /// Maps any casing of the five names, plus the aliases quarterly, annual and annually, to a
    /// canonical constant. Everything else falls through to Month, including month, monthly or an
    /// unknown word. Examples: TODAY gives Today, Annually gives Year, weekly gives Month.
    /// </summary>
    private static string NormalizePeriod(string period)
    {
        if (string.Equals(period, TodayPeriod, StringComparison.OrdinalIgnoreCase)) return TodayPeriod;
        if (string.Equals(period, QuarterPeriod, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "quarterly", StringComparison.OrdinalIgnoreCase)) return QuarterPeriod;
        if (string.Equals(period, YearPeriod, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "annual", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(period, "annually", StringComparison.OrdinalIgnoreCase)) return YearPeriod;
        if (string.Equals(period, CustomPeriod, StringComparison.OrdinalIgnoreCase)) return CustomPeriod;
        return MonthPeriod;
    }

    /// <summary>
    /// Both class helpers compare without case. For the inactive case they return an empty class,
    /// so the attribute is still rendered.
    /// </summary>
    private string PeriodClass(string period) => string.Equals(_period, period, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;
    private string PlTabClass(string tab) => string.Equals(_activePlTab, tab, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;
    /// <summary>
    /// All currency text goes through CurrencyDisplay, so the page and the exports share one
    /// format.
    /// </summary>
    private string Money(decimal value) => CurrencyDisplay.Format(value);
    /// <summary>
    /// Null, empty or whitespace variant and HSN values print as a dash, both in the grid and in
    /// the exports.
    /// </summary>
    private static string DisplayOrDash(string? value) => string.IsNullOrWhiteSpace(value) ? "-" : value;
    /// <summary>
    /// Zero counts as positive, so a break-even row gets the profit-positive colour.
    /// </summary>
    private static string ProfitClass(decimal value) => value >= 0 ? "profit-positive" : "profit-negative";

    /// <summary>
    /// Hands the title and the built HTML to the posPrint.printHtml script. Its boolean result
    /// picks between a success message and a popup-blocked warning.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", "Profit and Loss Report", BuildReportHtml(), "report");
        Snackbar.Add(opened
            ? "Profit and loss report opened for PDF export."
            : "Browser blocked the export window. Allow popups and try again.", opened ? Severity.Success : Severity.Warning);
    }

    private void GoBack() => NavigationManager.NavigateTo("/reports");

    /// <summary>
    /// Downloads the same HTML that the PDF export uses, labelled with an Excel MIME type. The .xls
    /// name carries the local time in yyyyMMdd-HHmm form. The file body is the HTML tables, not a
    /// spreadsheet format. The success message is shown without any result from the script.
    /// </summary>
    private async Task ExportExcelAsync()
    {
        await JSRuntime.InvokeVoidAsync(
            "posPrint.downloadText",
            $"profit-loss-{DateTime.Now:yyyyMMdd-HHmm}.xls",
            BuildReportHtml(),
            "application/vnd.ms-excel;charset=utf-8");
        Snackbar.Add("Profit and loss Excel downloaded.", Severity.Success);
    }

    /// <summary>
    /// Builds one HTML document from the current _report: a header with range, outlet, generation
    /// time and net profit, then four tables, a note and a footer. Every dynamic value is
    /// HTML-encoded through Html, including the money strings that are already formatted.
    /// </summary>
    private string BuildReportHtml()
    {
        var builder = new StringBuilder();
        // The header shows the range label, the outlet label and the generation time in local dd
        // MMM yyyy HH:mm form, with net profit as the badge.
        builder.Append("<main class=\"shift-report-print pnl-report-print\">")
            .Append("<header><div><span>Finance Report</span><h1>Profit and Loss Statement</h1>")
            .Append("<p>").Append(Html(_report.RangeLabel)).Append(" | ").Append(Html(SelectedOutletLabel)).Append("</p>")
            .Append("<p>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</p></div>")
            .Append("<div class=\"print-badge\"><small>Net Profit</small><strong>").Append(Html(Money(_report.Summary.NetProfit))).Append("</strong></div></header>");

        // Statement rows in presentation order. Percentages use the 0.## format, so 33.3333 prints
        // as 33.33 and 40 prints as 40.
        AppendTable(builder, "Profit and Loss Statement", ["Particulars", "Amount"],
        [
            ["Gross sales", Money(_report.Summary.GrossSales)],
            ["Less: sales returns", Money(_report.Summary.SalesReturns)],
            ["Less: discounts and offers", Money(_report.Summary.Discounts)],
            ["POS net revenue before GST", Money(_report.Summary.NetRevenue)],
            ["Repair service revenue", Money(_report.Summary.RepairRevenue)],
            ["Less: cost of goods sold", Money(_report.Summary.CostOfGoodsSold)],
            ["Gross profit", Money(_report.Summary.GrossProfit)],
            ["Gross margin", $"{_report.Summary.GrossMarginPercent:0.##}%"],
            ["Less: operating expenses", Money(_report.Summary.OperatingExpenses)],
            ["Net profit", Money(_report.Summary.NetProfit)],
            ["Net margin", $"{_report.Summary.NetMarginPercent:0.##}%"],
            ["GST collected (tax liability, not profit)", Money(_report.Summary.TaxCollected)],
            ["Expense GST / tax tracked", Money(_report.Summary.OperatingExpenseTax)],
            ["Refunded amount", Money(_report.Summary.RefundedAmount)],
            ["Invoices / returns", $"{_report.Summary.InvoiceCount} / {_report.Summary.ReturnCount}"]
        ]);

        // Collection tables get their rows lazily from Select. An empty list still produces the
        // section and header row, with an empty body.
        AppendTable(builder, "Operating Expenses", ["Category", "Entries", "Amount", "GST / Tax", "Total"],
            _report.OperatingExpenses.Select(expense => new[]
            {
                expense.Category,
                expense.Count.ToString(),
                Money(expense.Amount),
                Money(expense.TaxAmount),
                Money(expense.TotalAmount)
            }));

        // The on-screen grid merges item, variant and HSN into one cell. This export gives them
        // separate columns, so it has nine columns against seven on screen.
        AppendTable(builder, "Item-wise Profit", ["Item", "Variant", "HSN", "Sold", "Returned", "Revenue", "COGS", "Profit", "Margin"],
            _report.Lines.Select(line => new[]
            {
                line.ProductName,
                DisplayOrDash(line.VariantName),
                DisplayOrDash(line.HsnCode),
                line.SoldQuantity.ToString(),
                line.ReturnedQuantity.ToString(),
                Money(line.NetRevenue),
                Money(line.CostOfGoodsSold),
                Money(line.GrossProfit),
                $"{line.MarginPercent:0.##}%"
            }));

        AppendTable(builder, "Category Profit", ["Category", "Revenue", "COGS", "Profit", "Margin"],
            _report.Categories.Select(category => new[]
            {
                category.CategoryName,
                Money(category.NetRevenue),
                Money(category.CostOfGoodsSold),
                Money(category.GrossProfit),
                $"{category.MarginPercent:0.##}%"
            }));
        // The fixed note and footer are appended without encoding because they carry no report
        // data.
        builder.Append("<section class=\"note\"><strong>Note:</strong> This P&L calculates gross profit using product purchase cost and deducts recorded operating expenses such as rent, salary, packaging, commissions, wastage, utilities and other overheads for the selected filter.</section>");
        builder.Append("<footer>End of profit and loss statement</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// Writes one titled table, encoding each header and cell separately. The number of cells in a
    /// row is not checked against the number of headers, so callers must keep each row array
    /// aligned with its headers.
    /// </summary>
    private static void AppendTable(StringBuilder builder, string title, string[] headers, IEnumerable<string[]> rows)
    {
        builder.Append("<section class=\"section\"><h2>").Append(Html(title)).Append("</h2><table><thead><tr>");
        foreach (var header in headers) builder.Append("<th>").Append(Html(header)).Append("</th>");
        builder.Append("</tr></thead><tbody>");
        foreach (var cells in rows)
        {
            builder.Append("<tr>");
            foreach (var cell in cells) builder.Append("<td>").Append(Html(cell)).Append("</td>");
            builder.Append("</tr>");
        }
        builder.Append("</tbody></table></section>");
    }

    /// <summary>
    /// Null becomes an empty string before encoding, so a missing name renders as an empty cell.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Outlet text for the export header. 0 gives All outlets, an id not found in _outlets gives
    /// Selected outlet, and otherwise it is Name (Code).
    /// </summary>
    private string SelectedOutletLabel
    {
        get
        {
            if (_outletId <= 0) return "All outlets";
            var outlet = _outlets.FirstOrDefault(outlet => outlet.Id == _outletId);
            return outlet is null ? "Selected outlet" : $"{outlet.Name} ({outlet.Code})";
        }
    }

    /// <summary>
    /// Builds the page by hand. Fixed sequence numbers let Blazor's diff match unchanged parts
    /// between renders. The section methods are added as RenderFragment content, so each one starts
    /// its own numbering at 0. Sections render top to bottom: error alert, hero, toolbar, optional
    /// loader, statement, note, tabs, the active card and the stylesheet.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pl-report-page");
        builder.OpenComponent<ApiUnavailableAlert>(2);
        builder.AddComponentParameter(3, "Message", _errorMessage);
        builder.CloseComponent();
        builder.AddContent(4, RenderHero);
        builder.AddContent(5, RenderToolbar);

        // The loader is added on top of the rest of the page, not in place of it.
        if (_isLoading)
        {
            builder.OpenComponent<ReportLoader>(6);
            builder.AddComponentParameter(7, "Title", "Loading profit and loss");
            builder.AddComponentParameter(8, "Message", "Calculating sales, purchase cost, operating expenses, and net profit.");
            builder.CloseComponent();
        }

        builder.AddContent(9, RenderStatement);
        builder.AddMarkupContent(10, "<section class=\"pl-note\"><span class=\"material-icons\">info</span><p>Operating expenses are deducted before net profit. Expense GST is shown separately so finance can review input tax treatment outside cash profit.</p></section>");
        builder.AddContent(11, RenderTabStrip);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "pl-grid tabbed");
        // Only one branch matches, because _activePlTab only ever holds one of the three tab
        // constants. Each card has its own sequence number, so switching tabs replaces the card
        // instead of patching one card into another.
        if (_activePlTab == PlProductTab)
        {
            // The count text comes from the collection's Count, e.g. 12 items, and is shown even
            // when it is zero.
            AddReportCard<ProfitLossLineDto>(builder, 14, "Product margin", "Item-wise profit", $"{_report.Lines.Count} items",
                _report.Lines, ["Item", "Sold", "Returned", "Revenue", "COGS", "Profit", "Margin"], LineRow, "No profit rows found.");
        }

        if (_activePlTab == PlCategoryTab)
        {
            AddReportCard<ProfitLossCategoryDto>(builder, 15, "Category margin", "Profit by category", $"{_report.Categories.Count} groups",
                _report.Categories, ["Category", "Revenue", "COGS", "Profit", "Margin"], CategoryRow, "No category margin found.");
        }

        if (_activePlTab == PlExpenseTab)
        {
            AddReportCard<ProfitLossExpenseCategoryDto>(builder, 16, "Overheads", "Operating expenses", $"{_report.OperatingExpenses.Count} groups",
                _report.OperatingExpenses, ["Category", "Entries", "Amount", "GST / Tax", "Total"], ExpenseRow, "No operating expenses recorded for this range.");
        }
        builder.CloseElement();
        builder.CloseElement();
        // The stylesheet is part of this component's output, so its rules are in the document only
        // while this page is rendered.
        builder.AddMarkupContent(17, ReportStyles);
    }

    /// <summary>
    /// Banner showing the range label, net profit and net margin from _report. Before the first
    /// load these come from the empty default report.
    /// </summary>
    private void RenderHero(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pl-hero");
        builder.AddMarkupContent(2, "<div><span>Finance report</span><h1>Profit and loss</h1><p>Real-world P&L from POS sales, returns, discounts, purchase cost, and operating expenses.</p></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pl-hero-profit");
        builder.OpenElement(5, "small");
        builder.AddContent(6, _report.RangeLabel);
        builder.CloseElement();
        builder.OpenElement(7, "strong");
        builder.AddContent(8, Money(_report.Summary.NetProfit));
        builder.CloseElement();
        builder.OpenElement(9, "em");
        builder.AddContent(10, $"{_report.Summary.NetMarginPercent:0.##}% net margin");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Toolbar with the period buttons, the Custom date pickers, the outlet select and the action
    /// buttons. Changing a date or the outlet only updates fields; nothing reloads until Run
    /// P&amp;L or a period button is pressed.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pl-toolbar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pl-periods");
        // The loop reuses sequence numbers 4 to 8 for every button, which Blazor accepts for
        // repeated content. The foreach variable is fresh on each iteration, so each onclick
        // lambda captures its own period.
        foreach (var period in Periods)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", PeriodClass(period));
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPeriodAsync(period)));
            builder.AddContent(8, period);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pl-filters");
        // The pickers exist only for Custom. Their values stay in the fields when another period
        // is chosen but are not sent with it.
        if (_period == CustomPeriod)
        {
            AddDatePicker(builder, 11, "From", _fromDate, value => { _fromDate = value; });
            AddDatePicker(builder, 12, "To", _toDate, value => { _toDate = value; });
        }

        builder.OpenComponent<MudSelect<int>>(13);
        builder.AddComponentParameter(14, "Label", "Outlet");
        builder.AddComponentParameter(15, "Variant", Variant.Outlined);
        builder.AddComponentParameter(16, "Margin", Margin.Dense);
        builder.AddComponentParameter(17, "Value", _outletId);
        // Selecting an outlet stores the id but does not reload the report.
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _outletId = value; }));
        // All outlets (0) comes first, then the outlets sorted by name. Every outlet option shares
        // sequence 1, and AddOutletOption wraps each one in a region so its inner numbering stays
        // separate.
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(options =>
        {
            AddOutletOption(options, 0, 0, "All outlets");
            foreach (var outlet in _outlets.OrderBy(e => e.Name))
            {
                AddOutletOption(options, 1, outlet.Id, outlet.Name + " (" + outlet.Code + ")");
            }
        }));
        builder.CloseComponent();

        // Run P&L and Back are always enabled; the export buttons follow HasReportData.
        AddToolbarButton(builder, 20, Variant.Filled, Icons.Material.Filled.Calculate, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync), "Run P&L");
        AddToolbarButton(builder, 21, Variant.Outlined, Icons.Material.Filled.PictureAsPdf, !HasReportData,
            EventCallback.Factory.Create<MouseEventArgs>(this, ExportPdfAsync), "PDF");
        AddToolbarButton(builder, 22, Variant.Outlined, Icons.Material.Filled.TableChart, !HasReportData,
            EventCallback.Factory.Create<MouseEventArgs>(this, ExportExcelAsync), "EXCEL");
        AddToolbarButton(builder, 23, Variant.Outlined, Icons.Material.Filled.ArrowBack, false,
            EventCallback.Factory.Create<MouseEventArgs>(this, GoBack), "BACK");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the picker in a region so the two pickers can use the same inner numbers 0 to 5. The
    /// callback only writes the field through dateChanged; the range is checked later in LoadAsync.
    /// </summary>
    private void AddDatePicker(RenderTreeBuilder builder, int sequence, string label, DateTime? date, Action<DateTime?> dateChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Date", date);
        builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create(this, dateChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The label is added as text content, so Blazor escapes outlet names instead of parsing them
    /// as markup.
    /// </summary>
    private static void AddOutletOption(RenderTreeBuilder builder, int sequence, int value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<int>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Every toolbar button uses the Primary colour. Only the variant, icon, disabled state, click
    /// handler and label vary.
    /// </summary>
    private static void AddToolbarButton(RenderTreeBuilder builder, int sequence, Variant variant, string icon, bool disabled, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", icon);
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.AddComponentParameter(5, "OnClick", onClick);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Statement grid: the highlighted net profit block with sale and return counts, followed by
    /// eleven labelled figures. Four of those figures carry a note line.
    /// </summary>
    private void RenderStatement(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pl-statement");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pl-statement-main");
        builder.AddMarkupContent(4, "<small>Net profit</small>");
        builder.OpenElement(5, "strong");
        builder.AddContent(6, Money(_report.Summary.NetProfit));
        builder.CloseElement();
        builder.OpenElement(7, "span");
        builder.AddContent(8, $"{_report.Summary.InvoiceCount} sales | {_report.Summary.ReturnCount} returns");
        builder.CloseElement();
        builder.CloseElement();

        AddStatementItem(builder, 9, "Gross sales", Money(_report.Summary.GrossSales));
        AddStatementItem(builder, 10, "Less returns", Money(_report.Summary.SalesReturns));
        AddStatementItem(builder, 11, "Less discounts", Money(_report.Summary.Discounts));
        AddStatementItem(builder, 12, "POS net revenue", Money(_report.Summary.NetRevenue));
        AddStatementItem(builder, 13, "Repair revenue", Money(_report.Summary.RepairRevenue), "From delivered Jobsheets");
        AddStatementItem(builder, 14, "COGS", Money(_report.Summary.CostOfGoodsSold));
        AddStatementItem(builder, 15, "Gross profit", Money(_report.Summary.GrossProfit), $"{_report.Summary.GrossMarginPercent:0.##}% gross margin");
        AddStatementItem(builder, 16, "Operating expenses", Money(_report.Summary.OperatingExpenses));
        AddStatementItem(builder, 17, "Expense GST", Money(_report.Summary.OperatingExpenseTax), "Tracked separately");
        AddStatementItem(builder, 18, "GST collected", Money(_report.Summary.TaxCollected), "Tax liability, not profit");
        AddStatementItem(builder, 19, "Refunded", Money(_report.Summary.RefundedAmount));
        builder.CloseElement();
    }

    /// <summary>
    /// The small note element is emitted only when note is not null. An empty string still emits an
    /// empty element.
    /// </summary>
    private static void AddStatementItem(RenderTreeBuilder builder, int sequence, string label, string value, string? note = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "strong");
        builder.AddContent(4, value);
        builder.CloseElement();
        if (note is not null)
        {
            builder.OpenElement(5, "small");
            builder.AddContent(6, note);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Three tab buttons, one per report card. Each icon name is written as the text of its
    /// material-icons span.
    /// </summary>
    private void RenderTabStrip(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pl-tab-strip");
        AddTabButton(builder, 2, PlProductTab, "inventory_2", "Product margin", "Item-wise profit");
        AddTabButton(builder, 3, PlCategoryTab, "category", "Category margin", "Profit groups");
        AddTabButton(builder, 4, PlExpenseTab, "receipt_long", "Overheads", "Operating expenses");
        builder.CloseElement();
    }

    private void AddTabButton(RenderTreeBuilder builder, int sequence, string tab, string icon, string title, string subtitle)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", PlTabClass(tab));
        // A click only switches _activePlTab. The card data is already in _report, so no request
        // is made.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _activePlTab = tab; }));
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
    /// Generic card: a header with caption, title and count, then a MudTable over items. The
    /// headers and rowTemplate come in separately, so the header count must equal the number of
    /// cells rowTemplate adds. That is seven for LineRow and five each for CategoryRow and
    /// ExpenseRow.
    /// </summary>
    private static void AddReportCard<TItem>(RenderTreeBuilder builder, int sequence, string caption, string title, string countText,
        IEnumerable<TItem> items, string[] headers, RenderFragment<TItem> rowTemplate, string emptyText)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pl-card");
        builder.OpenElement(2, "header");
        builder.OpenElement(3, "div");
        builder.OpenElement(4, "span");
        builder.AddContent(5, caption);
        builder.CloseElement();
        builder.OpenElement(6, "h2");
        builder.AddContent(7, title);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "strong");
        builder.AddContent(9, countText);
        builder.CloseElement();
        builder.CloseElement();

        // The header is fixed inside a 420px-high scroll area, and the table starts at ten rows
        // per page. The pager offers PageSizeOptions.
        builder.OpenComponent<MudTable<TItem>>(10);
        builder.AddComponentParameter(11, "Class", "pl-data-table");
        builder.AddComponentParameter(12, "Items", items);
        builder.AddComponentParameter(13, "Dense", true);
        builder.AddComponentParameter(14, "Hover", true);
        builder.AddComponentParameter(15, "FixedHeader", true);
        builder.AddComponentParameter(16, "Height", "420px");
        builder.AddComponentParameter(17, "RowsPerPage", 10);
        builder.AddComponentParameter(18, "HeaderContent", (RenderFragment)(header =>
        {
            foreach (var heading in headers)
            {
                header.OpenComponent<MudTh>(0);
                header.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, heading)));
                header.CloseComponent();
            }
        }));
        builder.AddComponentParameter(19, "RowTemplate", rowTemplate);
        // Shown when items is empty, e.g. the expenses card for a range with no recorded expenses.
        builder.AddComponentParameter(20, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenElement(0, "div");
            empty.AddAttribute(1, "class", "pl-empty");
            empty.AddContent(2, emptyText);
            empty.CloseElement();
        }));
        builder.AddComponentParameter(21, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(0);
            pager.AddComponentParameter(1, "PageSizeOptions", PageSizeOptions);
            pager.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Seven cells matching the product card headers. The first cell combines name, variant and
    /// HSN, with a dash for any missing value. Only the profit cell gets a colour based on its
    /// sign.
    /// </summary>
    private RenderFragment LineRow(ProfitLossLineDto line) => row =>
    {
        AddCell(row, 0, content =>
        {
            content.OpenElement(0, "strong");
            content.AddContent(1, line.ProductName);
            content.CloseElement();
            content.AddMarkupContent(2, "<br>");
            content.OpenElement(3, "small");
            content.AddContent(4, DisplayOrDash(line.VariantName));
            content.AddContent(5, " | HSN ");
            content.AddContent(6, DisplayOrDash(line.HsnCode));
            content.CloseElement();
        });
        // Quantities are added as values rather than preformatted strings, so they render with
        // default formatting.
        AddCell(row, 1, content => content.AddContent(0, line.SoldQuantity));
        AddCell(row, 2, content => content.AddContent(0, line.ReturnedQuantity));
        AddCell(row, 3, content => content.AddContent(0, Money(line.NetRevenue)));
        AddCell(row, 4, content => content.AddContent(0, Money(line.CostOfGoodsSold)));
        AddStrongCell(row, 5, Money(line.GrossProfit), ProfitClass(line.GrossProfit));
        AddCell(row, 6, content => content.AddContent(0, $"{line.MarginPercent:0.##}%"));
    };

    /// <summary>
    /// Five cells. The name and profit are bold, and profit is coloured by its sign.
    /// </summary>
    private RenderFragment CategoryRow(ProfitLossCategoryDto category) => row =>
    {
        AddStrongCell(row, 0, category.CategoryName);
        AddCell(row, 1, content => content.AddContent(0, Money(category.NetRevenue)));
        AddCell(row, 2, content => content.AddContent(0, Money(category.CostOfGoodsSold)));
        AddStrongCell(row, 3, Money(category.GrossProfit), ProfitClass(category.GrossProfit));
        AddCell(row, 4, content => content.AddContent(0, $"{category.MarginPercent:0.##}%"));
    };

    /// <summary>
    /// Five cells. The total is bold but carries no colour class.
    /// </summary>
    private RenderFragment ExpenseRow(ProfitLossExpenseCategoryDto expense) => row =>
    {
        AddStrongCell(row, 0, expense.Category);
        AddCell(row, 1, content => content.AddContent(0, expense.Count));
        AddCell(row, 2, content => content.AddContent(0, Money(expense.Amount)));
        AddCell(row, 3, content => content.AddContent(0, Money(expense.TaxAmount)));
        AddStrongCell(row, 4, Money(expense.TotalAmount));
    };

    /// <summary>
    /// Every cell is a MudTd inside its own region, so callers can number their cells from 0
    /// without clashing with the inner numbers.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Bold cell. The class attribute is skipped when cssClass is null, leaving sequence 1 unused;
    /// Blazor allows this because sequence numbers only need to keep increasing.
    /// </summary>
    private static void AddStrongCell(RenderTreeBuilder builder, int sequence, string? text, string? cssClass = null)
    {
        AddCell(builder, sequence, content =>
        {
            content.OpenElement(0, "strong");
            if (cssClass is not null)
                content.AddAttribute(1, "class", cssClass);
            content.AddContent(2, text);
            content.CloseElement();
        });
    }

    /// <summary>
    /// Page stylesheet kept as a raw string literal. Dark-theme rules apply only when both html and
    /// body carry pos-dark-theme. Below 1180px the statement, grid and tab strip drop to two
    /// columns, with the net profit block spanning the row. Below 760px they drop to one column,
    /// and the hero and toolbar stack vertically.
    /// </summary>
    private const string ReportStyles = """
<style>
    .pl-report-page {
        max-width: 1680px;
        margin: 0 auto;
        padding: 14px;
        display: flex;
        flex-direction: column;
        gap: 14px;
    }

    .pl-hero,
    .pl-toolbar,
    .pl-statement,
    .pl-note,
    .pl-tab-strip,
    .pl-card {
        border: 1px solid #d8e3dc;
        border-radius: 18px;
        background: #fff;
        box-shadow: 0 16px 36px rgba(15, 23, 42, .08);
    }

    .pl-hero {
        display: flex;
        justify-content: space-between;
        gap: 18px;
        padding: 20px;
        color: #fff;
        background: linear-gradient(135deg, #0b1f33, #0f766e);
    }

    .pl-hero span,
    .pl-hero-profit small,
    .pl-hero-profit em,
    .pl-card header span,
    .pl-statement span,
    .pl-statement small {
        font-size: 11px;
        font-weight: 950;
        text-transform: uppercase;
    }

    .pl-hero span,
    .pl-hero-profit small,
    .pl-hero-profit em {
        color: #d9fff0;
    }

    .pl-hero h1 {
        margin: 4px 0;
        font-size: 30px;
        font-weight: 950;
    }

    .pl-hero p {
        margin: 0;
        color: #e7fff4;
        font-weight: 750;
    }

    .pl-hero-profit {
        min-width: 250px;
        padding: 16px;
        border-radius: 16px;
        background: rgba(255, 255, 255, .12);
        text-align: right;
    }

    .pl-hero-profit strong {
        display: block;
        font-size: 34px;
        font-weight: 950;
    }

    .pl-toolbar,
    .pl-periods,
    .pl-filters {
        display: flex;
        align-items: center;
        gap: 10px;
        flex-wrap: wrap;
    }

    .pl-toolbar {
        justify-content: space-between;
        padding: 10px;
    }

    .pl-periods button {
        min-height: 42px;
        padding: 0 16px;
        border: 1px solid #cbd5e1;
        border-radius: 999px;
        color: #334155;
        background: #fff;
        font-weight: 950;
        cursor: pointer;
    }

    .pl-periods button.active {
        border-color: #0f766e;
        color: #fff;
        background: #0f766e;
    }

    .pl-statement {
        display: grid;
        grid-template-columns: 1.4fr repeat(4, minmax(0, 1fr));
        gap: 10px;
        padding: 12px;
        background: #f8fafc;
    }

    .pl-statement > div {
        padding: 13px;
        border: 1px solid #d8e3dc;
        border-radius: 15px;
        background: #fff;
    }

    .pl-statement strong {
        display: block;
        margin: 4px 0;
        color: #0f172a;
        font-size: 21px;
        font-weight: 950;
    }

    .pl-statement-main {
        color: #fff;
        background: linear-gradient(135deg, #0b3f22, #0f766e) !important;
    }

    .pl-statement-main strong {
        color: #fff;
        font-size: 28px;
    }

    .pl-statement-main span,
    .pl-statement-main small {
        color: #d9fff0;
    }

    .pl-note {
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 12px 14px;
        color: #334155;
        background: #f8fafc;
        font-weight: 800;
    }

    .pl-note p {
        margin: 0;
    }

    .pl-note .material-icons {
        color: #0f766e;
    }

    .pl-grid {
        display: grid;
        grid-template-columns: 1.1fr .9fr;
        gap: 14px;
    }

    .pl-grid.tabbed {
        grid-template-columns: 1fr;
    }

    .pl-tab-strip {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 8px;
        padding: 8px;
        background:
            linear-gradient(135deg, rgba(240, 253, 250, .72), rgba(255, 255, 255, .96));
    }

    .pl-tab-strip button {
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

    .pl-tab-strip button .material-icons {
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

    .pl-tab-strip button strong,
    .pl-tab-strip button small {
        display: block;
    }

    .pl-tab-strip button strong {
        grid-column: 2;
        grid-row: 1;
        font-size: 14px;
        font-weight: 950;
        line-height: 1.15;
        white-space: normal;
    }

    .pl-tab-strip button small {
        grid-column: 2;
        grid-row: 2;
        margin-top: 3px;
        color: #64748b;
        font-size: 11px;
        font-weight: 850;
        line-height: 1.2;
        white-space: normal;
    }

    .pl-tab-strip button.active {
        border-color: #0f766e;
        color: #fff;
        background: linear-gradient(135deg, #0b5f45, #0f766e);
        box-shadow: 0 14px 26px rgba(15, 118, 110, .2);
    }

    .pl-tab-strip button.active .material-icons {
        color: #0f766e;
        background: #d9fff0;
    }

    .pl-tab-strip button.active small {
        color: #d9fff0;
    }

    .pl-card {
        overflow: hidden;
    }

    .pl-card header {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        padding: 14px 16px;
        border-bottom: 1px solid #e2e8f0;
        background: #f8fafc;
    }

    .pl-card h2 {
        margin: 2px 0 0;
        font-size: 21px;
        font-weight: 950;
    }

    .pl-card header strong {
        color: #0f766e;
        font-weight: 950;
    }

    .profit-positive {
        color: #0f766e;
    }

    .profit-negative {
        color: #dc2626;
    }

    .pl-empty {
        min-height: 120px;
        display: grid;
        place-items: center;
        color: #64748b;
        font-weight: 850;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-report-page {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-hero {
        border-color: rgba(45, 212, 191, .38);
        background: linear-gradient(135deg, rgba(6, 22, 39, .98), rgba(13, 116, 105, .94));
        box-shadow: 0 18px 38px rgba(0, 0, 0, .28);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-hero-profit {
        border: 1px solid rgba(204, 251, 241, .16);
        background: rgba(255, 255, 255, .12);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-toolbar,
    html.pos-dark-theme body.pos-dark-theme .pl-statement,
    html.pos-dark-theme body.pos-dark-theme .pl-note,
    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip,
    html.pos-dark-theme body.pos-dark-theme .pl-card {
        border-color: rgba(51, 65, 85, .95);
        background: #111827;
        box-shadow: 0 18px 36px rgba(0, 0, 0, .24);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-toolbar,
    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip {
        background: linear-gradient(180deg, rgba(17, 24, 39, .98), rgba(15, 23, 42, .98));
    }

    html.pos-dark-theme body.pos-dark-theme .pl-periods button {
        border-color: rgba(148, 163, 184, .42);
        color: #e2e8f0;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-periods button.active {
        border-color: rgba(45, 212, 191, .75);
        color: #ffffff;
        background: linear-gradient(135deg, #047857, #0f766e);
        box-shadow: 0 12px 24px rgba(20, 184, 166, .16);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input-control {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input,
    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input-slot {
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input-label,
    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input-adornment {
        color: #93c5fd;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-input-outlined-border {
        border-color: rgba(148, 163, 184, .36);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-button {
        border-color: rgba(148, 163, 184, .42);
        color: #f8fafc;
        background: #0f172a;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-filters .mud-button-filled {
        border-color: rgba(45, 212, 191, .58);
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-statement > div {
        border-color: rgba(51, 65, 85, .95);
        background: linear-gradient(145deg, rgba(19, 78, 74, .72), rgba(15, 23, 42, .98) 70%);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-statement strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-statement span,
    html.pos-dark-theme body.pos-dark-theme .pl-statement small,
    html.pos-dark-theme body.pos-dark-theme .pl-card header span {
        color: #a7f3d0;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-note {
        color: #e2e8f0;
        background: rgba(15, 23, 42, .98);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-note .material-icons {
        color: #22c55e;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip button {
        border-color: rgba(51, 65, 85, .95);
        color: #f8fafc;
        background: rgba(19, 78, 74, .66);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip button .material-icons {
        color: #22c55e;
        background: rgba(34, 197, 94, .16);
        border: 1px solid rgba(34, 197, 94, .35);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip button small {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip button.active {
        border-color: rgba(45, 212, 191, .76);
        background: linear-gradient(135deg, #047857, #0f766e);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-tab-strip button.active .material-icons {
        color: #064e3b;
        background: #d1fae5;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-card header {
        border-color: rgba(51, 65, 85, .95);
        background: rgba(19, 78, 74, .72);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-card h2,
    html.pos-dark-theme body.pos-dark-theme .pl-card header strong {
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-container,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-root,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-body,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-foot,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-pagination {
        color: #f8fafc;
        background: #111827;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-head {
        background: #0f766e;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-head .mud-table-cell {
        border-color: rgba(94, 234, 212, .18);
        color: #ecfeff;
        font-weight: 950;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-cell {
        border-color: rgba(51, 65, 85, .95);
        color: #ffffff;
        font-weight: 750;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-row:hover {
        background: rgba(20, 184, 166, .10);
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table small {
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-pagination-toolbar,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-pagination-caption,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-select,
    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-select-input {
        color: #f8fafc;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-pagination-actions .mud-icon-button {
        margin-left: 6px;
        border: 1px solid rgba(148, 163, 184, .18);
        background: rgba(30, 41, 59, .78);
        color: #cbd5e1;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-data-table .mud-table-pagination-actions .mud-icon-button:not(.mud-button-disabled):hover {
        border-color: rgba(45, 212, 191, .55);
        background: rgba(20, 184, 166, .18);
        color: #ffffff;
    }

    html.pos-dark-theme body.pos-dark-theme .profit-positive {
        color: #14b8a6;
    }

    html.pos-dark-theme body.pos-dark-theme .profit-negative {
        color: #f87171;
    }

    html.pos-dark-theme body.pos-dark-theme .pl-empty {
        color: #cbd5e1;
    }

    @media (max-width: 1180px) {
        .pl-statement,
        .pl-grid,
        .pl-tab-strip {
            grid-template-columns: 1fr 1fr;
        }

        .pl-statement-main {
            grid-column: 1 / -1;
        }
    }

    @media (max-width: 760px) {
        .pl-report-page {
            padding: 8px;
        }

        .pl-hero,
        .pl-toolbar {
            flex-direction: column;
            align-items: stretch;
        }

        .pl-hero-profit {
            min-width: 0;
            text-align: left;
        }

        .pl-statement,
        .pl-grid,
        .pl-tab-strip {
            grid-template-columns: 1fr;
        }
    }
</style>
""";
}
