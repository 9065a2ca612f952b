/*
 * Inventory page logic for reports, item search, stock ledger, exports and GST/HSN tax mapping.
 * Report loaders and the ledger loader fill page fields from InventoryApiClient and share one
 * _errorMessage, which keeps the first error reported. Export and print actions build CSV or HTML
 * and hand it to the browser's posPrint script helpers through JS interop. Selection is held as
 * item keys from InventoryItemKey. Bulk and single tax or availability saves send one API call per
 * item in order, stop at the first failure, and reload the page data through LoadAsync only when
 * every call succeeds.
 */
namespace POS.Shared.Components.Pages;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/inventory")]
public partial class InventoryPage : ComponentBase
{
    /// <summary>
    /// True for super admins, the OWNER role, holders of the "*" wildcard permission, or any one of
    /// the listed tax or goods-receipt permissions. Every comparison ignores case, and a null user
    /// gives false.
    /// </summary>
    private static bool CanViewInventoryTaxSetup(AuthUserDto user)
        => user is not null
           && (user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase)
               || user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase)
               || user.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase)
               || user.PermissionCodes.Contains("gst.config.manage", StringComparer.OrdinalIgnoreCase)
               || user.PermissionCodes.Contains("finance.tax_rules.manage", StringComparer.OrdinalIgnoreCase)
               || user.PermissionCodes.Contains("gst.hsn.manage", StringComparer.OrdinalIgnoreCase)
               || user.PermissionCodes.Contains("grn.receive", StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Only sets _errorMessage when no earlier load has set one, so the first failure stays
    /// visible. A null payload becomes an empty DTO, so the page never holds a null _valuation.
    /// </summary>
    private async Task LoadValuationAsync()
    {
        var valuation = await InventoryApiClient.GetValuationAsync();
        if (_errorMessage is null)
            _errorMessage = valuation.ErrorMessage;
        _valuation = valuation.Data ?? new InventoryValuationDto();
    }

    /// <summary>
    /// Same pattern as LoadValuationAsync: the first error wins, and missing data becomes an empty
    /// ageing report.
    /// </summary>
    private async Task LoadAgeingAsync()
    {
        var ageing = await InventoryApiClient.GetAgeingAsync();
        if (_errorMessage is null)
            _errorMessage = ageing.ErrorMessage;
        _ageing = ageing.Data ?? new InventoryAgeingReportDto();
    }

    /// <summary>
    /// Same pattern for reorder suggestions: the first error wins, and missing data becomes an
    /// empty report.
    /// </summary>
    private async Task LoadReorderAsync()
    {
        var reorder = await InventoryApiClient.GetReorderSuggestionsAsync();
        if (_errorMessage is null)
            _errorMessage = reorder.ErrorMessage;
        _reorder = reorder.Data ?? new InventoryReorderReportDto();
    }

    /// <summary>
    /// Changing the browsed item clears any item picked in the adjustment search. The adjustment
    /// form then targets SelectedItem, which is read after the key changes. If SelectedItem is
    /// null, the form's product ids are left as they were.
    /// </summary>
    private void SelectInventoryItem(string key)
    {
        _selectedItemKey = key;
        _selectedAdjustmentItem = null;
        var item = SelectedItem;
        if (item is not null)
        {
            _adjustment.ProductId = item.ProductId;
            _adjustment.ProductVariantId = item.ProductVariantId;
        }
    }

    /// <summary>
    /// Clears serial text, unit corrections and units before switching, so per-unit data from the
    /// previous product is not carried over to the new one.
    /// </summary>
    private void SelectAdjustmentItem(InventoryProductDto? item)
    {
        _serialCorrectionText = "";
        _unitCorrection = new();
        _adjustment.Units = null;
        _selectedAdjustmentItem = item;
        // Clearing the picker resets ProductId to 0 and the variant to null, so the form no longer
        // points at any product.
        if (item is null)
        {
            _adjustment.ProductId = 0;
            _adjustment.ProductVariantId = null;
            return;
        }

        _adjustment.ProductId = item.ProductId;
        _adjustment.ProductVariantId = item.ProductVariantId;
        // Serial- or batch-tracked items are moved from the plain Adjustment type to StockIn. Any
        // other movement type the user chose is kept.
        if ((item.TrackingMode is "Serial" or "Batch")
            && _adjustment.MovementType == StockMovementType.Adjustment)
        {
            _adjustment.MovementType = StockMovementType.StockIn;
        }
    }

    /// <summary>
    /// Each search wrapper scopes the lookup to the outlet chosen in its own form. Adjustments
    /// search their outlet, transfers search the source or destination outlet.
    /// </summary>
    private Task<IEnumerable<InventoryProductDto>> SearchAdjustmentItemsAsync(string value, CancellationToken token)
        => SearchOutletItemsAsync(_adjustment.OutletId, value, token);

    private Task<IEnumerable<InventoryProductDto>> SearchDestinationTransferItemsAsync(string value, CancellationToken token)
        => SearchOutletItemsAsync(_transfer.DestinationOutletId, value, token);

    private Task<IEnumerable<InventoryProductDto>> SearchTransferItemsAsync(string value, CancellationToken token)
        => SearchOutletItemsAsync(_transfer.SourceOutletId, value, token);

    /// <summary>
    /// No API call is made until both an outlet (id above 0) and a non-blank term exist. The term
    /// is trimmed before sending. On failure a warning is shown and an empty list is returned, so
    /// the picker simply shows no matches.
    /// </summary>
    private async Task<IEnumerable<InventoryProductDto>> SearchOutletItemsAsync(int outletId, string value, CancellationToken token)
    {
        if (outletId <= 0 || string.IsNullOrWhiteSpace(value))
            return Array.Empty<InventoryProductDto>();
        var result = await InventoryApiClient.SearchItemsAsync(outletId, value.Trim(), token);
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to search outlet stock.", MudBlazor.Severity.Warning);
            return Array.Empty<InventoryProductDto>();
        }
        return result.Data ?? [];
    }

    /// <summary>
    /// Builds the picker label as name, barcode (via DisplayOrDash) and stock, separated by middle
    /// dots. For example, stock 12 ends the label with "12 available".
    /// </summary>
    private static string InventorySearchLabel(InventoryProductDto item)
        => item is null
            ? string.Empty
            : $"{item.DisplayName}  ·  {DisplayOrDash(item.Barcode)}  ·  {item.StockQuantity} available";

    private async Task SelectLedgerItemAsync(string key)
    {
        _ledgerItemKey = key;
        await LoadLedgerAsync();
    }

    /// <summary>
    /// With no ledger item resolved, the lines are cleared instead of querying.
    /// </summary>
    private async Task LoadLedgerAsync()
    {
        if (LedgerSelectedItem is null)
        {
            _ledgerLines = [];
            return;
        }

        // From-date is cut to midnight. To-date is pushed to the last tick of its day, so a range
        // ending on day D still includes D's movements. Results are capped at 300 lines.
        var result = await InventoryApiClient.GetLedgerAsync(new StockLedgerFilterDto
        {
            ProductId = LedgerSelectedItem.ProductId,
            ProductVariantId = LedgerSelectedItem.ProductVariantId,
            OutletId = _ledgerOutletId,
            FromDate = _ledgerFromDate?.Date,
            ToDate = _ledgerToDate?.Date.AddDays(1).AddTicks(-1),
            Take = 300
        });
        if (_errorMessage is null)
            _errorMessage = result.ErrorMessage;
        _ledgerLines = result.Data ?? [];
    }

    /// <summary>
    /// Exports only after a ledger has been loaded. The file name is the sanitised item name plus
    /// "-stock-ledger.csv".
    /// </summary>
    private async Task ExportLedgerCsvAsync()
    {
        if (LedgerSelectedItem is null || !_ledgerLines.Any())
        {
            Snackbar.Add("Load ledger before exporting.", MudBlazor.Severity.Info);
            return;
        }

        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            SafeFileName(LedgerSelectedItem.DisplayName) + "-stock-ledger.csv",
            BuildLedgerCsv(),
            "text/csv;charset=utf-8");
    }

    /// <summary>
    /// posPrint.printHtml returns whether a print window opened. False usually means a popup
    /// blocker, so the user is told to allow popups.
    /// </summary>
    private async Task PrintLedgerAsync()
    {
        if (LedgerSelectedItem is null || !_ledgerLines.Any())
        {
            Snackbar.Add("Load ledger before printing.", MudBlazor.Severity.Info);
            return;
        }

        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Stock Ledger " + LedgerSelectedItem.DisplayName,
            BuildLedgerPrintHtml());

        Snackbar.Add(opened
            ? "Stock ledger opened for printing."
            : "Browser blocked the print window. Allow popups and try again.",
            opened ? MudBlazor.Severity.Success : MudBlazor.Severity.Warning);
    }

    /// <summary>
    /// Valuation, ageing and reorder exports use a local-time stamp in yyyyMMdd-HHmm form in the
    /// file name, and do nothing but notify when the report has no rows.
    /// </summary>
    private async Task ExportValuationCsvAsync()
    {
        if (!_valuation.Rows.Any())
        {
            Snackbar.Add("No valuation rows available to export.", MudBlazor.Severity.Info);
            return;
        }

        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            $"inventory-valuation-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            BuildValuationCsv(),
            "text/csv;charset=utf-8");
    }

    /// <summary>
    /// Prints the valuation report through the same popup-checking helper as the ledger.
    /// </summary>
    private async Task PrintValuationAsync()
    {
        if (!_valuation.Rows.Any())
        {
            Snackbar.Add("No valuation rows available to print.", MudBlazor.Severity.Info);
            return;
        }

        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Inventory Valuation",
            BuildValuationPrintHtml());

        Snackbar.Add(opened
            ? "Inventory valuation opened for printing."
            : "Browser blocked the print window. Allow popups and try again.",
            opened ? MudBlazor.Severity.Success : MudBlazor.Severity.Warning);
    }

    /// <summary>
    /// Exports the ageing report rows as CSV.
    /// </summary>
    private async Task ExportAgeingCsvAsync()
    {
        if (!_ageing.Rows.Any())
        {
            Snackbar.Add("No ageing rows available to export.", MudBlazor.Severity.Info);
            return;
        }

        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            $"inventory-ageing-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            BuildAgeingCsv(),
            "text/csv;charset=utf-8");
    }

    /// <summary>
    /// Prints the ageing report; a blocked popup gives a warning.
    /// </summary>
    private async Task PrintAgeingAsync()
    {
        if (!_ageing.Rows.Any())
        {
            Snackbar.Add("No ageing rows available to print.", MudBlazor.Severity.Info);
            return;
        }

        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Inventory Ageing",
            BuildAgeingPrintHtml());

        Snackbar.Add(opened
            ? "Inventory ageing opened for printing."
            : "Browser blocked the print window. Allow popups and try again.",
            opened ? MudBlazor.Severity.Success : MudBlazor.Severity.Warning);
    }

    /// <summary>
    /// Exports the reorder suggestions as CSV.
    /// </summary>
    private async Task ExportReorderCsvAsync()
    {
        if (!_reorder.Rows.Any())
        {
            Snackbar.Add("No reorder suggestions available to export.", MudBlazor.Severity.Info);
            return;
        }

        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            $"inventory-reorder-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            BuildReorderCsv(),
            "text/csv;charset=utf-8");
    }

    /// <summary>
    /// Prints the reorder suggestions; a blocked popup gives a warning.
    /// </summary>
    private async Task PrintReorderAsync()
    {
        if (!_reorder.Rows.Any())
        {
            Snackbar.Add("No reorder suggestions available to print.", MudBlazor.Severity.Info);
            return;
        }

        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Inventory Reorder Suggestions",
            BuildReorderPrintHtml());

        Snackbar.Add(opened
            ? "Reorder suggestions opened for printing."
            : "Browser blocked the print window. Allow popups and try again.",
            opened ? MudBlazor.Severity.Success : MudBlazor.Severity.Warning);
    }

    private async Task ExportInventoryCsvAsync()
    {
        // FilteredProducts is materialised once, so the empty check and the CSV content come from
        // the same snapshot. The current status filter is included in the file name.
        var rows = FilteredProducts.ToList();
        if (rows.Count == 0)
        {
            Snackbar.Add("No inventory rows available to export.", MudBlazor.Severity.Info);
            return;
        }

        await JSRuntime.InvokeVoidAsync("posPrint.downloadText",
            $"inventory-{SafeFileName(_itemStatusFilter)}-{DateTime.Now:yyyyMMdd-HHmm}.csv",
            BuildInventoryCsv(rows),
            "text/csv;charset=utf-8");
    }

    private async Task ExportInventoryPdfAsync()
    {
        // The "PDF" export is the browser print dialog over generated HTML, using the same
        // filtered snapshot as the CSV.
        var rows = FilteredProducts.ToList();
        if (rows.Count == 0)
        {
            Snackbar.Add("No inventory rows available to export.", MudBlazor.Severity.Info);
            return;
        }

        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            "Inventory Items",
            BuildInventoryPrintHtml(rows));

        Snackbar.Add(opened
            ? "Inventory export opened for printing."
            : "Browser blocked the print window. Allow popups and try again.",
            opened ? MudBlazor.Severity.Success : MudBlazor.Severity.Warning);
    }

    private bool IsSelected(InventoryProductDto item)
        => _selectedInventoryKeys.Contains(InventoryItemKey(item));

    /// <summary>
    /// Selection is tracked by item key rather than by DTO instance, so it survives reloads that
    /// return new objects.
    /// </summary>
    private void ToggleSelection(InventoryProductDto item, bool selected)
    {
        var key = InventoryItemKey(item);
        if (selected)
            _selectedInventoryKeys.Add(key);
        else
            _selectedInventoryKeys.Remove(key);
    }

    private void ClearSelection()
        => _selectedInventoryKeys.Clear();

    /// <summary>
    /// Drops selected keys whose product is no longer in the overview, matching keys without regard
    /// to case.
    /// </summary>
    private void PruneSelection()
    {
        var validKeys = _overview.Products.Select(InventoryItemKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        _selectedInventoryKeys.RemoveWhere(key => !validKeys.Contains(key));
    }

    /// <summary>
    /// Checks run before any API call: items must be selected, a bulk HSN or a tax rule must be
    /// given, a bulk HSN must be valid, and every item must end up with a valid HSN.
    /// </summary>
    private async Task BulkMapTaxAsync()
    {
        var selectedItems = SelectedInventoryItems.ToList();
        if (selectedItems.Count == 0)
        {
            Snackbar.Add("Select items before bulk GST mapping.", MudBlazor.Severity.Info);
            return;
        }

        // _bulkTaxRuleId matching no rule, such as 0, leaves selectedRule null, so each item's own
        // GST values are sent.
        var selectedRule = AvailableTaxRules.FirstOrDefault(g => g.Id == _bulkTaxRuleId);
        if (string.IsNullOrWhiteSpace(_bulkHsnCode) && selectedRule is null)
        {
            Snackbar.Add("Enter a bulk HSN or choose a tax rule.", MudBlazor.Severity.Warning);
            return;
        }

        if (!string.IsNullOrWhiteSpace(_bulkHsnCode) && !TryNormalizeHsnSac(_bulkHsnCode, out _))
        {
            Snackbar.Add("HSN/SAC must contain 2, 4, 6 or 8 digits.", MudBlazor.Severity.Warning);
            return;
        }

        // Without a bulk HSN, each item's own edited HSN must be valid. For example, with one item
        // whose HSN has 3 digits, the whole batch is refused before any save.
        var itemWithoutHsn = selectedItems.FirstOrDefault(item =>
            !TryNormalizeHsnSac(string.IsNullOrWhiteSpace(_bulkHsnCode) ? TaxEdit(item).HsnCode : _bulkHsnCode, out _));
        if (itemWithoutHsn is not null)
        {
            Snackbar.Add($"{itemWithoutHsn.DisplayName}: enter a valid HSN/SAC before bulk GST mapping.", MudBlazor.Severity.Warning);
            return;
        }

        _isBulkSaving = true;
        // Items are saved one by one. A failure stops the loop: earlier items stay saved, later
        // ones are skipped, and the page is not reloaded.
        foreach (var item in selectedItems)
        {
            var edit = TaxEdit(item);
            // A chosen rule supplies GST type, rate and cess for every item. Otherwise each item
            // keeps its own edited values, and the HSN is normalised either way.
            var result = await InventoryApiClient.MapTaxAsync(new InventoryTaxMappingDto
            {
                ProductId = item.ProductId,
                ProductVariantId = item.ProductVariantId,
                HsnCode = string.IsNullOrWhiteSpace(_bulkHsnCode)
                    ? NormalizeHsnSac(edit.HsnCode)
                    : NormalizeHsnSac(_bulkHsnCode),
                GstType = selectedRule?.GstType ?? edit.GstType,
                TaxRate = selectedRule?.GstPercent ?? edit.TaxRate,
                CessRate = selectedRule?.CessPercent ?? edit.CessRate
            });
            if (!result.IsSuccess)
            {
                _isBulkSaving = false;
                Snackbar.Add(result.ErrorMessage ?? $"Unable to update {item.DisplayName}.", MudBlazor.Severity.Warning);
                return;
            }
        }

        // After full success the selection and bulk inputs are reset and data is reloaded, so the
        // table shows the server's values.
        _isBulkSaving = false;
        Snackbar.Add($"Updated GST mapping for {selectedItems.Count} item(s).", MudBlazor.Severity.Success);
        ClearSelection();
        _bulkHsnCode = string.Empty;
        _bulkTaxRuleId = 0;
        await LoadAsync();
    }

    /// <summary>
    /// Applies the same IsActive flag to every selected item in turn, stopping at the first failed
    /// call.
    /// </summary>
    private async Task BulkSetAvailabilityAsync(bool isActive)
    {
        var selectedItems = SelectedInventoryItems.ToList();
        if (selectedItems.Count == 0)
        {
            Snackbar.Add("Select items before bulk availability update.", MudBlazor.Severity.Info);
            return;
        }

        _isBulkSaving = true;
        foreach (var item in selectedItems)
        {
            var result = await InventoryApiClient.SetAvailabilityAsync(new InventoryAvailabilityDto
            {
                ProductId = item.ProductId,
                ProductVariantId = item.ProductVariantId,
                IsActive = isActive
            });
            if (!result.IsSuccess)
            {
                _isBulkSaving = false;
                Snackbar.Add(result.ErrorMessage ?? $"Unable to update {item.DisplayName}.", MudBlazor.Severity.Warning);
                return;
            }
        }

        _isBulkSaving = false;
        Snackbar.Add($"{selectedItems.Count} item(s) marked {(isActive ? "available" : "inactive")}.", MudBlazor.Severity.Success);
        ClearSelection();
        await LoadAsync();
    }

    /// <summary>
    /// Aligns edit models with the current products after a load. Edits for products that are gone
    /// are dropped, and new products get fresh models.
    /// </summary>
    private void SyncTaxEdits()
    {
        var currentKeys = _overview.Products.Select(InventoryItemKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var staleKey in _taxEdits.Keys.Where(key => !currentKeys.Contains(key)).ToList())
            _taxEdits.Remove(staleKey);

        foreach (var item in _overview.Products)
        {
            var key = InventoryItemKey(item);
            if (!_taxEdits.TryGetValue(key, out var edit))
            {
                _taxEdits[key] = new InventoryTaxEditModel(item);
                continue;
            }

            // Existing models are overwritten with server values, so any unsaved edits are
            // discarded. A blank GST type defaults to "CGST + SGST". Clearing SelectedTaxRuleId
            // makes MatchingTaxRuleId look up the rule again.
            edit.HsnCode = item.HsnCode;
            edit.GstType = string.IsNullOrWhiteSpace(item.GstType) ? "CGST + SGST" : item.GstType;
            edit.TaxRate = item.TaxRate;
            edit.CessRate = item.CessRate;
            edit.SelectedTaxRuleId = null;
        }
    }

    /// <summary>
    /// Returns the edit model for an item, creating and storing one on first use so later calls
    /// share the same instance.
    /// </summary>
    private InventoryTaxEditModel TaxEdit(InventoryProductDto item)
    {
        var key = InventoryItemKey(item);
        if (!_taxEdits.TryGetValue(key, out var edit))
        {
            edit = new InventoryTaxEditModel(item);
            _taxEdits[key] = edit;
        }
        return edit;
    }

    /// <summary>
    /// The result is cached on the edit. When no rule matches, 0 is stored, so the scan runs again
    /// only after SyncTaxEdits or ApplyInventoryTaxRule reset the value.
    /// </summary>
    private int MatchingTaxRuleId(InventoryProductDto item)
    {
        var edit = TaxEdit(item);
        if (edit.SelectedTaxRuleId is not null)
            return edit.SelectedTaxRuleId.Value;

        // Takes the first rule whose GST type matches ignoring case and whose GST and cess
        // percentages equal the edit's. For example, type IGST, rate 18 and cess 0 match a rule
        // with those three values.
        edit.SelectedTaxRuleId = AvailableTaxRules.FirstOrDefault(rule =>
                string.Equals(rule.GstType, edit.GstType, StringComparison.OrdinalIgnoreCase)
                && rule.GstPercent == edit.TaxRate
                && rule.CessPercent == edit.CessRate)?.Id
            ?? 0;
        return edit.SelectedTaxRuleId.Value;
    }

    /// <summary>
    /// A row counts as rule-controlled when a positive rule id is matched or chosen.
    /// </summary>
    private bool IsTaxRuleControlled(InventoryProductDto item)
        => MatchingTaxRuleId(item) > 0;

    /// <summary>
    /// The id is stored even when no rule has it. In that case the GST values stay as edited and
    /// the row is treated as manual.
    /// </summary>
    private void ApplyInventoryTaxRule(InventoryProductDto item, int taxRuleId)
    {
        var edit = TaxEdit(item);
        edit.SelectedTaxRuleId = taxRuleId;
        var rule = AvailableTaxRules.FirstOrDefault(candidate => candidate.Id == taxRuleId);
        if (rule is null)
            return;

        edit.GstType = rule.GstType;
        edit.TaxRate = rule.GstPercent;
        edit.CessRate = rule.CessPercent;
    }

    /// <summary>
    /// Validates before saving. _savingTaxKey marks the row being saved and is cleared once the
    /// call returns, whatever the outcome.
    /// </summary>
    private async Task SaveTaxMappingAsync(InventoryProductDto item)
    {
        var edit = TaxEdit(item);
        if (!TryValidateTaxEdit(edit, out var validationError))
        {
            Snackbar.Add(validationError, MudBlazor.Severity.Warning);
            return;
        }

        var key = InventoryItemKey(item);
        _savingTaxKey = key;
        var result = await SaveTaxMappingCoreAsync(item, edit);
        _savingTaxKey = null;

        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to update GST mapping.", MudBlazor.Severity.Warning);
            return;
        }

        Snackbar.Add("GST mapping updated.", MudBlazor.Severity.Success);
        await LoadAsync();
    }

    /// <summary>
    /// Only rows with pending changes are saved. All of them are validated before any call, so one
    /// invalid row blocks the whole batch.
    /// </summary>
    private async Task SaveAllTaxMappingsAsync()
    {
        var rows = _overview.Products.Where(HasTaxChanges).ToList();
        if (rows.Count == 0)
            return;

        foreach (var item in rows)
        {
            if (!TryValidateTaxEdit(TaxEdit(item), out var validationError))
            {
                Snackbar.Add($"{item.DisplayName}: {validationError}", MudBlazor.Severity.Warning);
                return;
            }
        }

        // The finally block resets _isSavingAllTax on success, on an early return after a failed
        // save, and on an exception. The success message and the reload happen only if every row
        // saved.
        _isSavingAllTax = true;
        var saved = 0;
        try
        {
            foreach (var item in rows)
            {
                var result = await SaveTaxMappingCoreAsync(item, TaxEdit(item));
                if (!result.IsSuccess)
                {
                    Snackbar.Add(result.ErrorMessage ?? $"Unable to update {item.DisplayName}.", MudBlazor.Severity.Warning);
                    return;
                }
                saved++;
            }

            Snackbar.Add($"Saved HSN/GST mapping for {saved} item(s).", MudBlazor.Severity.Success);
            await LoadAsync();
        }
        finally
        {
            _isSavingAllTax = false;
        }
    }
}
