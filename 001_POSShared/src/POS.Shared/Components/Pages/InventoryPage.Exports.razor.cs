/*
 * Turns the inventory page's loaded report data into downloadable CSV text and printable HTML for
 * four reports: valuation, ageing, reorder suggestions and the stock ledger. Alongside the
 * builders sit small helpers for labels, MudBlazor colours and escaping. Each builder reads its
 * report object (_valuation, _ageing, _reorder or _ledgerLines) together with the matching
 * filtered row sets, so it may only run once that report has loaded; a null report object throws
 * at the first `!` dereference. CSV builders write a Metric,Value summary, then titled sections
 * separated by blank lines, each with its own header row. Print builders produce a main element
 * with a header badge, PrintBox summary tiles, tables and a timestamp footer, and pass every text
 * cell through Html.
 */
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using MudBlazor;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using Microsoft.AspNetCore.Components.Authorization;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
    /// <summary>
    /// Blazor's dependency injection fills these properties after construction; the default!
    /// initialisers only quiet nullable warnings, so none of them can be used from a constructor.
    /// </summary>
    [Inject] private IClientAuthService AuthService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Backs Money, so every currency figure in the print views follows this service's formatting,
    /// while the CSV builders write raw "0.00" numbers instead.
    /// </summary>
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private InventoryApiClient InventoryApiClient { get; set; } = default!;

    /// <summary>
    /// The summary figures are the totals held on _valuation, while the category and item sections
    /// are built from FilteredValuationCategories and FilteredValuationRows, so the summary is not
    /// recomputed from the rows written below it.
    /// </summary>
    private string BuildValuationCsv()
    {
        // Each summary value is formatted first and then quoted by Csv, so a culture that writes
        // "12,50" still yields a single cell.
        var summaryRows = new[]
        {
            ("Items", _valuation!.TotalItems.ToString()),
            ("Quantity", _valuation.TotalQuantity.ToString()),
            ("Cost Value", _valuation.TotalCostValue.ToString("0.00")),
            ("Retail Value", _valuation.TotalRetailValue.ToString("0.00")),
            ("Potential Margin", _valuation.TotalPotentialMargin.ToString("0.00"))
        };
        // Holds the header and the already CRLF-joined summary block as two entries; the join at
        // the return places a CRLF between them, giving the header followed by five metric lines.
        var lines = new System.Collections.Generic.List<string>
        {
            "Metric,Value",
            string.Join("\r\n", summaryRows.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}"))
        };
        // Category columns follow the order of the Category Summary header written at the return;
        // only the name is quoted.
        var categoryLines = FilteredValuationCategories.Select(row => string.Join(",",
            Csv(row.CategoryName),
            row.ItemCount.ToString(),
            row.Quantity.ToString(),
            row.CostValue.ToString("0.00"),
            row.RetailValue.ToString("0.00"),
            row.PotentialMargin.ToString("0.00")));
        // Eleven columns in the same order as the Items header; Status is "Low" when IsLowStock is
        // set and "OK" otherwise.
        var itemLines = FilteredValuationRows.Select(row => string.Join(",",
            Csv(row.DisplayName),
            Csv(row.CategoryName),
            Csv(row.Barcode),
            row.Quantity.ToString(),
            row.ReorderLevel.ToString(),
            row.PurchasePrice.ToString("0.00"),
            row.SellingPrice.ToString("0.00"),
            row.CostValue.ToString("0.00"),
            row.RetailValue.ToString("0.00"),
            row.PotentialMargin.ToString("0.00"),
            Csv(row.IsLowStock ? "Low" : "OK")));

        // Example: 2 categories and 3 items give 17 lines: header, 5 metrics, blank, title,
        // header, 2 rows, blank, title, header, 3 rows. An empty sequence joins to "", so the
        // section keeps its title and header with no rows.
        return string.Join("\r\n", lines) +
               "\r\n\r\nCategory Summary\r\nCategory,Items,Quantity,Cost Value,Retail Value,Potential Margin\r\n" +
               string.Join("\r\n", categoryLines) +
               "\r\n\r\nItems\r\nItem,Category,Barcode,Quantity,Reorder Level,Purchase Price,Selling Price,Cost Value,Retail Value,Potential Margin,Status\r\n" +
               string.Join("\r\n", itemLines);
    }

    /// <summary>
    /// The badge shows the total cost value, which is why the summary tiles list only items,
    /// quantity, retail value and margin. Integer counts are appended directly and need no
    /// encoding.
    /// </summary>
    private string BuildValuationPrintHtml()
    {
        var sb = new StringBuilder();
        sb.Append("<main class=\"shift-report-print\">");
        sb.Append("<header><div><h1>Inventory Valuation</h1><p>Current stock valuation by cost, retail price, and potential margin.</p></div>");
        sb.Append("<div class=\"print-badge\">").Append(Html(Money(_valuation!.TotalCostValue))).Append("</div></header>");
        sb.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">");
        sb.Append(PrintBox("Items", _valuation.TotalItems.ToString()));
        sb.Append(PrintBox("Quantity", _valuation.TotalQuantity.ToString()));
        sb.Append(PrintBox("Retail Value", Money(_valuation.TotalRetailValue)));
        sb.Append(PrintBox("Potential Margin", Money(_valuation.TotalPotentialMargin)));
        sb.Append("</div></section>");
        sb.Append("<section class=\"section\"><h2>Category Summary</h2><table><thead><tr><th>Category</th><th>Items</th><th>Qty</th><th>Cost</th><th>Retail</th><th>Margin</th></tr></thead><tbody>");
        foreach (var category in FilteredValuationCategories)
        {
            sb.Append("<tr><td>").Append(Html(category.CategoryName)).Append("</td><td>").Append(category.ItemCount).Append("</td><td>").Append(category.Quantity)
                .Append("</td><td>").Append(Html(Money(category.CostValue))).Append("</td><td>").Append(Html(Money(category.RetailValue))).Append("</td><td>").Append(Html(Money(category.PotentialMargin))).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<section class=\"section\"><h2>Items</h2><table><thead><tr><th>Item</th><th>Category</th><th>Barcode</th><th>Qty</th><th>Cost</th><th>Retail</th><th>Margin</th><th>Status</th></tr></thead><tbody>");
        foreach (var row in FilteredValuationRows)
        {
            sb.Append("<tr><td>").Append(Html(row.DisplayName)).Append("</td><td>").Append(Html(row.CategoryName)).Append("</td><td>")
                .Append(Html(DisplayOrDash(row.Barcode))).Append("</td><td>").Append(row.Quantity).Append("</td><td>").Append(Html(Money(row.CostValue))).Append("</td><td>")
                .Append(Html(Money(row.RetailValue))).Append("</td><td>").Append(Html(Money(row.PotentialMargin))).Append("</td><td>").Append(Html(row.IsLowStock ? "Low" : "OK")).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        // The footer time is read when the HTML is built, in local time, not when the report data
        // was fetched.
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }

    /// <summary>
    /// Bucket rows come from _ageing.Buckets as a whole, while item rows come from
    /// FilteredAgeingRows.
    /// </summary>
    private string BuildAgeingCsv()
    {
        var summaryRows = new[]
        {
            ("Total Items", _ageing!.TotalItems.ToString()),
            ("Dormant Items", _ageing.DormantItems.ToString()),
            ("Dormant Value", _ageing.DormantStockValue.ToString("0.00")),
            ("Slow Items", _ageing.SlowMovingItems.ToString()),
            ("Slow Value", _ageing.SlowMovingStockValue.ToString("0.00"))
        };
        var bucketLines = _ageing.Buckets.Select(row => string.Join(",",
            Csv(row.Bucket), row.ItemCount.ToString(), row.Quantity.ToString(), row.StockValue.ToString("0.00")));
        // Dates are converted to local time; a null last-sale date becomes "Never" and a null
        // last-received date becomes "-".
        var itemLines = FilteredAgeingRows.Select(row => string.Join(",",
            Csv(row.DisplayName),
            Csv(row.CategoryName),
            Csv(row.Barcode),
            row.Quantity.ToString(),
            row.StockValue.ToString("0.00"),
            Csv(row.LastSoldAt?.ToLocalTime().ToString("dd MMM yyyy") ?? "Never"),
            Csv(row.LastReceivedAt?.ToLocalTime().ToString("dd MMM yyyy") ?? "-"),
            row.DaysSinceLastSale.ToString(),
            row.QuantitySold30Days.ToString(),
            row.QuantitySold90Days.ToString(),
            Csv(row.Bucket),
            Csv(row.Recommendation)));
        return "Metric,Value\r\n" + string.Join("\r\n", summaryRows.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}")) +
               "\r\n\r\nBuckets\r\nBucket,Items,Quantity,Stock Value\r\n" + string.Join("\r\n", bucketLines) +
               "\r\n\r\nItems\r\nItem,Category,Barcode,Quantity,Stock Value,Last Sold,Last Received,Days Since Last Sale,Sold 30 Days,Sold 90 Days,Bucket,Recommendation\r\n" +
               string.Join("\r\n", itemLines);
    }

    /// <summary>
    /// Same layout as the other CSVs but without a category section: a summary, then one Items
    /// section of fourteen columns.
    /// </summary>
    private string BuildReorderCsv()
    {
        var summaryRows = new[]
        {
            ("Suggested Items", _reorder!.TotalSuggestedItems.ToString()),
            ("Urgent Items", _reorder.UrgentItems.ToString()),
            ("Suggested Order Quantity", _reorder.SuggestedOrderQuantity.ToString()),
            ("Estimated Purchase Cost", _reorder.EstimatedPurchaseCost.ToString("0.00"))
        };
        // A null LastPurchasedAt gives an empty quoted cell and is written without a local-time
        // conversion. AverageDailySale uses "0.##", so 2 becomes "2", 1.5 becomes "1.5" and 0.333
        // becomes "0.33".
        var itemLines = FilteredReorderRows.Select(row => string.Join(",",
            Csv(row.DisplayName),
            Csv(row.CategoryName),
            Csv(row.Barcode),
            Csv(SupplierDisplay(row.SupplierName)),
            Csv(row.LastPurchasedAt?.ToString("dd MMM yyyy") ?? string.Empty),
            row.CurrentStock.ToString(),
            row.ReorderLevel.ToString(),
            row.Sold30Days.ToString(),
            row.AverageDailySale.ToString("0.##"),
            row.SuggestedOrderQuantity.ToString(),
            row.PurchasePrice.ToString("0.00"),
            row.EstimatedPurchaseCost.ToString("0.00"),
            Csv(row.Priority),
            Csv(row.Reason)));
        return "Metric,Value\r\n" + string.Join("\r\n", summaryRows.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}")) +
               "\r\n\r\nItems\r\nItem,Category,Barcode,Supplier,Last Purchased,Current Stock,Reorder Level,Sold 30 Days,Average Daily Sale,Suggested Qty,Purchase Price,Estimated Cost,Priority,Reason\r\n" +
               string.Join("\r\n", itemLines);
    }

    /// <summary>
    /// The badge sums EstimatedPurchaseCost over the filtered rows, while the Estimated Cost tile
    /// shows _reorder's own total. For example, filtered rows costing 120.00 and 80.00 give a badge
    /// of 200.00 whatever the full total is.
    /// </summary>
    private string BuildReorderPrintHtml()
    {
        var sb = new StringBuilder();
        sb.Append("<main class=\"shift-report-print\">");
        sb.Append("<header><div><h1>Inventory Reorder Suggestions</h1><p>Purchase planning from current stock, reorder level, and recent sales movement.</p></div>");
        sb.Append("<div class=\"print-badge\">").Append(Html(Money(FilteredReorderRows.Sum(row => row.EstimatedPurchaseCost)))).Append("</div></header>");
        sb.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">");
        sb.Append(PrintBox("Suggested Items", _reorder!.TotalSuggestedItems.ToString()));
        sb.Append(PrintBox("Urgent Items", _reorder.UrgentItems.ToString()));
        sb.Append(PrintBox("Order Qty", _reorder.SuggestedOrderQuantity.ToString()));
        sb.Append(PrintBox("Estimated Cost", Money(_reorder.EstimatedPurchaseCost)));
        sb.Append("</div></section>");
        sb.Append("<section class=\"section\"><h2>Supplier Plan</h2><table><thead><tr><th>Supplier</th><th>Items</th><th>Suggested Qty</th><th>Estimated Cost</th><th>Urgent</th></tr></thead><tbody>");
        // Supplier names here are written as given, without the SupplierDisplay fallback used in
        // the item table.
        foreach (var supplier in FilteredSupplierPlans)
        {
            sb.Append("<tr><td>").Append(Html(supplier.SupplierName)).Append("</td><td>").Append(supplier.ItemCount).Append("</td><td>").Append(supplier.SuggestedOrderQuantity)
                .Append("</td><td>").Append(Html(Money(supplier.EstimatedPurchaseCost))).Append("</td><td>").Append(supplier.UrgentItems).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<section class=\"section\"><h2>Items</h2><table><thead><tr><th>Supplier</th><th>Item</th><th>Category</th><th>Stock</th><th>Sold 30d</th><th>Suggested</th><th>Cost</th><th>Priority</th><th>Reason</th></tr></thead><tbody>");
        foreach (var row in FilteredReorderRows)
        {
            // The first cell stacks the supplier over the last purchase date, or "No GRN history"
            // when that date is null. Stock shows as "current / reorder level" and sales as "sold
            // (average/day)", for example "14 (0.47/day)".
            sb.Append("<tr><td>").Append(Html(SupplierDisplay(row.SupplierName))).Append("<br><small>")
                .Append(Html(row.LastPurchasedAt?.ToString("dd MMM yyyy") ?? "No GRN history")).Append("</small>")
                .Append("</td><td>").Append(Html(row.DisplayName)).Append("</td><td>").Append(Html(row.CategoryName)).Append("</td><td>")
                .Append(row.CurrentStock).Append(" / ").Append(row.ReorderLevel).Append("</td><td>").Append(row.Sold30Days).Append(" (").Append(row.AverageDailySale.ToString("0.##")).Append("/day)")
                .Append("</td><td><strong>").Append(row.SuggestedOrderQuantity).Append("</strong></td><td>").Append(Html(Money(row.EstimatedPurchaseCost))).Append("</td><td>")
                .Append(Html(row.Priority)).Append("</td><td>").Append(Html(row.Reason)).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }

    /// <summary>
    /// The badge is the summed StockValue of the filtered rows, while the bucket table lists every
    /// bucket in _ageing.Buckets, filtered or not.
    /// </summary>
    private string BuildAgeingPrintHtml()
    {
        var sb = new StringBuilder();
        sb.Append("<main class=\"shift-report-print\">");
        sb.Append("<header><div><h1>Inventory Ageing</h1><p>Slow-moving and dormant stock report.</p></div>");
        sb.Append("<div class=\"print-badge\">").Append(Html(Money(FilteredAgeingRows.Sum(row => row.StockValue)))).Append("</div></header>");
        sb.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">");
        sb.Append(PrintBox("Total Items", _ageing!.TotalItems.ToString()));
        sb.Append(PrintBox("Dormant Items", _ageing.DormantItems.ToString()));
        sb.Append(PrintBox("Dormant Value", Money(_ageing.DormantStockValue)));
        sb.Append(PrintBox("Slow Value", Money(_ageing.SlowMovingStockValue)));
        sb.Append("</div></section>");
        sb.Append("<section class=\"section\"><h2>Buckets</h2><table><thead><tr><th>Bucket</th><th>Items</th><th>Qty</th><th>Value</th></tr></thead><tbody>");
        foreach (var bucket in _ageing.Buckets)
        {
            sb.Append("<tr><td>").Append(Html(bucket.Bucket)).Append("</td><td>").Append(bucket.ItemCount).Append("</td><td>").Append(bucket.Quantity)
                .Append("</td><td>").Append(Html(Money(bucket.StockValue))).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<section class=\"section\"><h2>Items</h2><table><thead><tr><th>Item</th><th>Category</th><th>Qty</th><th>Value</th><th>Last Sold</th><th>Last Received</th><th>Sold 30/90</th><th>Risk</th><th>Action</th></tr></thead><tbody>");
        foreach (var row in FilteredAgeingRows)
        {
            // The last-sold cell joins the date with the day count, for example "Never / 45d"; the
            // sold column shows the 30-day and 90-day quantities as "a / b".
            sb.Append("<tr><td>").Append(Html(row.DisplayName)).Append("</td><td>").Append(Html(row.CategoryName)).Append("</td><td>").Append(row.Quantity)
                .Append("</td><td>").Append(Html(Money(row.StockValue))).Append("</td><td>").Append(Html(AgeingDate(row.LastSoldAt))).Append(" / ").Append(row.DaysSinceLastSale).Append("d")
                .Append("</td><td>").Append(Html(AgeingDate(row.LastReceivedAt))).Append("</td><td>").Append(row.QuantitySold30Days).Append(" / ").Append(row.QuantitySold90Days)
                .Append("</td><td>").Append(Html(row.Bucket)).Append("</td><td>").Append(Html(row.Recommendation)).Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }

    /// <summary>
    /// Joins product and variant ids, so variants of one product get distinct keys; for example,
    /// ids 12 and 3 give "12:3".
    /// </summary>
    private static string InventoryItemKey(InventoryProductDto item) => $"{item.ProductId}:{item.ProductVariantId}";
    private static string InventoryItemLabel(InventoryProductDto item) => $"{item.DisplayName} | Stock {item.StockQuantity} | {DisplayOrDash(item.Barcode)}";
    /// <summary>
    /// When no item is selected, the name and category lines are empty and the barcode shows "-".
    /// </summary>
    private string BuildLedgerPrintHtml()
    {
        var selected = LedgerSelectedItem;
        var sb = new StringBuilder();
        sb.Append("<main class=\"shift-report-print\">");
        sb.Append("<header><div><h1>Stock Ledger</h1><p>").Append(Html(selected?.DisplayName ?? string.Empty)).Append("</p><p>")
            .Append(Html(selected?.CategoryName ?? string.Empty)).Append(" | ").Append(Html(DisplayOrDash(selected?.Barcode))).Append("</p></div>");
        // The badge takes BalanceAfter from whichever line comes first in _ledgerLines as stored,
        // not from the ascending order used in the table, and shows "0" when there are no lines.
        sb.Append("<div class=\"print-badge\">").Append(Html(_ledgerLines.FirstOrDefault()?.BalanceAfter.ToString() ?? "0")).Append("</div></header>");
        sb.Append("<section class=\"section\"><h2>Filters</h2><div class=\"grid\">");
        // Shows "All outlets" when no outlet filter is set, and an empty name when the id matches
        // no loaded outlet.
        sb.Append(PrintBox("Outlet", _ledgerOutletId.HasValue ? _outlets.FirstOrDefault(outlet => outlet.Id == _ledgerOutletId.Value)?.Name ?? string.Empty : "All outlets"));
        sb.Append(PrintBox("From", _ledgerFromDate?.ToString("dd MMM yyyy") ?? "-"));
        sb.Append(PrintBox("To", _ledgerToDate?.ToString("dd MMM yyyy") ?? "-"));
        sb.Append(PrintBox("Rows", _ledgerLines.Count.ToString()));
        sb.Append("</div></section>");
        sb.Append("<section class=\"section\"><h2>Movements</h2><table><thead><tr><th>Date</th><th>Outlet</th><th>Type</th><th>In</th><th>Out</th><th>Balance</th><th>Reference</th><th>Reason</th></tr></thead><tbody>");
        // Rows sharing a CreatedAt are ordered by Id, so the printed sequence stays the same from
        // print to print.
        foreach (var line in _ledgerLines.OrderBy(line => line.CreatedAt).ThenBy(line => line.Id))
        {
            // Zero in or out quantities print as "-", and the reference prints as "Type #Id".
            sb.Append("<tr><td>").Append(Html(line.CreatedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"))).Append("</td><td>").Append(Html(DisplayOrDash(line.OutletName)))
                .Append("</td><td>").Append(Html(MovementLabel(line.MovementType))).Append("</td><td>").Append(line.InQuantity == 0 ? "-" : line.InQuantity.ToString())
                .Append("</td><td>").Append(line.OutQuantity == 0 ? "-" : line.OutQuantity.ToString()).Append("</td><td><strong>").Append(line.BalanceAfter)
                .Append("</strong></td><td>").Append(Html($"{line.ReferenceType} #{line.ReferenceId}")).Append("</td><td>").Append(Html(DisplayOrDash(line.Reason)))
                .Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }
    private string Money(decimal value) => CurrencyDisplay.Format(value);
    /// <summary>
    /// Adjustment movements read "Set Count"; any other value falls back to its enum name.
    /// </summary>
    private static string MovementLabel(StockMovementType movementType) => movementType switch
    {
        StockMovementType.StockIn => "Stock In",
        StockMovementType.StockOut => "Stock Out",
        StockMovementType.Adjustment => "Set Count",
        _ => movementType.ToString()
    };
    /// <summary>
    /// Success, Warning and Info keep in, out and adjustment rows apart; unlisted movement types
    /// use Default.
    /// </summary>
    private static Color MovementColor(StockMovementType movementType) => movementType switch
    {
        StockMovementType.StockIn => Color.Success,
        StockMovementType.StockOut => Color.Warning,
        StockMovementType.Adjustment => Color.Info,
        _ => Color.Default
    };
    /// <summary>
    /// String switch cases match exactly and are case-sensitive, so a bucket that differs only in
    /// case falls through to Default. "Watch" is matched as a literal here and in ReorderColor.
    /// </summary>
    private static Color AgeingColor(string bucket) => bucket switch
    {
        FreshBucket => Color.Success,
        "Watch" => Color.Info,
        SlowBucket => Color.Warning,
        DormantBucket => Color.Error,
        _ => Color.Default
    };
    private static Color ReorderColor(string priority) => priority switch
    {
        UrgentPriority => Color.Error,
        HighPriority => Color.Warning,
        "Watch" => Color.Info,
        _ => Color.Default
    };
    /// <summary>
    /// This comparison ignores case, unlike AgeingColor; when both values are null it also counts
    /// as a match.
    /// </summary>
    private string AgeingBucketClass(string bucket)
        => string.Equals(_ageingBucketFilter, bucket, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;
    /// <summary>
    /// Shared by the ageing print rows: converts to local time and shows "Never" for a missing
    /// date.
    /// </summary>
    private static string AgeingDate(DateTime? value) => value?.ToLocalTime().ToString("dd MMM yyyy") ?? "Never";

    /// <summary>
    /// Every cell is quoted and inner quotes are doubled, so commas and line breaks stay inside one
    /// cell; for example, He said "hi" becomes "He said ""hi""", and null becomes "".
    /// </summary>
    private static string Csv(string? value)
    {
        var safe = value ?? string.Empty;
        return $"\"{safe.Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Null becomes an empty string, so callers can pass optional DTO fields directly.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Replaces each character the current OS rejects in file names with '-', so "A/B" becomes
    /// "A-B"; the length never changes.
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(value.Select(ch => invalid.Contains(ch) ? '-' : ch).ToArray());
    }

    /// <summary>
    /// Encodes both label and value itself, so callers must pass raw text; already encoded text
    /// would be encoded twice, turning &amp; into &amp;amp;amp;.
    /// </summary>
    private static string PrintBox(string label, string value)
        => $"<div class=\"box\"><span>{Html(label)}</span><strong>{Html(value)}</strong></div>";

    /// <summary>
    /// Null, empty and whitespace-only values all become "-"; any other value is trimmed.
    /// </summary>
    private static string DisplayOrDash(string? value)
        => string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();

    /// <summary>
    /// Same rule as DisplayOrDash, but the fallback text is "No supplier history".
    /// </summary>
    private static string SupplierDisplay(string? value)
        => string.IsNullOrWhiteSpace(value) ? "No supplier history" : value.Trim();
}
