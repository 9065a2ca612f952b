/*
 * Builds a plain-text version of the bill preview and copies it to the browser clipboard, then
 * reports success or failure in a snackbar. CopySummaryAsync calls BuildPlainText, which fills
 * blank bill fields with fallback labels and formats money through the injected currency service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Models;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class CurrentBillPreviewDialog
{
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }
    [Parameter] public CurrentBillPreviewModel Bill { get; set; } = new();
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    /// <summary>
    /// Whitespace-only values also get the fallback, so an outlet name of "  " prints as "Outlet:
    /// Outlet".
    /// </summary>
    private static string Display(string? value, string fallback) => string.IsNullOrWhiteSpace(value) ? fallback : value;

    private async Task CopySummaryAsync()
    {
        try
        {
            // The text is built inside the try, so an error while building it also shows the
            // warning.
            await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", BuildPlainText());
            Snackbar.Add("Bill preview copied.", Severity.Success);
        }
        catch
        {
            Snackbar.Add("Copy was blocked by the browser.", Severity.Warning);
        }
    }

    private string BuildPlainText()
    {
        // A blank table code still adds an empty line here rather than dropping the row.
        var lines = new List<string>
        {
            Bill.BrandName + " - bill preview",
            "Outlet: " + Display(Bill.OutletName, "Outlet"),
            "Service: " + Display(Bill.ServiceMode, "Counter"),
            string.IsNullOrWhiteSpace(Bill.TableCode) ? string.Empty : "Table: " + Bill.TableCode,
            "Customer: " + Display(Bill.CustomerName, "Walk-in Customer"),
            string.Empty,
            "Items"
        };
        // The printed item total is LineTotal as given, not recomputed from Quantity.
        lines.AddRange(Bill.Items.Select(item => $"{item.Quantity} x {item.Name} - {CurrencyDisplay.Format(item.LineTotal)}"));
        lines.Add(string.Empty);
        lines.Add("Grand total: " + CurrencyDisplay.Format(Bill.GrandTotal));
        return string.Join(System.Environment.NewLine, lines.Where(line => line is not null));
    }
}
