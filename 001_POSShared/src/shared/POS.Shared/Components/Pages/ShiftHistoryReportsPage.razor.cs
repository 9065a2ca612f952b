/*
 * Shows an outlet's shift history and exports it as a printable report or as a download with an
 * .xls name. On initialization it loads currency display settings, then the outlet list, which
 * picks a default outlet, then that outlet's shifts. The order matters: LoadAsync reads the
 * selected outlet id, and all amounts are formatted through CurrencyDisplay. Choosing another
 * outlet stores its id and reloads. Both exports render the current _shifts list through
 * BuildReportHtml, so an export shows whatever the last load produced.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
public partial class ShiftHistoryReportsPage : ComponentBase
{
    private List<OutletDto> _outlets = [];
    private List<ShiftSummaryDto> _shifts = [];
    private int _selectedOutletId;
    private string? _errorMessage;
    private bool _isLoading;

    /// <summary>
    /// Falls back to "Select outlet" when no outlet has the selected id, which includes the id 0
    /// used when the list is empty.
    /// </summary>
    private string SelectedOutletLabel =>
        _outlets.FirstOrDefault(outlet => outlet.Id == _selectedOutletId)?.Name ?? "Select outlet";

    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private POS.Shared.Services.CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    [Inject] private POS.Shared.Services.OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private POS.Shared.Services.ShiftsApiClient ShiftsApiClient { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await CurrencyDisplay.LoadAsync();
        await LoadOutletsAsync();
        await LoadAsync();
    }

    private async Task LoadOutletsAsync()
    {
        var result = await OwnerAdminApiClient.GetOutletsAsync();
        _outlets = result.Data ?? [];
        // An outlet-load error shown here is overwritten by LoadAsync's result whenever an outlet
        // ends up selected.
        _errorMessage = result.ErrorMessage;
        // Prefers the first active outlet, then the first outlet of any status, then 0. With 0,
        // LoadAsync skips the fetch.
        _selectedOutletId = _outlets.FirstOrDefault(outlet => outlet.IsActive)?.Id
            ?? _outlets.FirstOrDefault()?.Id
            ?? 0;
    }

    private async Task SelectOutletAsync(int outletId)
    {
        _selectedOutletId = outletId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Ids of zero or below mean nothing is selected, so the list is cleared without calling
        // the API.
        if (_selectedOutletId <= 0)
        {
            _shifts = [];
            return;
        }

        _isLoading = true;
        // Re-renders before the await so the loading state is visible while the request runs.
        await InvokeAsync(StateHasChanged);
        try
        {
            var result = await ShiftsApiClient.GetHistoryAsync(_selectedOutletId, 200);
            _errorMessage = result.ErrorMessage;
            // Shifts with no OpenedAt sort as DateTime.MinValue, so in this descending order they
            // come last.
            _shifts = (result.Data ?? []).OrderByDescending(shift => shift.OpenedAt ?? DateTime.MinValue).ToList();
        }
        finally
        {
            // Runs in finally so the flag clears even if the request throws. The exception still
            // propagates to the caller.
            _isLoading = false;
        }
    }

    private async Task ExportPdfAsync()
    {
        // The JavaScript function returns a bool. False is reported to the user as a blocked
        // export window.
        var printed = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Shift History Report",
            BuildReportHtml(),
            "report");
        Snackbar.Add(printed
            ? "Shift history opened for PDF export."
            : "Browser blocked the export window. Allow popups and try again.",
            printed ? Severity.Success : Severity.Warning);
    }

    private async Task ExportExcelAsync()
    {
        // The timestamp uses the local clock to the minute, so two exports in the same minute get
        // the same file name.
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            $"shift-history-{DateTime.Now:yyyyMMdd-HHmm}.xls",
            BuildReportHtml(),
            "application/vnd.ms-excel;charset=utf-8");
        Snackbar.Add("Shift history Excel downloaded.", Severity.Success);
    }

    private Task GoBackAsync()
    {
        // Passes forceLoad false and replace false, so navigation stays in the app and adds a
        // history entry.
        NavigationManager.NavigateTo("/reports", false, false);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a self-contained HTML document: a header with the outlet and total sales, summary
    /// boxes of totals, one table row per shift, and an export-time footer. Every text value passes
    /// through Html before insertion.
    /// </summary>
    private string BuildReportHtml()
    {
        var html = new StringBuilder();
        // The badge repeats the Total Sales figure from the summary. With no shifts, each sum is
        // zero.
        html.Append("<main class=\"shift-report-print\"><header><div><h1>Shift History Report</h1><p>")
            .Append(Html(SelectedOutletLabel))
            .Append("</p></div><div class=\"print-badge\">")
            .Append(Html(CurrencyDisplay.Format(_shifts.Sum(shift => shift.TotalSales))))
            .Append("</div></header>");

        html.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(Box("Shifts", _shifts.Count.ToString()))
            .Append(Box("Invoices", _shifts.Sum(shift => shift.InvoiceCount).ToString()))
            .Append(Box("Total Sales", CurrencyDisplay.Format(_shifts.Sum(shift => shift.TotalSales))))
            .Append(Box("Cash", CurrencyDisplay.Format(_shifts.Sum(shift => shift.CashSales))))
            .Append(Box("Card", CurrencyDisplay.Format(_shifts.Sum(shift => shift.CardSales))))
            .Append(Box("UPI", CurrencyDisplay.Format(_shifts.Sum(shift => shift.UpiSales))))
            .Append(Box("Variance", CurrencyDisplay.Format(_shifts.Sum(shift => shift.CashVariance))))
            .Append("</div></section>");

        html.Append("<section class=\"section\"><h2>Shift Register</h2><table><thead><tr>")
            .Append("<th>Shift</th><th>Status</th><th>Opened</th><th>Closed</th><th>Cashier</th><th>Invoices</th><th>Sales</th><th>Cash</th><th>Card</th><th>UPI</th><th>Credit</th><th>Variance</th>")
            .Append("</tr></thead><tbody>");

        foreach (var shift in _shifts)
        {
            html.Append("<tr><td>")
                .Append(Html(DisplayOrDash(shift.ShiftNumber)))
                .Append("</td><td>")
                .Append(Html(shift.Status))
                .Append("</td><td>")
                .Append(Html(FormatDate(shift.OpenedAt)))
                .Append("</td><td>")
                .Append(Html(FormatDate(shift.ClosedAt)))
                .Append("</td><td>")
                .Append(Html(DisplayOrDash(shift.OpenedByName)))
                .Append("</td><td>")
                .Append(shift.InvoiceCount)
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.TotalSales)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.CashSales)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.CardSales)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.UpiSales)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.CreditSales)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(shift.CashVariance)))
                .Append("</td></tr>");
        }

        html.Append("</tbody></table></section>")
            .Append("<footer>Exported ")
            .Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm")))
            .Append("</footer></main>");

        return html.ToString();
    }

    private static string Box(string label, string value) =>
        $"<div class=\"box\"><span>{Html(label)}</span><strong>{Html(value)}</strong></div>";

    /// <summary>
    /// Converts to local time before formatting. Null becomes "-".
    /// </summary>
    private static string FormatDate(DateTime? value) =>
        value?.ToLocalTime().ToString("dd MMM yyyy HH:mm") ?? "-";

    /// <summary>
    /// Trims surrounding whitespace. Null, empty or whitespace-only values become "-".
    /// </summary>
    private static string DisplayOrDash(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();

    /// <summary>
    /// Treats a variance within 0.01 either way as balanced. For example, -0.005 gives
    /// "variance-ok" and 0.02 gives "variance-alert".
    /// </summary>
    private static string VarianceClass(decimal value) =>
        Math.Abs(value) <= 0.01m ? "variance-ok" : "variance-alert";

    /// <summary>
    /// Null is encoded as an empty string, so a missing value leaves an empty cell.
    /// </summary>
    private static string Html(string? value) =>
        WebUtility.HtmlEncode(value ?? string.Empty);
}
