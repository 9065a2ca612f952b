/*
 * Renders a MudBlazor confirmation dialog by hand in BuildRenderTree. It shows a warning, the
 * outlet's name and code, and a text field where the user must retype the code. Each keystroke
 * stores the text in _confirmation, and the re-render that follows recomputes Confirmed, which
 * enables or disables the destructive button. Confirming closes the cascaded dialog instance with
 * an Ok(true) result, and cancelling cancels it, so the opener learns the outcome only from the
 * dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public class ForceDeleteOutletDialog : ComponentBase
{
    /// <summary>
    /// SVG markup handed to the delete button's StartIcon parameter as raw path elements.
    /// </summary>
    private const string DeleteForeverIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Parameter]
    public string OutletName { get; set; } = string.Empty;

    [Parameter]
    public string OutletCode { get; set; } = string.Empty;

    /// <summary>
    /// MudBlazor's dialog host supplies this when the component is shown as a dialog; Delete and
    /// Cancel both depend on it being set.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    private string _confirmation = string.Empty;

    /// <summary>
    /// The match ignores surrounding whitespace and letter case, so for code "OUT01" typing " out01
    /// " enables deletion. A blank or whitespace-only OutletCode never confirms, so an empty field
    /// cannot match an empty code.
    /// </summary>
    private bool Confirmed =>
        !string.IsNullOrWhiteSpace(OutletCode) && _confirmation.Trim().Equals(OutletCode, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Ok(true) is the only outcome that signals deletion; the dialog itself deletes nothing and
    /// leaves that to whoever awaits the result.
    /// </summary>
    private void Delete() => MudDialog.Close(DialogResult.Ok(true));

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Each sequence number is a fixed constant tied to its source position, so the renderer can
    /// match frames between renders when diffing; keep them unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(2);
            content.AddComponentParameter(3, "Spacing", 2);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudAlert>(5);
                stack.AddComponentParameter(6, "Severity", Severity.Error);
                stack.AddComponentParameter(7, "Variant", Variant.Outlined);
                stack.AddAttribute(8, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddMarkupContent(9, "\n                This outlet may contain running shifts, invoices, payments, GST records, or inventory history. It will be disabled and archived immediately, while audit records are preserved.\n            ");
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(10, "\n            ");

                stack.OpenComponent<MudText>(11);
                stack.AddComponentParameter(12, "Typo", Typo.h6);
                stack.AddAttribute(13, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddContent(14, "Force-delete ");
                    title.AddContent(15, OutletName);
                    title.AddContent(16, "?");
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(17, "\n            ");

                stack.OpenComponent<MudText>(18);
                stack.AddComponentParameter(19, "Typo", Typo.body2);
                stack.AddAttribute(20, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(21, "Type the outlet code ");
                    text.OpenElement(22, "strong");
                    text.AddContent(23, OutletCode);
                    text.CloseElement();
                    text.AddContent(24, " to confirm this Super Admin action.");
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(25, "\n            ");

                stack.OpenComponent<MudTextField<string>>(26);
                stack.AddComponentParameter(27, "Label", "Outlet code");
                stack.AddComponentParameter(28, "Variant", Variant.Outlined);
                // Immediate makes the field raise ValueChanged on every keystroke rather than on
                // blur, so the button enables as soon as the typed code matches.
                stack.AddComponentParameter(29, "Immediate", true);
                stack.AddComponentParameter(30, "AutoFocus", true);
                stack.AddComponentParameter(31, "Value", _confirmation);
                // The callback is created with this component as receiver, so after it sets
                // _confirmation the component re-renders and the button's Disabled value is
                // recomputed.
                stack.AddComponentParameter(32, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => _confirmation = value));
                stack.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(33, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(34);
            actions.AddComponentParameter(35, "Variant", Variant.Text);
            actions.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(37, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(38, "Cancel");
            }));
            actions.CloseComponent();
            actions.AddMarkupContent(39, "\n        ");

            actions.OpenComponent<MudButton>(40);
            actions.AddComponentParameter(41, "Variant", Variant.Filled);
            actions.AddComponentParameter(42, "Color", Color.Error);
            actions.AddComponentParameter(43, "StartIcon", DeleteForeverIcon);
            // This value is read only while rendering; it stays current because every ValueChanged
            // callback triggers a new render.
            actions.AddComponentParameter(44, "Disabled", !Confirmed);
            actions.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
            actions.AddAttribute(46, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(47, "Force delete outlet");
            }));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
