/*
 * Derives every list, count and label shown on the inventory page from loaded state in fields such
 * as _overview, _taxRules, _valuation, _ageing and _reorder, combined with the page's search and
 * filter fields. Each property is recomputed whenever it is read and nothing is cached, so results
 * follow the current filters. Stock items pass through a status filter, then a trimmed,
 * case-insensitive search, then a name sort. The valuation, ageing and reorder views use the same
 * search pattern and feed grouped summaries built from their filtered rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage
{
    private bool ShowLegacyReports => false;
    /// <summary>
    /// Uses the same predicate as the UnmappedHsnFilter branch of FilteredProducts, so this count
    /// matches the length of that filtered list.
    /// </summary>
    private int UnmappedHsnCount => _overview.Products.Count(item => !item.IsTaxMapped);

    /// <summary>
    /// Offers one rule per name. A rule is kept if it is active and today falls inside its optional
    /// effective window, where a missing bound counts as open. Names are trimmed and compared
    /// ignoring case, so "GST 5" and "gst 5 " collapse into one entry. Within a group the highest
    /// Version wins, with ties broken by the later EffectiveFrom (missing counts as earliest), then
    /// UpdatedAt, then Id. Default rules are listed first, then by GST percent and name.
    /// </summary>
    private IReadOnlyList<TaxRuleDto> AvailableTaxRules
    {
        get
        {
            // Both sides are compared as dates, so a rule effective from 15:00 today already
            // counts as effective for all of today.
            var today = DateTime.Today;
            return _taxRules
                .Where(rule => rule.IsActive
                    && (!rule.EffectiveFrom.HasValue || rule.EffectiveFrom.Value.Date <= today)
                    && (!rule.EffectiveTo.HasValue || rule.EffectiveTo.Value.Date >= today))
                .GroupBy(rule => rule.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(group => group
                    .OrderByDescending(rule => rule.Version)
                    .ThenByDescending(rule => rule.EffectiveFrom ?? DateTime.MinValue)
                    .ThenByDescending(rule => rule.UpdatedAt)
                    .ThenByDescending(rule => rule.Id)
                    .First())
                .OrderByDescending(rule => rule.IsDefault)
                .ThenBy(rule => rule.GstPercent)
                .ThenBy(rule => rule.Name)
                .ToList();
        }
    }
    private int DirtyTaxItemCount => _overview.Products.Count(HasTaxChanges);
    /// <summary>
    /// A non-null saving key marks a single row being saved, so any one row save is enough to make
    /// the whole list busy.
    /// </summary>
    private bool IsStockItemsBusy =>
        _isLoading
        || _isBulkSaving
        || _isSavingAllTax
        || _savingTaxKey is not null
        || _savingAvailabilityKey is not null;

    /// <summary>
    /// Messages are chosen in this order: loading, saving all tax, bulk save, availability. When
    /// nothing is busy the text still falls back to the single-GST message, so it is only
    /// meaningful alongside IsStockItemsBusy.
    /// </summary>
    private string StockItemsBusyMessage =>
        _isLoading
            ? "Loading stock items..."
            : _isSavingAllTax
                ? "Saving GST mappings..."
                : _isBulkSaving
                    ? "Applying bulk inventory changes..."
                    : _savingAvailabilityKey is not null
                        ? "Updating item availability..."
                        : "Saving GST mapping...";

    private IEnumerable<InventoryProductDto> FilteredProducts
    {
        get
        {
            IEnumerable<InventoryProductDto> query = _overview.Products;

            // Low inventory excludes out-of-stock items, so an item that is both low and out of
            // stock appears only under OutOfStockFilter. Both stock filters also require
            // TrackStock. Any unrecognised filter value shows every product.
            query = _itemStatusFilter switch
            {
                UnmappedHsnFilter => query.Where(item => !item.IsTaxMapped),
                AvailableFilter => query.Where(item => item.IsActive),
                LowInventoryFilter => query.Where(item => item.TrackStock && item.IsLowStock && !item.IsOutOfStock),
                OutOfStockFilter => query.Where(item => item.TrackStock && item.IsOutOfStock),
                NearExpiryFilter => query.Where(item => item.IsNearExpiry),
                ExpiredFilter => query.Where(item => item.IsExpired),
                InactiveFilter => query.Where(item => !item.IsActive),
                _ => query
            };

            if (!string.IsNullOrWhiteSpace(_itemSearch))
            {
                // The trimmed text matches as a substring of any of the five fields, ignoring
                // case. For example, "18" matches an item whose HSN code or GST type contains
                // "18".
                var search = _itemSearch.Trim();
                query = query.Where(item =>
                    item.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    item.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    item.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    item.HsnCode.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    item.GstType.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query.OrderBy(item => item.DisplayName);
        }
    }

    /// <summary>
    /// Selection is held as keys rather than item objects, so it is resolved against the current
    /// product list on every read. Keys with no matching product simply drop out.
    /// </summary>
    private IEnumerable<InventoryProductDto> SelectedInventoryItems =>
        _overview.Products.Where(item => _selectedInventoryKeys.Contains(InventoryItemKey(item)));

    /// <summary>
    /// Summarises tracked-stock items by HSN and tax combination. Blank codes become "Unmapped",
    /// and other codes are trimmed, so " 1234" and "1234" share a row. Items with the same HSN but
    /// a different GST type, rate or cess get separate rows. The label shows rates to at most two
    /// decimals and appends cess only when it is positive, e.g. rate 28 with cess 12 gives
    /// "&lt;type&gt; 28% + Cess 12%". Unmapped rows sort first.
    /// </summary>
    private IEnumerable<HsnPreviewRow> HsnPreviewRows =>
        _overview.Products
            .Where(item => item.TrackStock)
            .GroupBy(item => new
            {
                Hsn = string.IsNullOrWhiteSpace(item.HsnCode) ? "Unmapped" : item.HsnCode.Trim(),
                item.GstType,
                item.TaxRate,
                item.CessRate
            })
            .Select(group => new HsnPreviewRow(
                group.Key.Hsn,
                group.Count(),
                group.Sum(item => item.StockQuantity),
                group.Sum(item => item.StockValue),
                $"{DisplayOrDash(group.Key.GstType)} {group.Key.TaxRate:0.##}%{(group.Key.CessRate > 0 ? $" + Cess {group.Key.CessRate:0.##}%" : string.Empty)}"))
            .OrderBy(row => row.HsnCode == "Unmapped" ? 0 : 1)
            .ThenBy(row => row.HsnCode);

    private IEnumerable<InventoryValuationRowDto> FilteredValuationRows
    {
        get
        {
            IEnumerable<InventoryValuationRowDto> query = _valuation.Rows;
            if (!string.IsNullOrWhiteSpace(_valuationSearch))
            {
                var search = _valuationSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }

    /// <summary>
    /// Blank category names are grouped under "Uncategorised", and category names are otherwise
    /// compared case-sensitively. The totals come from the searched rows, so they shrink as the
    /// search narrows. Categories are ordered by cost value, largest first.
    /// </summary>
    private IEnumerable<InventoryValuationCategoryDto> FilteredValuationCategories =>
        FilteredValuationRows
            .ToList()
            .GroupBy(row => string.IsNullOrWhiteSpace(row.CategoryName) ? "Uncategorised" : row.CategoryName)
            .Select(group => new InventoryValuationCategoryDto
            {
                CategoryName = group.Key,
                ItemCount = group.Count(),
                Quantity = group.Sum(row => row.Quantity),
                CostValue = group.Sum(row => row.CostValue),
                RetailValue = group.Sum(row => row.RetailValue),
                PotentialMargin = group.Sum(row => row.PotentialMargin)
            })
            .OrderByDescending(row => row.CostValue);

    private IEnumerable<InventoryAgeingRowDto> FilteredAgeingRows
    {
        get
        {
            IEnumerable<InventoryAgeingRowDto> query = _ageing.Rows;
            // "All" in any casing turns off the bucket filter. Any other value must equal the
            // row's bucket, ignoring case.
            if (!string.Equals(_ageingBucketFilter, "All", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(row => string.Equals(row.Bucket, _ageingBucketFilter, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(_ageingSearch))
            {
                var search = _ageingSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Bucket.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Recommendation.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }

    private IEnumerable<InventoryReorderRowDto> FilteredReorderRows
    {
        get
        {
            IEnumerable<InventoryReorderRowDto> query = _reorder.Rows;
            // Matching uses the SupplierDisplay form of the name, the same form that
            // ReorderSupplierOptions lists, so a chosen option lines up with its rows.
            if (!string.Equals(_reorderSupplierFilter, "All", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(row => string.Equals(SupplierDisplay(row.SupplierName), _reorderSupplierFilter, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.Equals(_reorderPriorityFilter, "All", StringComparison.OrdinalIgnoreCase))
            {
                query = query.Where(row => string.Equals(row.Priority, _reorderPriorityFilter, StringComparison.OrdinalIgnoreCase));
            }

            if (!string.IsNullOrWhiteSpace(_reorderSearch))
            {
                var search = _reorderSearch.Trim();
                query = query.Where(row =>
                    row.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Barcode.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || SupplierDisplay(row.SupplierName).Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Priority.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || row.Reason.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            return query;
        }
    }

    /// <summary>
    /// Duplicates are removed ignoring case, so suppliers differing only in letter case appear
    /// once, under the first spelling met.
    /// </summary>
    private IEnumerable<string> ReorderSupplierOptions =>
        _reorder.Rows
            .Select(row => SupplierDisplay(row.SupplierName))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name);

    /// <summary>
    /// Groups are keyed on both SupplierId and display name, so two suppliers with the same display
    /// name but different ids stay in separate rows. UrgentItems compares Priority with
    /// UrgentPriority case-sensitively, unlike the case-insensitive priority filter.
    /// </summary>
    private IEnumerable<InventoryReorderSupplierGroupDto> FilteredSupplierPlans =>
        FilteredReorderRows
            .ToList()
            .GroupBy(row => new
            {
                row.SupplierId,
                SupplierName = SupplierDisplay(row.SupplierName)
            })
            .Select(group => new InventoryReorderSupplierGroupDto
            {
                SupplierId = group.Key.SupplierId,
                SupplierName = group.Key.SupplierName,
                ItemCount = group.Count(),
                SuggestedOrderQuantity = group.Sum(row => row.SuggestedOrderQuantity),
                EstimatedPurchaseCost = group.Sum(row => row.EstimatedPurchaseCost),
                UrgentItems = group.Count(row => row.Priority == UrgentPriority)
            })
            .OrderByDescending(group => group.EstimatedPurchaseCost)
            .ThenBy(group => group.SupplierName);

    private bool IsReorderSupplierSelected(string supplierName) =>
        string.Equals(_reorderSupplierFilter, supplierName, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Choosing the supplier that is already selected toggles the filter back to "All".
    /// </summary>
    private void SelectReorderSupplier(string supplierName) =>
        _reorderSupplierFilter = IsReorderSupplierSelected(supplierName) ? "All" : supplierName;

    /// <summary>
    /// An explicitly set adjustment item takes precedence over the lookup by _selectedItemKey. The
    /// result is null when neither one resolves.
    /// </summary>
    private InventoryProductDto? SelectedItem => _selectedAdjustmentItem
        ?? _overview.Products.FirstOrDefault(item => InventoryItemKey(item) == _selectedItemKey);

    private InventoryProductDto? LedgerSelectedItem =>
        _overview.Products.FirstOrDefault(item => InventoryItemKey(item) == _ledgerItemKey);

    /// <summary>
    /// For adjustments the entered number is the counted total rather than a change, which matches
    /// the fallback branch of ProjectedStock.
    /// </summary>
    private string QuantityLabel => _adjustment.MovementType == StockMovementType.Adjustment
        ? "Counted stock"
        : "Quantity";

    private string AdjustmentLabel => MovementLabel(_adjustment.MovementType);
    private Color AdjustmentChipColor => MovementColor(_adjustment.MovementType);

    /// <summary>
    /// Previews stock after the pending movement. For example, with stock 10: StockIn 5 gives 15,
    /// StockOut 15 is clamped to 0 rather than -5, and Adjustment 7 gives 7. Any movement type
    /// other than in or out uses the entered quantity as the result. Returns 0 when no item is
    /// selected.
    /// </summary>
    private int ProjectedStock
    {
        get
        {
            if (SelectedItem is null)
            {
                return 0;
            }

            return _adjustment.MovementType switch
            {
                StockMovementType.StockIn => SelectedItem.StockQuantity + _adjustment.Quantity,
                StockMovementType.StockOut => Math.Max(0, SelectedItem.StockQuantity - _adjustment.Quantity),
                _ => _adjustment.Quantity
            };
        }
    }

    /// <summary>
    /// The calls run in sequence, so currency display settings finish loading before the page data
    /// is fetched.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await CurrencyDisplay.LoadAsync();
        await LoadAsync();
    }
}
