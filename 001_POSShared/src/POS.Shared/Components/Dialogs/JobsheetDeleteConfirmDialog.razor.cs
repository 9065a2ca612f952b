/*
 * Builds a MudBlazor confirmation dialog for deleting a jobsheet directly in the render tree, with
 * no Razor markup. The dialog shows the four string parameters as labelled cells, a protection
 * note and a warning, then two buttons. The user's choice goes back through the cascaded dialog
 * instance: Ok(true) for delete, Cancel for keep. The dialog checks none of the conditions it
 * describes; it only reports the choice, so the caller must enforce them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public class JobsheetDeleteConfirmDialog : ComponentBase
{
    private const string HeaderIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM8 9h8v10H8V9zm7.5-5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string ProtectionIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";
    private const string WarningIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M12,5.99L19.53,19H4.47L12,5.99 M12,2L1,21h22L12,2L12,2z\"/><polygon points=\"13,16 11,16 11,18 13,18\"/><polygon points=\"13,10 11,10 11,15 13,15\"/></g></g></g>";
    private const string DeleteForeverIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Rendered as a sibling after the MudDialog component, not inside it. Its selectors reach the
    /// dialog through the "jobsheet-delete-dialog" class that BuildRenderTree sets. Below 520px
    /// wide, the media query turns the two-column document and button grids into one column.
    /// </summary>
    private const string Styles = "<style>\n    .jobsheet-delete-dialog .mud-dialog{overflow:hidden;border:1px solid rgba(190,49,49,.17);border-radius:25px;background:linear-gradient(150deg,#fff 0%,#fff 72%,#fff7f7 100%);box-shadow:0 30px 90px rgba(31,41,35,.24)}\n    .jobsheet-delete-dialog .mud-dialog-content{padding:28px 30px 17px}.jobsheet-delete-dialog .mud-dialog-actions{padding:0 30px 28px}\n    .delete-confirm-shell{display:grid;gap:18px}.delete-confirm-shell header{display:flex;align-items:center;gap:16px}.delete-confirm-icon{display:grid;place-items:center;flex:0 0 56px;width:56px;height:56px;border:1px solid #fecaca;border-radius:18px;background:linear-gradient(145deg,#fff1f2,#fee2e2);color:#bd3030;box-shadow:0 12px 25px rgba(190,49,49,.14)}\n    .delete-confirm-shell header small{color:#a53a3a;font-size:9px;font-weight:900;letter-spacing:.15em}.delete-confirm-shell h2{margin:3px 0 3px;color:#17251e;font-size:23px;letter-spacing:-.03em}.delete-confirm-shell header p{margin:0;color:#68776f;font-size:12px}\n    .delete-document{display:grid;grid-template-columns:1fr 1fr;gap:1px;overflow:hidden;border:1px solid #e3ebe6;border-radius:17px;background:#e3ebe6}.delete-document>span{display:grid;gap:3px;min-width:0;padding:13px 15px;background:#f9fcfa}.delete-document small{color:#8a9890;font-size:8px;font-weight:900;letter-spacing:.11em}.delete-document strong{overflow:hidden;color:#193126;font-size:12px;text-overflow:ellipsis;white-space:nowrap}\n    .delete-protection,.delete-warning{display:flex;align-items:flex-start;gap:11px;padding:13px 14px;border-radius:15px}.delete-protection{border:1px solid #cfe7da;background:#f1faf5;color:#176044}.delete-protection div{display:grid;gap:3px}.delete-protection strong{font-size:12px}.delete-protection span{color:#5d7468;font-size:10px;line-height:1.45}.delete-warning{align-items:center;border:1px solid #fed7aa;background:#fff8ed;color:#9a4d12;font-size:10px;font-weight:800}.delete-protection .mud-icon-root,.delete-warning .mud-icon-root{font-size:20px}\n    .delete-confirm-actions{display:grid;grid-template-columns:1fr 1.25fr;gap:10px;width:100%}.delete-confirm-actions .mud-button-root{min-height:47px;border-radius:14px;font-size:11px;font-weight:900}.delete-confirm-actions .mud-button-filled{box-shadow:0 13px 25px rgba(190,49,49,.2)}\n    @media(max-width:520px){.jobsheet-delete-dialog .mud-dialog-content{padding:22px 20px 14px}.jobsheet-delete-dialog .mud-dialog-actions{padding:0 20px 22px}.delete-document,.delete-confirm-actions{grid-template-columns:1fr}.delete-confirm-shell h2{font-size:20px}}\n</style>";

    /// <summary>
    /// Supplied by MudBlazor only when this component is opened as a dialog. Delete and Keep
    /// dereference it, so it must not be rendered as a plain child component.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// These parameters default to empty strings, so an unset value renders an empty cell rather
    /// than failing.
    /// </summary>
    [Parameter] public string JobsheetNumber { get; set; } = string.Empty;
    [Parameter] public string CustomerName { get; set; } = string.Empty;
    [Parameter] public string Device { get; set; } = string.Empty;
    [Parameter] public string OutletName { get; set; } = string.Empty;

    /// <summary>
    /// The caller awaits the dialog result and sees data true with Canceled false. Keep produces a
    /// cancelled result instead.
    /// </summary>
    private void Delete() => MudDialog.Close(DialogResult.Ok(true));
    private void Keep() => MudDialog.Cancel();

    /// <summary>
    /// Sequence numbers here are 0–4. The two fragments are delegates that MudDialog calls with its
    /// own builder, so their numbering starts again at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "jobsheet-delete-dialog");
        builder.AddAttribute(2, "DialogContent", new RenderFragment(BuildDialogContent));
        builder.AddAttribute(3, "DialogActions", new RenderFragment(BuildDialogActions));
        builder.CloseComponent();
        builder.AddMarkupContent(4, Styles);
    }

    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "delete-confirm-shell");

        builder.OpenElement(2, "header");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "delete-confirm-icon");
        // HeaderIcon, ProtectionIcon and WarningIcon are SVG markup strings passed as the MudIcon
        // Icon parameter.
        builder.OpenComponent<MudIcon>(5);
        builder.AddComponentParameter(6, "Icon", HeaderIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(7, "<div><small>DEVICE CARE · SAFE DELETE</small><h2>Delete this jobsheet?</h2><p>This permanently removes an untouched repair intake.</p></div>");
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "delete-document");
        // Each field uses four consecutive sequence numbers, so the bases are spaced 10 apart. For
        // example, base 20 yields 20–23. The next block starts at 50, after the last field's
        // 40–43.
        AddDocumentField(builder, 10, "JOBSHEET", JobsheetNumber);
        AddDocumentField(builder, 20, "CUSTOMER", CustomerName);
        AddDocumentField(builder, 30, "DEVICE", Device);
        AddDocumentField(builder, 40, "OUTLET", OutletName);
        builder.CloseElement();

        // This text restates the deletion rules for the user only. Nothing in this component reads
        // the jobsheet status or its activity.
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "delete-protection");
        builder.OpenComponent<MudIcon>(52);
        builder.AddComponentParameter(53, "Icon", ProtectionIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(54, "<div><strong>Protected workflow</strong><span>Deletion works only while status is Received and no tracking, repair-part, or delivery activity exists.</span></div>");
        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "delete-warning");
        builder.OpenComponent<MudIcon>(57);
        builder.AddComponentParameter(58, "Icon", WarningIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(59, "<span>This action cannot be undone and the jobsheet number will not be reused.</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits a span containing a small label and a strong value at sequence, sequence+1, sequence+2
    /// and sequence+3. The label is inserted as raw markup, so only constant labels belong here.
    /// The value goes through AddContent, which HTML-encodes it. Long values are cut off with an
    /// ellipsis by the .delete-document strong CSS rule, not in code.
    /// </summary>
    private static void AddDocumentField(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenElement(sequence, "span");
        builder.AddMarkupContent(sequence + 1, "<small>" + label + "</small>");
        builder.OpenElement(sequence + 2, "strong");
        builder.AddContent(sequence + 3, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "delete-confirm-actions");

        // The Keep button comes first, so it takes the narrower 1fr grid column and Delete takes
        // the 1.25fr column.
        builder.OpenComponent<MudButton>(2);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        // Creating the callback with this as receiver makes the component re-render after the
        // handler runs.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Keep));
        builder.AddAttribute(5, "ChildContent", new RenderFragment(content => content.AddContent(0, "Keep jobsheet")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Filled);
        builder.AddComponentParameter(8, "Color", Color.Error);
        // DeleteForeverIcon is SVG markup passed as the button's StartIcon.
        builder.AddComponentParameter(9, "StartIcon", DeleteForeverIcon);
        builder.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
        builder.AddAttribute(11, "ChildContent", new RenderFragment(content => content.AddContent(0, "Delete permanently")));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
