/*
 * Drives four inventory reports (valuation, reorder, ageing and a per-product stock ledger),
 * picking one from a route parameter or the last segment of the URL and reloading data when that
 * choice changes. Initialization loads currency display settings before the report data. Switching
 * reports navigates and then reloads. Valuation rows supply the ledger product picker, and picking
 * a product fetches its ledger lines, from which added, sold, adjusted and balance figures are
 * derived. The active report is rendered to HTML and either downloaded as an .xls file or opened
 * in a print window through JavaScript, and reorder rows for one supplier can be turned into a
 * purchase order draft.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryReportsPage : ComponentBase
{
    /// <summary>
    /// When this is set and not blank, it takes precedence over the URL segment. It is still
    /// normalized, so an unknown name falls back to valuation.
    /// </summary>
    [Parameter]
    public string? ReportRoute { get; set; }

    /// <summary>
    /// Blazor renders at the first await, so the loading flag is set before any awaiting so that
    /// this first render already sees it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isLoading = true;
        ApplyReportFromRoute();
        await CurrencyDisplay.LoadAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Blazor also calls this right after OnInitializedAsync. The report applied there gives the
    /// same value again, so the first pass does not load twice; only a real change of report
    /// reloads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var previousReport = _activeReport;
        ApplyReportFromRoute();
        if (previousReport != _activeReport)
        {
            await LoadAsync();
        }
    }

    private void ApplyReportFromRoute()
    {
        // The route parameter wins over the URL whenever it holds text.
        if (!string.IsNullOrWhiteSpace(ReportRoute))
        {
            _activeReport = NormalizeReport(ReportRoute);
            return;
        }

        // Trimming the trailing slash keeps the last segment from being empty:
        // ".../reports/inventory/Ageing/" yields "ageing". A bare ".../reports/inventory" yields
        // "inventory", which normalizes to valuation.
        var path = new Uri(NavigationManager.Uri).AbsolutePath.TrimEnd('/').ToLowerInvariant();
        _activeReport = NormalizeReport(path.Split('/').LastOrDefault());
    }

    private async Task SwitchReportAsync(string report)
    {
        _activeReport = NormalizeReport(report);
        // _activeReport is already set before navigating, so a parameter update from the new URL
        // finds no change in OnParametersSetAsync and does not load a second time.
        NavigationManager.NavigateTo("/reports/inventory/" + _activeReport);
        await LoadAsync();
    }

    /// <summary>
    /// Matching ignores case, and null, empty or unknown input becomes "valuation". Every other
    /// switch on _activeReport therefore only has to handle these four values.
    /// </summary>
    private static string NormalizeReport(string? report)
    {
        return report?.ToLowerInvariant() switch
        {
            "reorder" => "reorder",
            "ageing" => "ageing",
            "ledger" => "ledger",
            _ => "valuation"
        };
    }

    private Variant ReportVariant(string report) => _activeReport == report ? Variant.Filled : Variant.Outlined;

    private string ActiveReportEyebrow => _activeReport switch
    {
        "reorder" => "Purchase Planning",
        "ageing" => "Inventory Risk",
        "ledger" => "Stock History",
        _ => "Inventory Reports"
    };

    private string ActiveReportTitle => _activeReport switch
    {
        "reorder" => "Supplier reorder plan",
        "ageing" => "Ageing and slow movers",
        "ledger" => "Product stock ledger",
        _ => "Inventory valuation"
    };

    private string ActiveReportDescription => _activeReport switch
    {
        "reorder" => "Review low-stock items, group by supplier history, and create PO drafts from one focused workspace.",
        "ageing" => "Find stock that has not sold recently and identify cash blocked in inventory.",
        "ledger" => "Audit stock-in, billing stock-out, manual adjustments, transaction references, and running balance.",
        _ => "Review stock value using latest purchase cost, sale price, margin, tax and item master details."
    };

    /// <summary>
    /// Rows with negative quantity are left out, and the rest are sorted by name. The sequence is
    /// rebuilt on each access, so it follows the current valuation data.
    /// </summary>
    private IEnumerable<InventoryValuationRowDto> LedgerProductOptions => _valuation.Rows
        .Where(row => row.Quantity >= 0)
        .OrderBy(row => row.DisplayName);

    /// <summary>
    /// A product is selected by comparing key strings. If several rows give the same key, the first
    /// one in name order wins, and a key with no match leaves nothing selected.
    /// </summary>
    private InventoryValuationRowDto? SelectedLedgerProduct => LedgerProductOptions
        .FirstOrDefault(row => LedgerKey(row) == _ledgerProductKey);

    private bool CanLoadLedger => SelectedLedgerProduct != null;

    private int LedgerAdded => _ledgerLines.Sum(line => line.InQuantity);
    private int LedgerSold => _ledgerLines.Sum(line => line.OutQuantity);
    /// <summary>
    /// Unlike Added and Sold, which sum the unsigned In/Out columns, this sums the signed Quantity
    /// of adjustment lines only, so increases and decreases offset each other.
    /// </summary>
    private int LedgerAdjusted => _ledgerLines.Where(line => line.MovementType == StockMovementType.Adjustment).Sum(line => line.Quantity);
    /// <summary>
    /// The balance comes from the newest line, ordered by CreatedAt with Id as tie-break, so the
    /// order the API returns lines in does not matter. With no lines it falls back to the selected
    /// product's quantity, then to 0.
    /// </summary>
    private int LedgerBalance => _ledgerLines
        .OrderByDescending(line => line.CreatedAt)
        .ThenByDescending(line => line.Id)
        .FirstOrDefault()?.BalanceAfter ?? SelectedLedgerProduct?.Quantity ?? 0;

    /// <summary>
    /// Every space-separated word must appear somewhere in the row's search text: "red 500" only
    /// matches rows containing both "red" and "500". Blank input lists the first 20 products by
    /// name, and at most 20 keys are returned in any case.
    /// </summary>
    private Task<IEnumerable<string?>> SearchLedgerProducts(string? value, CancellationToken cancellationToken)
    {
        var query = LedgerProductOptions;
        if (!string.IsNullOrWhiteSpace(value))
        {
            var terms = value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            query = query.Where(row => terms.All(term => LedgerSearchText(row).Contains(term, StringComparison.OrdinalIgnoreCase)));
        }

        return Task.FromResult<IEnumerable<string?>>(query.Take(20).Select(LedgerKey));
    }

    private async Task OnLedgerProductChangedAsync(string? value)
    {
        // The old lines are cleared first so a previous product's movements are never shown under
        // a new key. This also covers a key that matches no product, where no load follows.
        _ledgerProductKey = value ?? "";
        _ledgerLines = new List<StockLedgerLineDto>();
        if (CanLoadLedger)
        {
            await LoadLedgerAsync();
        }
    }

    private async Task LoadLedgerAsync()
    {
        var product = SelectedLedgerProduct;
        if (product == null)
        {
            _ledgerLines = new List<StockLedgerLineDto>();
            return;
        }

        // FromDate is sent as chosen, while ToDate is moved to the last tick of the chosen day so
        // that movements made during that day are included. At most 500 lines are requested.
        var result = await InventoryApiClient.GetLedgerAsync(new StockLedgerFilterDto
        {
            ProductId = product.ProductId,
            ProductVariantId = product.ProductVariantId,
            FromDate = _ledgerFromDate,
            ToDate = _ledgerToDate?.Date.AddDays(1).AddTicks(-1),
            Take = 500
        });

        _errorMessage = result.ErrorMessage;
        // A null Data becomes an empty list, so the ledger totals fall back to zero or the product
        // quantity instead of failing.
        _ledgerLines = result.Data ?? new List<StockLedgerLineDto>();
    }

    /// <summary>
    /// This checks the same filtered rows the exports write. An active search that hides every row
    /// therefore disables export.
    /// </summary>
    private bool HasActiveReportData => _activeReport switch
    {
        "reorder" => FilteredReorderRows.Any(),
        "ageing" => FilteredAgeingRows.Any(),
        "ledger" => _ledgerLines.Any(),
        _ => FilteredValuationRows.Any()
    };

    private async Task ExportActiveExcelAsync()
    {
        if (!HasActiveReportData) return;

        var html = BuildActiveReportHtml();
        // The HTML table is saved with an .xls name and an Excel MIME type, so a spreadsheet
        // application opens it. The timestamp suffix uses yyyyMMdd-HHmm, so exports made in
        // different minutes get different names.
        var fileName = $"{SafeFileName(ActiveReportTitle)}-{DateTime.Now:yyyyMMdd-HHmm}.xls";
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", fileName, html, "application/vnd.ms-excel;charset=utf-8");
        Snackbar.Add($"{ActiveReportTitle} Excel downloaded.", Severity.Success);
    }

    private async Task ExportActivePdfAsync()
    {
        if (!HasActiveReportData) return;

        // The JavaScript call reports whether the print window opened. A false result is shown as
        // a popup-blocked warning instead of success.
        var printed = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", ActiveReportTitle, BuildActiveReportHtml(), "report");
        Snackbar.Add(printed ? $"{ActiveReportTitle} opened for PDF export." : "Browser blocked the export window. Allow popups and try again.", printed ? Severity.Success : Severity.Warning);
    }

    private Task GoBackAsync()
    {
        NavigationManager.NavigateTo("/reports");
        return Task.CompletedTask;
    }

    /// <summary>
    /// The ledger report with no product selected falls through to the valuation HTML, because the
    /// ledger layout needs a product header.
    /// </summary>
    private string BuildActiveReportHtml() => _activeReport switch
    {
        "reorder" => BuildReorderReportHtml(),
        "ageing" => BuildAgeingReportHtml(),
        "ledger" when SelectedLedgerProduct != null => BuildLedgerPrintHtml(SelectedLedgerProduct),
        _ => BuildValuationReportHtml()
    };

    private string BuildValuationReportHtml()
    {
        // The summary boxes use the unfiltered valuation totals, while the table below lists only
        // the rows that match the search.
        var builder = BuildReportShell("Inventory Valuation", "Stock value and margin snapshot", Money(_valuation.TotalRetailValue));
        builder.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(PrintBox("Items", _valuation.TotalItems.ToString()))
            .Append(PrintBox("Quantity", _valuation.TotalQuantity.ToString()))
            .Append(PrintBox("Cost Value", Money(_valuation.TotalCostValue)))
            .Append(PrintBox("Retail Value", Money(_valuation.TotalRetailValue)))
            .Append(PrintBox("Potential Margin", Money(_valuation.TotalPotentialMargin)))
            .Append("</div></section>");
        AppendTable(builder, "Items", new[] { "Item", "Category", "Qty", "Cost", "Retail", "Margin", "Status" }, FilteredValuationRows
            .Select(row => new[] { row.DisplayName, row.CategoryName, row.Quantity.ToString(), Money(row.CostValue), Money(row.RetailValue), Money(row.PotentialMargin), row.IsLowStock ? "Low" : "OK" }));
        return CloseReportShell(builder);
    }

    private string BuildReorderReportHtml()
    {
        var builder = BuildReportShell("Supplier Reorder Plan", "Low stock purchase planning", Money(_reorder.EstimatedPurchaseCost));
        builder.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(PrintBox("Suggested Items", _reorder.TotalSuggestedItems.ToString()))
            .Append(PrintBox("Urgent Items", _reorder.UrgentItems.ToString()))
            .Append(PrintBox("Order Qty", _reorder.SuggestedOrderQuantity.ToString()))
            .Append(PrintBox("Purchase Cost", Money(_reorder.EstimatedPurchaseCost)))
            .Append("</div></section>");
        AppendTable(builder, "Reorder Items", new[] { "Item", "Supplier", "Stock", "Suggested", "Cost", "Priority" }, FilteredReorderRows
            .Select(row => new[] { row.DisplayName, SupplierDisplay(row.SupplierName), row.CurrentStock.ToString(), row.SuggestedOrderQuantity.ToString(), Money(row.EstimatedPurchaseCost), row.Priority }));
        return CloseReportShell(builder);
    }

    private string BuildAgeingReportHtml()
    {
        // Quantity and stock value are summed from the filtered rows, whereas the Items and
        // Dormant Items boxes use the report-wide totals from _ageing.
        var totalQuantity = FilteredAgeingRows.Sum(row => row.Quantity);
        var totalStockValue = FilteredAgeingRows.Sum(row => row.StockValue);
        var builder = BuildReportShell("Ageing and Slow Movers", "Stock risk and blocked cash", Money(totalStockValue));
        builder.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(PrintBox("Items", _ageing.TotalItems.ToString()))
            .Append(PrintBox("Quantity", totalQuantity.ToString()))
            .Append(PrintBox("Stock Value", Money(totalStockValue)))
            .Append(PrintBox("Dormant Items", _ageing.DormantItems.ToString()))
            .Append("</div></section>");
        AppendTable(builder, "Ageing Items", new[] { "Item", "Category", "Qty", "Value", "Last Sale", "Sold 30d", "Risk", "Action" }, FilteredAgeingRows
            .Select(row => new[] { row.DisplayName, row.CategoryName, row.Quantity.ToString(), Money(row.StockValue), AgeingDate(row.LastSoldAt), row.QuantitySold30Days.ToString(), row.Bucket, row.Recommendation }));
        return CloseReportShell(builder);
    }

    private string BuildLedgerPrintHtml(InventoryValuationRowDto product)
    {
        // The ledger builds its own header instead of using BuildReportShell, because its badge is
        // the product's stock figure and its footer reads "Printed".
        var builder = new System.Text.StringBuilder();
        builder.Append("<main class=\"shift-report-print\">")
            .Append("<header><div><h1>Product Stock Ledger</h1><p>").Append(Html(product.DisplayName)).Append(" | ").Append(Html(LedgerPeriodLabel)).Append("</p></div>")
            .Append("<div class=\"print-badge\">Stock ").Append(product.Quantity).Append("</div></header>");
        builder.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">")
            .Append(PrintBox("Category", DisplayOrDash(product.CategoryName)))
            .Append(PrintBox("Barcode", DisplayOrDash(product.Barcode)))
            .Append(PrintBox("Current Stock", product.Quantity.ToString()))
            .Append(PrintBox("Stock Added", LedgerAdded.ToString()))
            .Append(PrintBox("Stock Sold", LedgerSold.ToString()))
            .Append(PrintBox("Balance", LedgerBalance.ToString()))
            .Append("</div></section>");
        builder.Append("<section class=\"section\"><h2>Movements</h2><table><thead><tr><th>Date</th><th>Description</th><th>Source</th><th>In</th><th>Out</th><th>Balance</th><th>Reference</th><th>Outlet</th></tr></thead><tbody>");
        foreach (var line in _ledgerLines)
        {
            builder.Append("<tr>").Append("<td>").Append(Html(line.CreatedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"))).Append("</td>")
                .Append("<td>").Append(Html($"{MovementLabel(line.MovementType)} - {DisplayOrDash(line.Reason)}")).Append("</td>")
                .Append("<td>").Append(Html(SourceLabel(line))).Append("</td>")
                .Append("<td>").Append(line.InQuantity > 0 ? $"+{line.InQuantity}" : "-").Append("</td>")
                .Append("<td>").Append(line.OutQuantity > 0 ? $"-{line.OutQuantity}" : "-").Append("</td>")
                .Append("<td>").Append(line.BalanceAfter).Append("</td>")
                .Append("<td>").Append(Html($"{line.ReferenceType} #{line.ReferenceId}")).Append("</td>")
                .Append("<td>").Append(Html(DisplayOrDash(line.OutletName))).Append("</td>")
                .Append("</tr>");
        }
        builder.Append("</tbody></table></section>");
        builder.Append("<footer>Printed ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// The builder is returned with &lt;main&gt; still open. The caller adds sections and must
    /// finish with CloseReportShell to close the markup and get the string.
    /// </summary>
    private System.Text.StringBuilder BuildReportShell(string title, string subtitle, string badge)
    {
        var builder = new System.Text.StringBuilder();
        builder.Append("<main class=\"shift-report-print\">")
            .Append("<header><div><h1>").Append(Html(title)).Append("</h1><p>").Append(Html(subtitle)).Append("</p></div>")
            .Append("<div class=\"print-badge\">").Append(Html(badge)).Append("</div></header>");
        return builder;
    }

    private static string CloseReportShell(System.Text.StringBuilder builder)
    {
        builder.Append("<footer>Exported ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// Every header and cell passes through Html before it is written. The row sequence is
    /// enumerated only here, so lazy filters run at export time.
    /// </summary>
    private static void AppendTable(System.Text.StringBuilder builder, string title, string[] headers, IEnumerable<string[]> rows)
    {
        builder.Append("<section class=\"section\"><h2>").Append(Html(title)).Append("</h2><table><thead><tr>");
        foreach (var header in headers)
        {
            builder.Append("<th>").Append(Html(header)).Append("</th>");
        }

        builder.Append("</tr></thead><tbody>");
        foreach (var values in rows)
        {
            builder.Append("<tr>");
            foreach (var value in values)
            {
                builder.Append("<td>").Append(Html(value)).Append("</td>");
            }

            builder.Append("</tr>");
        }

        builder.Append("</tbody></table></section>");
    }

    /// <summary>
    /// A draft needs a specific supplier (neither "All" nor "No supplier history"), an outlet id
    /// above zero, no request already running, and at least one row with a supplier and a positive
    /// suggested quantity.
    /// </summary>
    private bool CanCreatePurchaseOrder =>
        !_isCreatingPo &&
        _selectedOutletId > 0 &&
        !string.Equals(_reorderSupplierFilter, "All", StringComparison.OrdinalIgnoreCase) &&
        !string.Equals(_reorderSupplierFilter, "No supplier history", StringComparison.OrdinalIgnoreCase) &&
        FilteredReorderRows.Any(row => row.SupplierId.HasValue && row.SuggestedOrderQuantity > 0);

    private async Task CreatePurchaseOrderDraftAsync()
    {
        if (!CanCreatePurchaseOrder)
        {
            Snackbar.Add("Select one supplier with reorder items before creating PO draft.", Severity.Info);
            return;
        }

        var supplierRows = FilteredReorderRows
            .Where(row => row.SupplierId.HasValue && row.SuggestedOrderQuantity > 0)
            .ToList();
        // The supplier id is taken from the first qualifying row, and all collected lines are sent
        // under that single id.
        var selectedSupplierId = supplierRows.First().SupplierId!.Value;

        // Raising the flag before the await makes CanCreatePurchaseOrder false while the request
        // runs, which blocks a second submission.
        _isCreatingPo = true;
        var result = await PurchaseOrderApiClient.CreateFromReorderAsync(new PurchaseOrderCreateFromReorderDto
        {
            OutletId = _selectedOutletId,
            SupplierId = selectedSupplierId,
            Notes = "Created from supplier reorder plan",
            Lines = supplierRows.Select(row => new PurchaseOrderReorderLineDto
            {
                ProductId = row.ProductId,
                ProductVariantId = row.ProductVariantId,
                SuggestedQuantity = row.SuggestedOrderQuantity
            }).ToList()
        });
        _isCreatingPo = false;

        // A failed call or a success without data both show the server's message, or a default
        // text, and leave the last created order unchanged.
        if (!result.IsSuccess || result.Data == null)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to create purchase order draft.", Severity.Warning);
            return;
        }

        _lastPurchaseOrder = result.Data;
        Snackbar.Add($"{result.Data.PurchaseOrderNumber} draft created.", Severity.Success);
    }

    /// <summary>
    /// The search text is trimmed and matched as a case-insensitive substring against eight text
    /// fields; a row is kept if any field matches. Blank search returns every row.
    /// </summary>
    private IEnumerable<InventoryValuationRowDto> FilteredValuationRows
    {
        get
        {
            IEnumerable<InventoryValuationRowDto> query = _valuation.Rows;
            if (!string.IsNullOrWhiteSpace(_valuationSearch))
            {
                var search = _valuationSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.BrandName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CompanyName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.ProductCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.HsnCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Uom.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }

    private IEnumerable<InventoryAgeingRowDto> FilteredAgeingRows
    {
        get
        {
            IEnumerable<InventoryAgeingRowDto> query = _ageing.Rows;
            // The bucket filter is an exact match that ignores case and is applied before the text
            // search. The search also looks in the bucket and recommendation text, ten fields in
            // all.
            if (!string.Equals(_ageingBucketFilter, "All", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(row => string.Equals(row.Bucket, _ageingBucketFilter, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(_ageingSearch))
            {
                var search = _ageingSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.BrandName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CompanyName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.ProductCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.HsnCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Uom.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Bucket.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Recommendation.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }
}
