/*
 * Collects one serial or IMEI value per unit being sold and returns them only when the count
 * matches. The text field writes raw text into `_value`, and `_values` re-parses that text on
 * every read. The render compares the parsed count with `Quantity` to colour the status caption
 * and to enable the save button. `Save` checks the count again before closing the dialog with the
 * list as its Ok result, while `Cancel` closes it with no data. `Existing` prefills the text once,
 * at initialization.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public class SerialCaptureDialog : ComponentBase
{
    /// <summary>
    /// Cascaded in by the MudBlazor dialog host, so `Save` and `Cancel` only work when this
    /// component is opened as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Parameter] public string ItemName { get; set; } = string.Empty;
    [Parameter] public int Quantity { get; set; } = 1;
    /// <summary>
    /// Read only in `OnInitialized`, so changing it after the first render does not reset what the
    /// user has typed.
    /// </summary>
    [Parameter] public List<string> Existing { get; set; } = new();

    private string _value = string.Empty;
    /// <summary>
    /// Recomputed on every access from the current text. For example, "A1\nA1, b2;B2 " splits into
    /// A1, A1, b2, B2, and then collapses to ["A1", "b2"] with a count of 2; the first spelling of
    /// each duplicate is kept.
    /// </summary>
    private List<string> _values => (_value ?? string.Empty)
        .Split(['\r', '\n', ',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToList();

    /// <summary>
    /// Puts each prior value on its own line so it parses back into the same list, unless a value
    /// itself contains a comma, semicolon or line break.
    /// </summary>
    protected override void OnInitialized() => _value = string.Join(Environment.NewLine, Existing);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            // An exact match is required: both too few and too many unique values count as
            // incomplete.
            var complete = _values.Count == Quantity;

            content.OpenElement(2, "div");
            content.AddAttribute(3, "style", "padding:4px 2px 10px");
            content.OpenComponent<MudText>(4);
            content.AddComponentParameter(5, "Typo", Typo.h6);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Scan serial / IMEI")));
            content.CloseComponent();
            content.OpenComponent<MudText>(8);
            content.AddComponentParameter(9, "Typo", Typo.body2);
            content.AddComponentParameter(10, "Color", Color.Secondary);
            content.AddAttribute(11, "ChildContent", (RenderFragment)(info =>
            {
                info.AddContent(12, ItemName);
                info.AddMarkupContent(13, " · ");
                info.AddContent(14, Quantity);
                info.AddContent(15, " unit(s). Scan or enter one value per line.");
            }));
            content.CloseComponent();
            content.CloseElement();

            content.OpenComponent<MudTextField<string>>(16);
            content.AddComponentParameter(17, "Label", "Serial / IMEI numbers");
            content.AddComponentParameter(18, "Lines", 8);
            content.AddComponentParameter(19, "AutoFocus", true);
            content.AddComponentParameter(20, "Variant", Variant.Outlined);
            content.AddComponentParameter(21, "Placeholder", "Scan first IMEI\nScan second IMEI");
            content.AddComponentParameter(22, "Value", _value);
            // Typing updates `_value`; because the callback is bound to this component, it
            // re-renders, which re-parses the text and refreshes the count and the button state.
            content.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _value = value));
            content.CloseComponent();

            content.OpenComponent<MudText>(24);
            content.AddComponentParameter(25, "Typo", Typo.caption);
            content.AddComponentParameter(26, "Color", complete ? Color.Success : Color.Warning);
            content.AddAttribute(27, "ChildContent", (RenderFragment)(status =>
            {
                status.AddContent(28, _values.Count);
                status.AddContent(29, " of ");
                status.AddContent(30, Quantity);
                status.AddMarkupContent(31, " unique values captured");
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(32, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(33);
            actions.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(35, "ChildContent", (RenderFragment)(label => label.AddContent(36, "Cancel")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(37);
            actions.AddComponentParameter(38, "Variant", Variant.Filled);
            actions.AddComponentParameter(39, "Color", Color.Primary);
            actions.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            // Disabled unless the count equals `Quantity` exactly; with a `Quantity` of 0, empty
            // text enables the button and returns an empty list.
            actions.AddComponentParameter(41, "Disabled", _values.Count != Quantity);
            actions.AddAttribute(42, "ChildContent", (RenderFragment)(label => label.AddContent(43, "Use serials")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void Save()
    {
        // Rechecks the count instead of trusting the button state, then returns the freshly
        // parsed, de-duplicated list.
        if (_values.Count == Quantity) MudDialog.Close(DialogResult.Ok(_values));
    }

    private void Cancel() => MudDialog.Cancel();
}
