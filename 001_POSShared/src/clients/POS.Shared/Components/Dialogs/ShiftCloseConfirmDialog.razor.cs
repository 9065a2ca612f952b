/*
 * Shows a read-only settlement summary and asks the user to confirm closing a shift. Outlet,
 * employee, shift number, opening cash, cash sales and total sales come from the `Shift` DTO.
 * Counted closing cash and the card, UPI and credit amounts arrive as separate parameters. The
 * variance between counted and expected cash decides whether a warning alert appears. The
 * component only reports the choice, returning Ok(true) on confirm or a cancellation. The caller
 * performs any actual closing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public class ShiftCloseConfirmDialog : ComponentBase
{
    /// <summary>
    /// SVG path markup, passed as the `Icon` of `MudIcon` and as the button's `StartIcon`, which
    /// render it inside an SVG element.
    /// </summary>
    private const string HeaderIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14.5 14.2l2.9 1.7-.8 1.3L13 15v-5h1.5v4.2zM22 14c0 4.41-3.59 8-8 8-2.02 0-3.86-.76-5.27-2H4c-1.15 0-2-.85-2-2V9c0-1.12.89-1.96 2-2v-.5C4 4.01 6.01 2 8.5 2c2.34 0 4.24 1.79 4.46 4.08.34-.05.69-.08 1.04-.08 4.41 0 8 3.59 8 8zM6 7h5v-.74C10.88 4.99 9.8 4 8.5 4 7.12 4 6 5.12 6 6.5V7zm14 7c0-3.31-2.69-6-6-6s-6 2.69-6 6 2.69 6 6 6 6-2.69 6-6z\"/>";
    private const string WarningIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";
    private const string LockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";

    /// <summary>
    /// A single style block emitted after the dialog. Every selector is scoped under the
    /// `shift-close-*` classes used in the render tree. Below 700px width, both grids fall back to
    /// two columns, and the last identity cell spans the full row.
    /// </summary>
    private const string Styles = "<style>\n    .shift-close-confirm { display:flex; flex-direction:column; gap:16px; color:#0f172a; }\n    .shift-close-confirm header { display:flex; gap:14px; align-items:center; padding:18px; border:1px solid #99f6e4; border-radius:18px; background:linear-gradient(135deg,#ecfdf5,#f8fafc); }\n    .shift-close-confirm header small { color:#0f766e; font-weight:800; letter-spacing:.08em; }\n    .shift-close-confirm h2 { margin:3px 0; font-size:1.45rem; }\n    .shift-close-confirm p { margin:0; color:#64748b; }\n    .shift-close-icon { display:grid; place-items:center; width:50px; height:50px; border-radius:15px; color:white; background:#0f766e; flex:0 0 auto; }\n    .shift-close-identity,.shift-close-grid { display:grid; grid-template-columns:repeat(3,minmax(0,1fr)); gap:10px; }\n    .shift-close-grid { grid-template-columns:repeat(4,minmax(0,1fr)); }\n    .shift-close-identity div,.shift-close-grid div { padding:12px; border:1px solid #e2e8f0; border-radius:14px; background:#f8fafc; min-width:0; }\n    .shift-close-identity span,.shift-close-grid span,.shift-close-total span { display:block; color:#64748b; font-size:.72rem; font-weight:800; text-transform:uppercase; }\n    .shift-close-identity strong { display:block; overflow:hidden; text-overflow:ellipsis; white-space:nowrap; }\n    .shift-close-total { padding:18px; border-radius:18px; color:white; background:linear-gradient(135deg,#065f46,#0f766e); }\n    .shift-close-total strong { display:block; margin:4px 0; font-size:2rem; }\n    .shift-close-total span,.shift-close-total small { color:#ccfbf1; }\n    .shift-close-warning { display:flex; gap:10px; align-items:center; padding:13px; border:1px solid #fecaca; border-radius:14px; color:#991b1b; background:#fef2f2; }\n    .shift-close-actions { display:flex; justify-content:flex-end; gap:10px; width:100%; }\n    @media (max-width:700px) { .shift-close-identity,.shift-close-grid { grid-template-columns:1fr 1fr; } .shift-close-identity div:last-child { grid-column:1/-1; } }\n</style>";

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    /// <summary>
    /// `EditorRequired` only produces a warning at build time when the parameter is omitted. The
    /// `new()` default means an omitted `Shift` renders the DTO's default values rather than
    /// failing on null.
    /// </summary>
    [Parameter, EditorRequired] public ShiftSummaryDto Shift { get; set; } = new();
    /// <summary>
    /// The counted drawer amount, supplied by the caller; it drives both the large total and
    /// `Variance`.
    /// </summary>
    [Parameter] public decimal ClosingCash { get; set; }
    [Parameter] public decimal CardAmount { get; set; }
    [Parameter] public decimal UpiAmount { get; set; }
    [Parameter] public decimal CreditAmount { get; set; }

    /// <summary>
    /// Positive when the drawer holds more than expected. For example, `ClosingCash` 1050 against
    /// `ExpectedCash` 1000 gives 50.00, and 980 gives -20.00.
    /// </summary>
    private decimal Variance => ClosingCash - Shift.ExpectedCash;
    /// <summary>
    /// Formats with the rupee sign and two decimals using the current culture's grouping, e.g.
    /// 12345.5 gives "₹12,345.50" under a culture that groups with commas. A negative amount places
    /// the minus sign after the symbol, e.g. "₹-20.00".
    /// </summary>
    private static string Money(decimal amount) => $"₹{amount:N2}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "section");
            content.AddAttribute(3, "class", "shift-close-confirm");

            content.OpenElement(4, "header");
            content.OpenElement(5, "span");
            content.AddAttribute(6, "class", "shift-close-icon");
            content.OpenComponent<MudIcon>(7);
            content.AddComponentParameter(8, "Icon", HeaderIcon);
            content.CloseComponent();
            content.CloseElement();
            // Static text, so inserting it as raw markup is harmless. Values that come from the
            // DTO go through `AddContent`, which HTML-encodes them.
            content.AddMarkupContent(9, "<div><small>VALDERIA · SECURE DAY CLOSE</small>\n                    <h2>Confirm shift closing</h2>\n                    <p>Review the final system settlement before permanently closing this shift.</p></div>");
            content.CloseElement();

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "shift-close-identity");
            content.OpenElement(12, "div");
            content.AddMarkupContent(13, "<span>Outlet</span>");
            content.OpenElement(14, "strong");
            // Outlet, employee and shift number come from `Shift` and are encoded as text. Long
            // values are truncated with an ellipsis by the identity style.
            content.AddContent(15, Shift.OutletName);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(16, "div");
            content.AddMarkupContent(17, "<span>Employee</span>");
            content.OpenElement(18, "strong");
            content.AddContent(19, Shift.OpenedByName);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(20, "div");
            content.AddMarkupContent(21, "<span>Shift</span>");
            content.OpenElement(22, "strong");
            content.AddContent(23, Shift.ShiftNumber);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "shift-close-total");
            content.AddMarkupContent(26, "<span>Final closing cash</span>\n                ");
            content.OpenElement(27, "strong");
            content.AddContent(28, Money(ClosingCash));
            content.CloseElement();
            content.OpenElement(29, "small");
            // The caption only lists the opening cash and the cash sales side by side. No sum is
            // computed here, so the large figure above remains the caller's `ClosingCash`.
            content.AddContent(30, "Opening ");
            content.AddContent(31, Money(Shift.OpeningCash));
            content.AddContent(32, " + cash earnings ");
            content.AddContent(33, Money(Shift.CashSales));
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(34, "div");
            content.AddAttribute(35, "class", "shift-close-grid");
            content.OpenElement(36, "div");
            content.AddMarkupContent(37, "<span>Total sales</span>");
            content.OpenElement(38, "strong");
            // Total sales is read from `Shift`, while the card, UPI and credit cells below show
            // the caller's parameters.
            content.AddContent(39, Money(Shift.TotalSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(40, "div");
            content.AddMarkupContent(41, "<span>Card</span>");
            content.OpenElement(42, "strong");
            content.AddContent(43, Money(CardAmount));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(44, "div");
            content.AddMarkupContent(45, "<span>UPI</span>");
            content.OpenElement(46, "strong");
            content.AddContent(47, Money(UpiAmount));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(48, "div");
            content.AddMarkupContent(49, "<span>Credit / Due</span>");
            content.OpenElement(50, "strong");
            content.AddContent(51, Money(CreditAmount));
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // The alert shows only when the difference is at least 0.01 in either direction. A
            // 0.004 gap hides it, while -0.01 shows it. Sequence numbers 52–59 stay fixed inside
            // the branch so diffing stays stable whether or not the branch renders.
            if (Math.Abs(Variance) >= 0.01m)
            {
                content.OpenComponent<MudAlert>(52);
                content.AddComponentParameter(53, "Severity", Severity.Warning);
                content.AddComponentParameter(54, "Variant", Variant.Outlined);
                content.AddAttribute(55, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddMarkupContent(56, "\n                    Cash difference: ");
                    alert.OpenElement(57, "strong");
                    alert.AddContent(58, Money(Variance));
                    alert.CloseElement();
                    alert.AddMarkupContent(59, ". Confirm only after checking the drawer.\n                ");
                }));
                content.CloseComponent();
            }

            content.OpenElement(60, "div");
            content.AddAttribute(61, "class", "shift-close-warning");
            content.OpenComponent<MudIcon>(62);
            content.AddComponentParameter(63, "Icon", WarningIcon);
            content.CloseComponent();
            // Shown on every render, independent of the variance alert.
            content.AddMarkupContent(64, "<span><strong>This action is final.</strong> Billing under this shift will stop and the settlement will be saved in shift history.</span>");
            content.CloseElement();

            content.CloseElement();
        }));
        builder.AddAttribute(65, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(66, "div");
            actions.AddAttribute(67, "class", "shift-close-actions");

            actions.OpenComponent<MudButton>(68);
            actions.AddComponentParameter(69, "Variant", Variant.Text);
            actions.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(71, "ChildContent", (RenderFragment)(label => label.AddContent(72, "Review Again")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(73);
            actions.AddComponentParameter(74, "Variant", Variant.Filled);
            actions.AddComponentParameter(75, "Color", Color.Error);
            // Takes the same kind of SVG path string as `MudIcon`.
            actions.AddComponentParameter(76, "StartIcon", LockIcon);
            actions.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            actions.AddAttribute(78, "ChildContent", (RenderFragment)(label => label.AddContent(79, "Confirm & Close Shift")));
            actions.CloseComponent();

            actions.CloseElement();
        }));
        builder.CloseComponent();
        // Added after the dialog component closes, so the style block becomes a sibling of the
        // dialog in this component's output and is re-emitted on each render.
        builder.AddMarkupContent(80, Styles);
    }

    /// <summary>
    /// Bound to "Review Again", which closes the dialog as cancelled so the caller can tell it
    /// apart from a confirmation.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();
    /// <summary>
    /// Returns Ok(true) as the only success value; no figures are passed back, since the caller
    /// already holds them.
    /// </summary>
    private void Confirm() => MudDialog.Close(DialogResult.Ok(true));
}
