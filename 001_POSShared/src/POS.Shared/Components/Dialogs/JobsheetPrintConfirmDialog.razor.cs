/*
 * Confirmation dialog for printing a jobsheet; its parameters carry the details to show. Confirm
 * closes with true and Cancel closes with a cancelled result, so a caller can tell confirmation
 * from dismissal by the result's Canceled flag.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class JobsheetPrintConfirmDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string JobsheetNumber { get; set; } = string.Empty;
    [Parameter] public string CustomerName { get; set; } = string.Empty;
    [Parameter] public string Device { get; set; } = string.Empty;
    [Parameter] public string OutletName { get; set; } = string.Empty;
    [Parameter] public string PrinterName { get; set; } = string.Empty;
    [Parameter] public string PaperProfile { get; set; } = string.Empty;
    [Parameter] public string PrintTemplate { get; set; } = string.Empty;
    [Parameter] public string HtmlContent { get; set; } = string.Empty;

    private void Confirm() => MudDialog.Close(DialogResult.Ok(true));
    private void Cancel() => MudDialog.Cancel();
}
