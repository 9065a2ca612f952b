/*
 * Holds the state and display helpers for an inventory reports page covering valuation, ageing,
 * reorder and stock-ledger data. The report objects start as empty instances and the filters start
 * at "All" or empty, so the computed properties can run before any report is loaded. The reorder
 * grid chains supplier, priority and free-text filters over the reorder rows. The supplier plan
 * cards regroup that same filtered sequence, so a filter change reaches both views. The remaining
 * helpers turn rows into labels, meta lines, colours, and quoted CSV or encoded HTML text.
 */
using System.Linq;
using System.Net;
using System.IO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryReportsPage : ComponentBase
{
    /// <summary>
    /// Created as empty instances so the computed properties below read an object rather than null
    /// before data arrives.
    /// </summary>
    private InventoryValuationDto        _valuation = new();
    private InventoryAgeingReportDto     _ageing    = new();
    private InventoryReorderReportDto    _reorder   = new();
    private List<StockLedgerLineDto>     _ledgerLines = [];
    private List<OutletDto>              _outlets   = [];
    private string                       _valuationSearch    = string.Empty;
    private string                       _ageingSearch       = string.Empty;
    /// <summary>
    /// "All" is the no-filter value; every comparison against it ignores case.
    /// </summary>
    private string                       _ageingBucketFilter = "All";
    private string                       _reorderSearch      = string.Empty;
    private string                       _reorderPriorityFilter = "All";
    private string                       _reorderSupplierFilter = "All";
    /// <summary>
    /// Holds a key in the "ProductId:VariantId" form built by LedgerKey; a value with no match
    /// makes LedgerProductLabelForKey return an empty string.
    /// </summary>
    private string                       _ledgerProductKey   = ""; // product key bound to Autocomplete
    /// <summary>
    /// The default ledger window is the last 30 days up to today; a null bound is shown as "Start"
    /// or "Today" by LedgerPeriodLabel.
    /// </summary>
    private DateTime?                    _ledgerFromDate     = DateTime.Today.AddDays(-30);
    private DateTime?                    _ledgerToDate       = DateTime.Today;
    /// <summary>
    /// Key of the report tab currently shown; it starts on valuation.
    /// </summary>
    private string                       _activeReport       = "valuation";

    // -- Reorder grid + supplier cart filtering --

    private IEnumerable<InventoryReorderRowDto> FilteredReorderRows
    {
        get
        {
            // The query is deferred and each active filter adds a Where, so the conditions combine
            // as AND and run only when the result is enumerated.
            IEnumerable<InventoryReorderRowDto> query = _reorder.Rows.AsEnumerable();

            // Matches on SupplierDisplay rather than the raw name, so choosing "No supplier
            // history" selects the rows whose supplier name is null or blank.
            if (!string.Equals(_reorderSupplierFilter, "All", StringComparison.OrdinalIgnoreCase))
                query = query.Where(row => string.Equals(
                    SupplierDisplay(row.SupplierName),
                    _reorderSupplierFilter,
                    StringComparison.OrdinalIgnoreCase));

            // Priority must equal the chosen value exactly, apart from case.
            if (!string.Equals(_reorderPriorityFilter, "All", StringComparison.OrdinalIgnoreCase))
                query = query.Where(row => string.Equals(
                    row.Priority,
                    _reorderPriorityFilter,
                    StringComparison.OrdinalIgnoreCase));

            // The search is trimmed once, so "  rice " looks for "rice"; a row passes if any
            // listed field contains it, ignoring case.
            if (!string.IsNullOrWhiteSpace(_reorderSearch))
            {
                var search = _reorderSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.BrandName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.CompanyName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.ProductCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.HsnCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Uom.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    SupplierDisplay(row.SupplierName).Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Priority.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    row.Reason.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }

    /// <summary>
    /// Built from all rows, not the filtered ones, so the supplier list stays complete while other
    /// filters change; names that differ only by case appear once.
    /// </summary>
    private IEnumerable<string> ReorderSupplierOptions
        => _reorder.Rows
            .Select(row => SupplierDisplay(row.SupplierName))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name);

    /// <summary>
    /// ToList snapshots the filtered rows once before grouping. The key pairs the supplier id with
    /// its display name, so one name under two ids gives two cards. Cards sort by estimated cost,
    /// highest first, with ties such as 500 and 500 ordered by name.
    /// </summary>
    private IEnumerable<InventoryReorderSupplierGroupDto> FilteredSupplierPlans
        => FilteredReorderRows
            .ToList()
            .GroupBy(row => new { row.SupplierId, SupplierName = SupplierDisplay(row.SupplierName) })
            .Select(group => new InventoryReorderSupplierGroupDto
            {
                SupplierId              = group.Key.SupplierId,
                SupplierName            = group.Key.SupplierName,
                ItemCount               = group.Count(),
                SuggestedOrderQuantity  = group.Sum(row => row.SuggestedOrderQuantity),
                EstimatedPurchaseCost   = group.Sum(row => row.EstimatedPurchaseCost),
                UrgentItems             = group.Count(row => row.Priority == UrgentPriority)
            })
            .OrderByDescending(group => group.EstimatedPurchaseCost)
            .ThenBy(group => group.SupplierName);

    /// <summary>
    /// Drives the selected state of a supplier card by comparing it with the current filter,
    /// ignoring case.
    /// </summary>
    private bool IsReorderSupplierSelected(string supplierName)
        => string.Equals(_reorderSupplierFilter, supplierName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Works as a toggle: choosing the selected supplier again resets the filter to "All", and
    /// choosing any other supplier replaces the filter.
    /// </summary>
    private void SelectReorderSupplier(string supplierName)
        => _reorderSupplierFilter = IsReorderSupplierSelected(supplierName) ? "All" : supplierName;

    // -- Ageing cards --

    private string AgeingBucketClass(string bucket) =>
        string.Equals(_ageingBucketFilter, bucket, StringComparison.OrdinalIgnoreCase)
            ? "active" : string.Empty;

    /// <summary>
    /// Formatting is left to CurrencyDisplay.Format.
    /// </summary>
    private string Money(decimal value) => CurrencyDisplay.Format(value);

    private static string DisplayOrDash(string? value)
        => string.IsNullOrWhiteSpace(value) ? "-" : value.Trim();

    /// <summary>
    /// Used for display, filtering and grouping alike, so changing this text keeps the three
    /// consistent.
    /// </summary>
    private static string SupplierDisplay(string? value)
        => string.IsNullOrWhiteSpace(value) ? "No supplier history" : value.Trim();

    /// <summary>
    /// Gives, for example, "Start to 05 Mar 2024" when no start date is set.
    /// </summary>
    private string LedgerPeriodLabel => $"{DateLabel(_ledgerFromDate, "Start")} to {DateLabel(_ledgerToDate, "Today")}";

    // -- Excel / PDF export helpers --

    private static string PrintBox(string label, string value) =>
        $"<div class=\"box\"><span>{Html(label)}</span><strong>{Html(value)}</strong></div>";

    /// <summary>
    /// Wraps the value in quotes and doubles any inner quote, so a"b becomes "a""b"; null becomes
    /// "".
    /// </summary>
    private static string Csv(string? value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Null becomes an empty string before HTML encoding.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// The format uses the current culture's month names.
    /// </summary>
    private static string DateLabel(DateTime? value, string fallback) =>
        value?.ToString("dd MMM yyyy") ?? fallback;

    /// <summary>
    /// Each character that is invalid in a file name becomes '-', so "a/b" turns into "a-b".
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var clean   = new string(value.Select(ch => invalid.Contains(ch) ? '-' : ch).ToArray());
        // A blank result falls back to "stock-ledger".
        return string.IsNullOrWhiteSpace(clean) ? "stock-ledger" : clean.Trim();
    }

    // -- Ledger helpers --

    private static string LedgerKey(InventoryValuationRowDto row) =>
        $"{row.ProductId}:{row.ProductVariantId?.ToString() ?? "0"}";

    private static string LedgerOptionLabel(InventoryValuationRowDto row) =>
        $"{row.DisplayName} | Stock {row.Quantity} | {DisplayOrDash(row.Barcode)}";

    /// <summary>
    /// Finds the option whose LedgerKey matches; a product without a variant has a key ending in
    /// ":0".
    /// </summary>
    private string LedgerProductLabelForKey(string key)
    {
        var row = LedgerProductOptions.FirstOrDefault(item => LedgerKey(item) == key);
        return row is null ? string.Empty : LedgerOptionLabel(row);
    }

    /// <summary>
    /// Joins the non-blank fields with spaces. The option label is included so text copied from the
    /// dropdown still matches, and "stock N" lets users search by quantity.
    /// </summary>
    private static string LedgerSearchText(InventoryValuationRowDto row) =>
        string.Join(' ', new[]
        {
            row.DisplayName,
            row.CategoryName,
            row.BrandName,
            row.ProductCode,
            row.Barcode,
            row.HsnCode,
            row.Uom,
            $"stock {row.Quantity}",
            LedgerOptionLabel(row)
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// Movement types not listed fall back to the enum name.
    /// </summary>
    private static string MovementLabel(StockMovementType movementType) => movementType switch
    {
        StockMovementType.StockIn    => "Stock Added",
        StockMovementType.StockOut   => "Stock Sold",
        StockMovementType.Adjustment => "Stock Revised",
        _                            => movementType.ToString()
    };

    private static Color MovementColor(StockMovementType movementType) => movementType switch
    {
        StockMovementType.StockIn    => Color.Success,
        StockMovementType.StockOut   => Color.Warning,
        StockMovementType.Adjustment => Color.Info,
        _                            => Color.Default
    };

    /// <summary>
    /// Reference types not listed fall back to the enum name.
    /// </summary>
    private static string SourceLabel(StockLedgerLineDto line) => line.ReferenceType switch
    {
        ReferenceType.Invoice          => "Billing",
        ReferenceType.Purchase         => "GRN",
        ReferenceType.Return           => "Return",
        ReferenceType.ManualAdjustment => "Inventory",
        _                              => line.ReferenceType.ToString()
    };

    /// <summary>
    /// The brand is always present, as "-" when blank; the other parts are dropped when blank or
    /// zero. A blank brand with code "A1", no HSN and alert 0 gives "- | Code A1".
    /// </summary>
    private static string ValuationMeta(InventoryValuationRowDto row) =>
        string.Join(" | ", new[]
        {
            DisplayOrDash(row.BrandName),
            string.IsNullOrWhiteSpace(row.ProductCode) ? null : $"Code {row.ProductCode}",
            string.IsNullOrWhiteSpace(row.HsnCode) ? null : $"HSN {row.HsnCode}",
            row.ExpiryAlertDays > 0 ? $"Expiry alert {row.ExpiryAlertDays}d" : null
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// The tax rate keeps up to two decimals, so 18.00 shows as "18" and 12.5 as "12.5"; the tax
    /// part appears only when GstType is set.
    /// </summary>
    private static string ReorderMeta(InventoryReorderRowDto row) =>
        string.Join(" | ", new[]
        {
            DisplayOrDash(row.BrandName),
            string.IsNullOrWhiteSpace(row.ProductCode) ? null : $"Code {row.ProductCode}",
            string.IsNullOrWhiteSpace(row.HsnCode) ? null : $"HSN {row.HsnCode}",
            string.IsNullOrWhiteSpace(row.GstType) ? null : $"{row.GstType} {row.TaxRate:0.##}%"
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// Follows the same layout rules as ValuationMeta.
    /// </summary>
    private static string AgeingMeta(InventoryAgeingRowDto row) =>
        string.Join(" | ", new[]
        {
            DisplayOrDash(row.BrandName),
            string.IsNullOrWhiteSpace(row.ProductCode) ? null : $"Code {row.ProductCode}",
            string.IsNullOrWhiteSpace(row.HsnCode) ? null : $"HSN {row.HsnCode}",
            row.ExpiryAlertDays > 0 ? $"Expiry alert {row.ExpiryAlertDays}d" : null
        }.Where(value => !string.IsNullOrWhiteSpace(value)));

    /// <summary>
    /// Converts the value to local time before formatting; null shows as "Never".
    /// </summary>
    private static string AgeingDate(DateTime? value) =>
        value?.ToLocalTime().ToString("dd MMM yyyy") ?? "Never";

    /// <summary>
    /// A bucket that matches no case gets the default colour.
    /// </summary>
    private static Color AgeingColor(string bucket) => bucket switch
    {
        FreshBucket   => Color.Success,
        "Watch"       => Color.Info,
        SlowBucket    => Color.Warning,
        DormantBucket => Color.Error,
        _             => Color.Default
    };

    /// <summary>
    /// A priority that matches no case gets the default colour.
    /// </summary>
    private static Color ReorderColor(string priority) => priority switch
    {
        UrgentPriority => Color.Error,
        HighPriority   => Color.Warning,
        "Watch"        => Color.Info,
        _              => Color.Default
    };
}
