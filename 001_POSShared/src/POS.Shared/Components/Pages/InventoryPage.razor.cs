/*
 * Backs the inventory page with tax mapping, availability toggles, stock adjustments, outlet
 * transfers, filter and tab labels, item status chips, and CSV and print exports. Each save checks
 * its inputs on the page and shows a warning snackbar at the first failure. It then calls
 * InventoryApiClient and, on success, reloads through LoadAsync (and LoadLedgerAsync for stock
 * moves) so the lists show server state. Adjustments and transfers are built up in the shared
 * _adjustment and _transfer fields, which are rebuilt after a save while the chosen outlet is
 * kept. A stock reduction can need a manager PIN, checked through OwnerAdminApiClient, before the
 * adjustment is sent.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Models;
using POS.Shared.Services;
using System.Text;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
    /// <summary>
    /// Builds the mapping request from the edit model; a blank GST type falls back to "CGST +
    /// SGST". The HSN code is only trimmed here, because its format rules live in
    /// TryValidateTaxEdit.
    /// </summary>
    private Task<ApiResult<bool>> SaveTaxMappingCoreAsync(InventoryProductDto item, InventoryTaxEditModel edit)
        => InventoryApiClient.MapTaxAsync(new InventoryTaxMappingDto
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            HsnCode = NormalizeHsnSac(edit.HsnCode),
            GstType = string.IsNullOrWhiteSpace(edit.GstType) ? "CGST + SGST" : edit.GstType.Trim(),
            TaxRate = edit.TaxRate,
            CessRate = edit.CessRate
        });

    private async Task SetAvailabilityAsync(InventoryProductDto item, bool isActive)
    {
        var key = InventoryItemKey(item);
        // Records which row is saving so the page can mark that row busy. It is cleared as soon as
        // the call returns, before the result is checked.
        _savingAvailabilityKey = key;
        var result = await InventoryApiClient.SetAvailabilityAsync(new InventoryAvailabilityDto
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            IsActive = isActive
        });
        _savingAvailabilityKey = null;

        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to update availability.", Severity.Warning);
            return;
        }

        Snackbar.Add(isActive ? "Item marked available." : "Item marked inactive.", Severity.Success);
        // Reloads only after success, so a failed toggle leaves the shown state as it was.
        await LoadAsync();
    }

    private string ItemFilterClass(string filter)
        => string.Equals(_itemStatusFilter, filter, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;

    private string InventoryTabClass(string tab)
        => string.Equals(_activeInventoryTab, tab, StringComparison.OrdinalIgnoreCase) ? "active" : string.Empty;

    /// <summary>
    /// Badge text for each inventory tab, mostly counts from the current filtered sources; an
    /// unknown tab gets no badge.
    /// </summary>
    private string InventoryTabBadge(string tab)
        => tab switch
        {
            InventoryAdjustmentsTab => AdjustmentLabel,
            InventoryStockTab => $"{FilteredProducts.Count()} rows",
            InventoryHsnTab => $"{HsnPreviewRows.Count()} HSN",
            InventoryAuditTab => $"{_auditLogs.Count} logs",
            InventoryAgeingTab => $"{FilteredAgeingRows.Count()} rows",
            InventoryReportsTab => "moved",
            _ => string.Empty
        };

    /// <summary>
    /// Counts run over all loaded products, not the filtered list. Low inventory leaves out
    /// out-of-stock items, so a tracked item at zero is counted only under out of stock. An unknown
    /// filter returns the full product count.
    /// </summary>
    private int ItemFilterCount(string filter)
        => filter switch
        {
            UnmappedHsnFilter => _overview.Products.Count(item => !item.IsTaxMapped),
            AvailableFilter => _overview.Products.Count(item => item.IsActive),
            LowInventoryFilter => _overview.Products.Count(item => item.TrackStock && item.IsLowStock && !item.IsOutOfStock),
            OutOfStockFilter => _overview.Products.Count(item => item.TrackStock && item.IsOutOfStock),
            NearExpiryFilter => _overview.Products.Count(item => item.IsNearExpiry),
            ExpiredFilter => _overview.Products.Count(item => item.IsExpired),
            InactiveFilter => _overview.Products.Count(item => !item.IsActive),
            _ => _overview.Products.Count
        };

    private RenderFragment ItemStatusChip(InventoryProductDto item)
    {
        // Sequence numbers 0 to 5 are fixed literals, as Blazor's diffing expects the same number
        // for the same call site on every render.
        return builder =>
        {
            var status = ItemStatus(item);
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, nameof(MudChip<string>.Color), status.Color);
            builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Filled);
            builder.AddAttribute(3, nameof(MudChip<string>.Size), Size.Small);
            builder.AddAttribute(4, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder => chipBuilder.AddContent(5, status.Label)));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Checks run in priority order and the first match wins. An unmapped item that is also out of
    /// stock shows the unmapped label, and an inactive expired item shows inactive. Several labels
    /// reuse filter constants, so exported status text matches the filter names.
    /// </summary>
    private static (string Label, Color Color) ItemStatus(InventoryProductDto item)
    {
        if (!item.IsTaxMapped)
        {
            return (UnmappedHsnFilter, Color.Error);
        }

        if (!item.IsActive)
        {
            return (InactiveFilter, Color.Default);
        }

        if (item.TrackStock && item.IsOutOfStock)
        {
            return ("Out of stock", Color.Error);
        }

        if (item.IsExpired)
        {
            return (ExpiredFilter, Color.Error);
        }

        if (item.IsNearExpiry)
        {
            return ("Near expiry", Color.Warning);
        }

        if (item.TrackStock && item.IsLowStock)
        {
            return ("Low", Color.Warning);
        }

        return ("OK", Color.Success);
    }

    /// <summary>
    /// Trailing zeros are dropped by "0.##", and cess appears only when above zero; a rule named
    /// Std with IGST 12.50, no cess and version 3 reads "Std - IGST 12.5% · v3".
    /// </summary>
    private static string TaxRuleLabel(TaxRuleDto rule)
        => $"{rule.Name} - {rule.GstType} {rule.GstPercent:0.##}%{(rule.CessPercent > 0m ? $" + Cess {rule.CessPercent:0.##}%" : string.Empty)} · v{rule.Version}";

    private bool HasTaxChanges(InventoryProductDto item)
    {
        var edit = TaxEdit(item);
        // HSN codes are compared after trimming and with exact case. GST type is compared trimmed
        // and ignoring case, and rates are compared as exact decimals.
        return !string.Equals(NormalizeHsnSac(edit.HsnCode), NormalizeHsnSac(item.HsnCode), StringComparison.Ordinal)
            || !string.Equals(edit.GstType?.Trim(), item.GstType?.Trim(), StringComparison.OrdinalIgnoreCase)
            || edit.TaxRate != item.TaxRate
            || edit.CessRate != item.CessRate;
    }

    /// <summary>
    /// Returns false with the message for the first failed rule: HSN format first, then the rate
    /// ranges, then the exempt rule. The message is empty when all rules pass.
    /// </summary>
    private static bool TryValidateTaxEdit(InventoryTaxEditModel edit, out string message)
    {
        if (!TryNormalizeHsnSac(edit.HsnCode, out _))
        {
            message = "HSN/SAC must contain 2, 4, 6 or 8 digits.";
            return false;
        }

        // Both bounds are inclusive, so 0 and 100 pass while 100.01 fails.
        if (edit.TaxRate is < 0 or > 100 || edit.CessRate is < 0 or > 100)
        {
            message = "GST and cess must be between 0% and 100%.";
            return false;
        }

        // "Exempt" is matched trimmed and ignoring case; Exempt with 5% GST fails even though 5 is
        // in range.
        if (string.Equals(edit.GstType?.Trim(), "Exempt", StringComparison.OrdinalIgnoreCase)
            && (edit.TaxRate != 0m || edit.CessRate != 0m))
        {
            message = "An exempt rule must have 0% GST and 0% cess.";
            return false;
        }

        message = string.Empty;
        return true;
    }

    private static bool TryNormalizeHsnSac(string? value, out string normalized)
    {
        normalized = NormalizeHsnSac(value);
        // " 0401 " trims to "0401", four digits, and passes; "040" (three digits) or "04A1" fails.
        return normalized.Length is 2 or 4 or 6 or 8
               && normalized.All(char.IsDigit);
    }

    private static string NormalizeHsnSac(string? value)
        => value?.Trim() ?? string.Empty;

    /// <summary>
    /// Only a quantity of exactly 1 is singular; 0 and 2 both read "units".
    /// </summary>
    private static string StockUnitLabel(InventoryProductDto item)
        => item.StockQuantity == 1 ? "unit" : "units";

    private void SelectReasonPreset(string reason)
    {
        // The preset is kept apart from the adjustment so ResetAdjustment can carry it into the
        // next adjustment.
        _reasonPreset = reason;
        _adjustment.Reason = reason;
    }

    private async Task SaveAdjustmentAsync()
    {
        if (SelectedItem is null)
        {
            Snackbar.Add("Select a stock item before saving adjustment.", Severity.Warning);
            return;
        }

        // Units is cleared first so a unit selection built for an earlier serial or batch item is
        // not sent with an untracked item.
        _adjustment.Units = null;
        if (SelectedItem.TrackingMode is "Serial" or "Batch")
        {
            _unitCorrection.Mode = SelectedItem.TrackingMode;
            // Serials are entered one per line. Empty lines are dropped and each entry is trimmed,
            // which also strips a trailing carriage return.
            _unitCorrection.Serials = _serialCorrectionText
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList();
            _adjustment.Units = _unitCorrection;
        }

        if (_adjustment.OutletId <= 0)
        {
            Snackbar.Add("Select outlet for the stock adjustment.", Severity.Warning);
            return;
        }

        if (_adjustment.Quantity <= 0)
        {
            Snackbar.Add("Quantity must be greater than zero.", Severity.Warning);
            return;
        }

        if (string.IsNullOrWhiteSpace(_adjustment.Reason))
        {
            Snackbar.Add("Reason is required for audit trail.", Severity.Warning);
            return;
        }

        // The approval prompt comes after the basic checks, so a manager is never asked for a PIN
        // on input that would be rejected anyway.
        if (!await EnsureWriteOffApprovalAsync())
        {
            return;
        }

        // _isSaving brackets only the API call and is cleared before the result is checked.
        _isSaving = true;
        var result = await InventoryApiClient.AdjustStockAsync(_adjustment);
        _isSaving = false;

        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to save stock adjustment.", Severity.Warning);
            return;
        }

        Snackbar.Add("Stock adjustment saved.", Severity.Success);
        // The outlet is held across the reset so the next adjustment starts at the same outlet.
        var outletId = _adjustment.OutletId;
        ResetAdjustment();
        _adjustment.OutletId = outletId;
        // The overview reloads before the ledger so both reflect the saved movement.
        await LoadAsync();
        await LoadLedgerAsync();
    }

    private async Task SaveTransferAsync()
    {
        if (_selectedTransferItem is null)
        {
            Snackbar.Add("Select a stock item to transfer.", Severity.Warning);
            return;
        }

        // Both outlets must be chosen (ids above zero) and must differ; a transfer from an outlet
        // to itself is refused.
        if (_transfer.SourceOutletId <= 0 || _transfer.DestinationOutletId <= 0 || _transfer.SourceOutletId == _transfer.DestinationOutletId)
        {
            Snackbar.Add("Choose two different outlets.", Severity.Warning);
            return;
        }

        if (_selectedDestinationTransferItem is null)
        {
            Snackbar.Add("Select the matching item at the destination outlet.", Severity.Warning);
            return;
        }

        // Source and destination item ids are copied from the two selections just before the call,
        // because the destination outlet holds its own matching item.
        _transfer.DestinationProductId = _selectedDestinationTransferItem.ProductId;
        _transfer.DestinationProductVariantId = _selectedDestinationTransferItem.ProductVariantId;
        _transfer.ProductId = _selectedTransferItem.ProductId;
        _transfer.ProductVariantId = _selectedTransferItem.ProductVariantId;
        _isTransferring = true;
        var result = await InventoryApiClient.TransferStockAsync(_transfer);
        _isTransferring = false;

        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to transfer stock.", Severity.Warning);
            return;
        }

        Snackbar.Add("Stock transferred between outlets with a linked audit trail.", Severity.Success);
        var sourceOutletId = _transfer.SourceOutletId;
        // A fresh transfer keeps only the source outlet, and both item selections are cleared so
        // the next transfer has to be chosen again.
        _transfer = new InventoryTransferDto { SourceOutletId = sourceOutletId };
        _selectedTransferItem = null;
        _selectedDestinationTransferItem = null;
        await LoadAsync();
        await LoadLedgerAsync();
    }

    private void ResetAdjustment()
    {
        _serialCorrectionText = "";
        _unitCorrection = new OutletStockUnitSelection();
        // The new adjustment defaults to a manual stock-in of quantity 1 with the current reason
        // preset. The outlet is copied from the adjustment being replaced.
        _adjustment = new InventoryAdjustmentDto
        {
            OutletId = _adjustment.OutletId,
            MovementType = StockMovementType.StockIn,
            ReferenceType = ReferenceType.ManualAdjustment,
            Quantity = 1,
            Reason = _reasonPreset
        };
        _selectedAdjustmentItem = null;
        if (SelectedItem is not null)
        {
            _adjustment.ProductId = SelectedItem.ProductId;
            _adjustment.ProductVariantId = SelectedItem.ProductVariantId;
        }
    }

    /// <summary>
    /// Returns true when no approval is needed, either because the move is not a write-off or
    /// because no active rule requiring approval exists for "inventory.write_off". Otherwise it
    /// asks for a PIN and returns true only when the server approves it.
    /// </summary>
    private async Task<bool> EnsureWriteOffApprovalAsync()
    {
        if (!IsWriteOffAdjustment())
        {
            return true;
        }

        var rule = _approvalRules
            .FirstOrDefault(a => a.IsActive
                && a.RequiresApproval
                && string.Equals(a.ActionCode, "inventory.write_off", StringComparison.OrdinalIgnoreCase));
        if (rule is null)
        {
            return true;
        }

        var dialogParameters = new DialogParameters<ApprovalPinDialog>
        {
            { dialog => dialog.ActionName, rule.ActionName },
            { dialog => dialog.Message, $"Requires {rule.ApproverRoleName} approval to reduce stock for {SelectedItem?.DisplayName}." }
        };
        var dialog = await DialogService.ShowAsync<ApprovalPinDialog>("Stock Approval Required", dialogParameters);
        var result = await dialog.Result;
        // A closed dialog, a cancel, a non-string result or a blank PIN all count as a refusal.
        if (result is null || result.Canceled || result.Data is not string pin || string.IsNullOrWhiteSpace(pin))
        {
            Snackbar.Add("Stock write-off cancelled. Manager approval is required.", Severity.Info);
            return false;
        }

        // This check is not tied to a bill or table, so those fields are sent empty. The reason
        // joins the movement label, item name, quantity and entered reason with " | ".
        var validation = await OwnerAdminApiClient.ValidateApprovalAsync(new ApprovalValidationRequestDto
        {
            ActionCode = "inventory.write_off",
            Pin = pin,
            OutletId = _adjustment.OutletId,
            BillToken = string.Empty,
            TableCode = string.Empty,
            Reason = $"{MovementLabel(_adjustment.MovementType)} | {SelectedItem?.DisplayName} | Qty {_adjustment.Quantity} | {_adjustment.Reason}"
        });
        if (!validation.IsSuccess || validation.Data is null)
        {
            Snackbar.Add(validation.ErrorMessage ?? "Approval could not be checked.", Severity.Warning);
            return false;
        }

        if (!validation.Data.IsApproved)
        {
            Snackbar.Add(validation.Data.Message, Severity.Warning);
            return false;
        }

        Snackbar.Add($"{rule.ActionName} approved by {validation.Data.ApprovedByName}.", Severity.Success);
        return true;
    }

    private bool IsWriteOffAdjustment()
    {
        // Every StockOut is a write-off, as is an Adjustment whose quantity is below current
        // stock: with stock 10, a quantity of 7 is a write-off but 10 or 12 is not. StockIn never
        // needs approval.
        return SelectedItem is not null
               && (_adjustment.MovementType == StockMovementType.StockOut
                   || (_adjustment.MovementType == StockMovementType.Adjustment
                       && _adjustment.Quantity < SelectedItem.StockQuantity));
    }

    /// <summary>
    /// The output is a Metric/Value summary, a blank line, a "Ledger" heading, then a header and
    /// one line per entry. Entries are sorted by time and then Id, so entries with the same
    /// timestamp keep a fixed order.
    /// </summary>
    private string BuildLedgerCsv()
    {
        var item = LedgerSelectedItem;
        var metricRows = new[]
        {
            ("Item", item?.DisplayName ?? string.Empty),
            ("Category", item?.CategoryName ?? string.Empty),
            ("Barcode", item?.Barcode ?? string.Empty),
            ("Outlet Filter", _ledgerOutletId.HasValue ? _outlets.FirstOrDefault(outlet => outlet.Id == _ledgerOutletId.Value)?.Name ?? string.Empty : "All outlets"),
            ("From", _ledgerFromDate?.ToString("dd MMM yyyy") ?? string.Empty),
            ("To", _ledgerToDate?.ToString("dd MMM yyyy") ?? string.Empty),
            ("Rows", _ledgerLines.Count.ToString())
        };
        var summary = "Metric,Value\r\n" + string.Join("\r\n", metricRows.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}"));
        // Timestamps are converted to local time. The numeric columns are written raw and only
        // text columns pass through Csv.
        var rows = _ledgerLines.OrderBy(line => line.CreatedAt).ThenBy(line => line.Id).Select(line => string.Join(",",
            Csv(line.CreatedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm")),
            Csv(line.OutletName),
            Csv(MovementLabel(line.MovementType)),
            line.InQuantity,
            line.OutQuantity,
            line.BalanceAfter,
            Csv(line.ReferenceType.ToString()),
            line.ReferenceId,
            Csv(line.Reason)));
        return summary + "\r\n\r\nLedger\r\nDate,Outlet,Type,In,Out,Balance,Reference Type,Reference Id,Reason\r\n" + string.Join("\r\n", rows);
    }

    /// <summary>
    /// Field order must stay in step with the header line below. Prices and rates use two decimals
    /// and status comes from ItemStatus, so it matches the chip.
    /// </summary>
    private string BuildInventoryCsv(List<InventoryProductDto> rows)
    {
        var lines = rows.Select(row => string.Join(",",
            Csv(row.DisplayName),
            Csv(row.CategoryName),
            Csv(row.Barcode),
            Csv(row.HsnCode),
            Csv(row.GstType),
            row.TaxRate.ToString("0.00"),
            row.CessRate.ToString("0.00"),
            row.StockQuantity,
            row.ReorderLevel,
            row.PurchasePrice.ToString("0.00"),
            row.SellingPrice.ToString("0.00"),
            row.StockValue.ToString("0.00"),
            Csv(row.LatestExpiryDate?.ToString("dd MMM yyyy") ?? string.Empty),
            Csv(ItemStatus(row).Label)));
        return "Item,Category,Barcode,HSN,GST Type,GST %,Cess %,Quantity,Reorder Level,Purchase Price,Selling Price,Stock Value,Expiry,Status\r\n" + string.Join("\r\n", lines);
    }

    /// <summary>
    /// The header shows the current filter, the row count and the summed stock value. All text goes
    /// through Html, while stock quantity is appended as a plain number.
    /// </summary>
    private string BuildInventoryPrintHtml(List<InventoryProductDto> rows)
    {
        var sb = new StringBuilder();
        sb.Append("<main class=\"shift-report-print\">");
        sb.Append("<header><div><h1>Inventory Items</h1><p>")
          .Append(Html(_itemStatusFilter))
          .Append(" | ")
          .Append(rows.Count)
          .Append(" item(s)</p></div><div class=\"print-badge\">")
          .Append(Html(Money(rows.Sum(row => row.StockValue))))
          .Append("</div></header>");
        sb.Append("<section class=\"section\"><h2>Items</h2><table><thead><tr><th>Item</th><th>HSN</th><th>GST</th><th>Qty</th><th>Value</th><th>Expiry</th><th>Status</th></tr></thead><tbody>");
        foreach (var row in rows)
        {
            sb.Append("<tr><td>").Append(Html(row.DisplayName))
              .Append("<br><small>").Append(Html(row.CategoryName + " | " + DisplayOrDash(row.Barcode))).Append("</small>")
              .Append("</td><td>").Append(Html(DisplayOrDash(row.HsnCode)))
              .Append("</td><td>").Append(Html($"{DisplayOrDash(row.GstType)} {row.TaxRate:0.##}%"))
              .Append("</td><td>").Append(row.StockQuantity)
              .Append("</td><td>").Append(Html(Money(row.StockValue)))
              .Append("</td><td>").Append(Html(row.LatestExpiryDate?.ToString("dd MMM yyyy") ?? "-"))
              .Append("</td><td>").Append(Html(ItemStatus(row).Label))
              .Append("</td></tr>");
        }
        sb.Append("</tbody></table></section>");
        // The footer stamps local time at generation.
        sb.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return sb.ToString();
    }
}
