/*
 * Dialog that asks for an approval code and closes with the trimmed code as its result, or
 * cancels. Enter and NumpadEnter submit like the approve button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class ApprovalPinDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string ActionName { get; set; } = "Approval";
    [Parameter] public string Message { get; set; } = string.Empty;
    [Parameter] public string CodeLabel { get; set; } = "Manager PIN";
    [Parameter] public string Icon { get; set; } = Icons.Material.Filled.Lock;

    private string _pin = string.Empty;

    private void Approve()
    {
        // A blank or whitespace-only entry leaves the dialog open; " 1234 " closes with "1234".
        if (string.IsNullOrWhiteSpace(_pin))
        {
            return;
        }

        MudDialog.Close(DialogResult.Ok(_pin.Trim()));
    }

    private void Cancel() => MudDialog.Cancel();

    private void HandleKeyDown(KeyboardEventArgs args)
    {
        if (args.Key is "Enter" or "NumpadEnter")
        {
            Approve();
        }
    }
}
