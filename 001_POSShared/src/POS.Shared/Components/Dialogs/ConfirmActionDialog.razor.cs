/*
 * Shows a modal dialog that is either a plain confirmation with an icon, title and message, or an
 * invoice summary for completing a sale that can also record a partial payment. BuildRenderTree
 * gives MudDialog two fragments: one for the content, which switches on IsBillingConfirmation, and
 * one for the action buttons. Two fields hold the settlement state: _paidNow and
 * _remainderDisposition. OnInitialized seeds them, the numeric field and the remainder buttons
 * change them, and the render methods, the confirm button's disabled state and Confirm all read
 * them. Confirm closes the dialog with either true or a BillingSettlementChoice, and Cancel
 * cancels it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class ConfirmActionDialog : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to each element opened through OpenScoped and written into the
    /// inline markup strings, so that styles keyed to this attribute also reach hand-built
    /// elements.
    /// </summary>
    private const string Scope = "b-70wf5ml2ok";

    /// <summary>
    /// SVG path markup passed as MudIcon or MudButton StartIcon content, like the other icon
    /// constants and the Icon default.
    /// </summary>
    private const string BargainIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"m21.41 11.58-9-9C12.05 2.22 11.55 2 11 2H4c-1.1 0-2 .9-2 2v7c0 .55.22 1.05.59 1.42l9 9c.36.36.86.58 1.41.58.55 0 1.05-.22 1.41-.59l7-7c.37-.36.59-.86.59-1.41 0-.55-.23-1.06-.59-1.42zM5.5 7C4.67 7 4 6.33 4 5.5S4.67 4 5.5 4 7 4.67 7 5.5 6.33 7 5.5 7z\"/>";

    private const string OutstandingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/><path d=\"M12.5 7H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>";

    private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";

    private const string NoteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>";

    [CascadingParameter]
    private IMudDialogInstance? MudDialog { get; set; }

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    [Parameter]
    public string Title { get; set; } = "Confirm action";

    [Parameter]
    public string Message { get; set; } = "Are you sure?";

    [Parameter]
    public string ConfirmText { get; set; } = "Confirm";

    [Parameter]
    public string CancelText { get; set; } = "Cancel";

    [Parameter]
    public string Icon { get; set; } = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";

    [Parameter]
    public Color IconColor { get; set; } = Color.Warning;

    [Parameter]
    public Color ConfirmColor { get; set; } = Color.Primary;

    [Parameter]
    public bool IsBillingConfirmation { get; set; }

    [Parameter]
    public int LineCount { get; set; }

    [Parameter]
    public decimal TotalUnits { get; set; }

    [Parameter]
    public decimal GrandTotal { get; set; }

    [Parameter]
    public decimal BalanceAmount { get; set; }

    [Parameter]
    public string PaymentMethod { get; set; } = string.Empty;

    [Parameter]
    public string BalanceCaption { get; set; } = "Balance due";

    [Parameter]
    public bool AllowCustomSettlement { get; set; }

    [Parameter]
    public decimal DefaultPaidAmount { get; set; }

    [Parameter]
    public string DefaultRemainderDisposition { get; set; } = "Outstanding";

    /// <summary>
    /// Amount the customer pays now, kept within 0 to GrandTotal by OnInitialized and
    /// PaidNowChanged.
    /// </summary>
    private decimal _paidNow;
    /// <summary>
    /// Either "Bargain", "Outstanding" or empty, where empty means no choice has been made yet.
    /// </summary>
    private string _remainderDisposition = string.Empty;
    /// <summary>
    /// Part of the total left unpaid, never negative; with GrandTotal 100 and _paidNow 60 it is 40.
    /// </summary>
    private decimal SettlementRemainder => Math.Max(0m, GrandTotal - _paidNow);
    private bool HasRemainderChoice => _remainderDisposition is "Bargain" or "Outstanding";
    /// <summary>
    /// Blocks confirmation only when custom settlement is on, more than 0.01 is left unpaid and no
    /// choice has been made. For example, 40 left and no choice gives true, while 0.01 left gives
    /// false.
    /// </summary>
    private bool RequiresRemainderChoice => AllowCustomSettlement && SettlementRemainder > 0.01m && !HasRemainderChoice;

    /// <summary>
    /// OnInitialized runs once per instance, so later changes to DefaultPaidAmount or
    /// DefaultRemainderDisposition do not reset the state.
    /// </summary>
    protected override void OnInitialized()
    {
        // With GrandTotal 100 and DefaultPaidAmount 150, _paidNow becomes 100. GrandTotal must not
        // be negative, because Math.Clamp throws when its minimum is above its maximum.
        _paidNow = Math.Clamp(DefaultPaidAmount, 0m, GrandTotal);
        // An unrecognized default disposition becomes empty, so the user has to pick one if a
        // remainder exists.
        _remainderDisposition = DefaultRemainderDisposition is "Bargain" or "Outstanding"
            ? DefaultRemainderDisposition
            : string.Empty;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddComponentParameter(2, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses three sequence numbers: sequence for the element, sequence + 1 for the class and
    /// sequence + 2 for the scope attribute. That is why each caller's next number is at least
    /// three higher, and the class number is reserved even when unused so sequences stay stable.
    /// </summary>
    private static void OpenScoped(RenderTreeBuilder b, int sequence, string tag, string? cssClass = null)
    {
        b.OpenElement(sequence, tag);
        if (cssClass is not null)
        {
            b.AddAttribute(sequence + 1, "class", cssClass);
        }
        b.AddAttribute(sequence + 2, Scope);
    }

    /// <summary>
    /// In billing mode only the invoice summary is shown; otherwise an icon sits in a row beside
    /// the title and message.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder b)
    {
        if (IsBillingConfirmation)
        {
            BuildBillingSummary(b);
            return;
        }

        b.OpenComponent<MudStack>(300);
        b.AddComponentParameter(301, "Spacing", 2);
        b.AddComponentParameter(302, "ChildContent", (RenderFragment)(outer =>
        {
            outer.OpenComponent<MudStack>(0);
            outer.AddComponentParameter(1, "Row", true);
            outer.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            outer.AddComponentParameter(3, "Spacing", 2);
            outer.AddComponentParameter(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudIcon>(0);
                row.AddComponentParameter(1, "Icon", Icon);
                row.AddComponentParameter(2, "Color", IconColor);
                row.CloseComponent();
                row.AddMarkupContent(3, "\n");
                // Takes sequences 4 to 6, so the next component starts at 7.
                OpenScoped(row, 4, "div");
                row.OpenComponent<MudText>(7);
                row.AddComponentParameter(8, "Typo", Typo.h6);
                row.AddComponentParameter(9, "ChildContent", (RenderFragment)(t => t.AddContent(0, Title)));
                row.CloseComponent();
                row.AddMarkupContent(10, "\n");
                row.OpenComponent<MudText>(11);
                row.AddComponentParameter(12, "Typo", Typo.body2);
                row.AddComponentParameter(13, "Color", Color.Secondary);
                row.AddComponentParameter(14, "ChildContent", (RenderFragment)(t => t.AddContent(0, Message)));
                row.CloseComponent();
                row.CloseElement();
            }));
            outer.CloseComponent();
        }));
        b.CloseComponent();
    }

    private void BuildBillingSummary(RenderTreeBuilder b)
    {
        OpenScoped(b, 0, "section", "billing-confirm-shell");

        OpenScoped(b, 10, "div", "billing-confirm-hero");
        OpenScoped(b, 13, "div", "billing-confirm-icon");
        b.OpenComponent<MudIcon>(16);
        b.AddComponentParameter(17, "Icon", Icon);
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(18, "\n");
        OpenScoped(b, 19, "div");
        // Markup content bypasses OpenScoped, so the scope attribute is written directly into the
        // string.
        b.AddMarkupContent(22, $"<span class=\"billing-confirm-eyebrow\" {Scope}>GaldaNo checkout</span>\n");
        OpenScoped(b, 23, "h2");
        b.AddContent(26, Title);
        b.CloseElement();
        b.AddMarkupContent(27, "\n");
        b.AddMarkupContent(28, $"<p {Scope}>Review the invoice before completing this sale.</p>");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(29, "\n");

        // The numbers in this method fall in separate ranges: 0 to 72 for the header and facts,
        // 100 to 176 for the settlement block and 200 to 206 for the note. Inserting the optional
        // settlement block therefore reuses no sequence number.
        OpenScoped(b, 30, "div", "billing-confirm-total");
        b.AddMarkupContent(33, $"<span {Scope}>Invoice total</span>\n");
        OpenScoped(b, 34, "strong");
        b.AddContent(37, CurrencyDisplay.Format(GrandTotal));
        b.CloseElement();
        b.AddMarkupContent(38, "\n");
        OpenScoped(b, 39, "small");
        // Renders as, for example, "3 line(s) · 5 item(s)". TotalUnits is a decimal and prints in
        // its own text form.
        b.AddContent(42, LineCount);
        b.AddMarkupContent(43, " line(s) · ");
        b.AddContent(44, TotalUnits);
        b.AddContent(45, " item(s)");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(46, "\n");

        OpenScoped(b, 50, "div", "billing-confirm-facts");
        OpenScoped(b, 53, "div");
        b.AddMarkupContent(56, $"<span {Scope}>Payment</span>");
        OpenScoped(b, 57, "strong");
        b.AddContent(60, PaymentMethod);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(61, "\n");
        OpenScoped(b, 62, "div");
        OpenScoped(b, 65, "span");
        b.AddContent(68, BalanceCaption);
        b.CloseElement();
        OpenScoped(b, 69, "strong");
        b.AddContent(72, CurrencyDisplay.Format(BalanceAmount));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        // The payment field and the remainder choice appear only when the caller allows custom
        // settlement.
        if (AllowCustomSettlement)
        {
            BuildSettlement(b);
        }

        OpenScoped(b, 200, "div", "billing-confirm-note");
        b.OpenComponent<MudIcon>(203);
        b.AddComponentParameter(204, "Icon", NoteIcon);
        b.AddComponentParameter(205, "Size", Size.Small);
        b.CloseComponent();
        b.AddMarkupContent(206, $"<span {Scope}>Invoice numbering, stock and payment entries will be committed together.</span>");
        b.CloseElement();

        b.CloseElement();
    }

    private void BuildSettlement(RenderTreeBuilder b)
    {
        OpenScoped(b, 100, "div", "billing-custom-settlement");
        // Value and ValueChanged are wired by hand, so edits arrive in PaidNowChanged instead of
        // being written straight to the field.
        b.OpenComponent<MudNumericField<decimal>>(103);
        b.AddComponentParameter(104, "Value", _paidNow);
        b.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<decimal>(this, PaidNowChanged));
        b.AddComponentParameter(106, "Label", "Customer pays now");
        b.AddComponentParameter(107, "Min", 0m);
        b.AddComponentParameter(108, "Max", GrandTotal);
        b.AddComponentParameter(109, "Variant", Variant.Outlined);
        b.AddComponentParameter(110, "Adornment", Adornment.Start);
        b.AddComponentParameter(111, "AdornmentText", CurrencyDisplay.Current.CurrencySymbol);
        b.CloseComponent();

        // The 0.01 threshold absorbs sub-cent leftovers. A remainder of 0.01 or less shows no
        // choice and later reports "Paid".
        if (SettlementRemainder > 0.01m)
        {
            OpenScoped(b, 112, "div", "billing-remainder-choice");
            OpenScoped(b, 115, "span");
            b.AddContent(118, "How should the remaining ");
            b.AddContent(119, CurrencyDisplay.Format(SettlementRemainder));
            b.AddContent(120, " be handled?");
            b.CloseElement();
            b.AddMarkupContent(121, "\n");
            OpenScoped(b, 122, "div");
            // Each button uses six sequences from its start: 125 to 130 here and 132 to 137 below,
            // with the separator at 131 between them.
            BuildRemainderButton(b, 125, "Bargain", Color.Warning, BargainIcon, "Bargain discount");
            b.AddMarkupContent(131, "\n");
            BuildRemainderButton(b, 132, "Outstanding", Color.Primary, OutstandingIcon, "Borrow / outstanding");
            b.CloseElement();
            b.CloseElement();

            // The preview shows how the total splits. For example, 60 paid now plus 40 as a
            // bargain discount or as a customer receivable.
            if (HasRemainderChoice)
            {
                OpenScoped(b, 140, "div", "billing-settlement-preview");
                OpenScoped(b, 143, "span");
                b.AddMarkupContent(146, $"<small {Scope}>Paid now</small>");
                OpenScoped(b, 147, "strong");
                b.AddContent(150, CurrencyDisplay.Format(_paidNow));
                b.CloseElement();
                b.CloseElement();
                OpenScoped(b, 151, "span");
                OpenScoped(b, 154, "small");
                b.AddContent(157, _remainderDisposition == "Bargain" ? "Bargain discount" : "Customer receivable");
                b.CloseElement();
                OpenScoped(b, 158, "strong");
                b.AddContent(161, CurrencyDisplay.Format(SettlementRemainder));
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                OpenScoped(b, 170, "div", "billing-settlement-required");
                b.OpenComponent<MudIcon>(173);
                b.AddComponentParameter(174, "Icon", InfoIcon);
                b.AddComponentParameter(175, "Size", Size.Small);
                b.CloseComponent();
                b.AddMarkupContent(176, $"<span {Scope}>Select how to handle the remaining amount before continuing.</span>");
                b.CloseElement();
            }
        }

        b.CloseElement();
    }

    private void BuildRemainderButton(RenderTreeBuilder b, int sequence, string disposition, Color color, string icon, string text)
    {
        b.OpenComponent<MudButton>(sequence);
        // The selected disposition is drawn filled and the other outlined.
        b.AddComponentParameter(sequence + 1, "Variant", _remainderDisposition == disposition ? Variant.Filled : Variant.Outlined);
        b.AddComponentParameter(sequence + 2, "Color", color);
        b.AddComponentParameter(sequence + 3, "StartIcon", icon);
        // The callback targets this component, so after a click the component re-renders. The
        // button styles, the preview and the confirm button's disabled state then update.
        b.AddComponentParameter(sequence + 4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _remainderDisposition = disposition; }));
        b.AddComponentParameter(sequence + 5, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
        b.CloseComponent();
    }

    private void BuildDialogActions(RenderTreeBuilder b)
    {
        b.OpenComponent<MudButton>(0);
        b.AddComponentParameter(1, "Variant", Variant.Text);
        b.AddComponentParameter(2, "Class", "billing-confirm-cancel");
        b.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddComponentParameter(4, "ChildContent", (RenderFragment)(c => c.AddContent(0, CancelText)));
        b.CloseComponent();
        b.AddMarkupContent(5, "\n");
        b.OpenComponent<MudButton>(6);
        b.AddComponentParameter(7, "Variant", Variant.Filled);
        b.AddComponentParameter(8, "Color", ConfirmColor);
        b.AddComponentParameter(9, "Class", "billing-confirm-submit");
        // A start icon is shown only in billing mode; the plain dialog passes null.
        b.AddComponentParameter(10, "StartIcon", IsBillingConfirmation ? Icon : null);
        // Disabling the button mirrors the guard in Confirm, so a remainder without a chosen
        // disposition cannot be submitted.
        b.AddComponentParameter(11, "Disabled", RequiresRemainderChoice);
        b.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        b.AddComponentParameter(13, "ChildContent", (RenderFragment)(c => c.AddContent(0, ConfirmText)));
        b.CloseComponent();
    }

    /// <summary>
    /// Clamping keeps _paidNow within 0 to GrandTotal whatever value the field sends, so a typed
    /// 120 on a total of 100 is stored as 100.
    /// </summary>
    private void PaidNowChanged(decimal value) => _paidNow = Math.Clamp(value, 0m, GrandTotal);

    private void Confirm()
    {
        // This repeats the disabled-button check in case the handler is reached anyway.
        if (RequiresRemainderChoice) return;

        // Without custom settlement the caller receives just true. Otherwise it receives the
        // split. For example, with 100 total, 60 paid and "Outstanding" chosen, the result is
        // AmountPaid 60, RemainderDisposition "Outstanding", BargainAmount 0 and OutstandingAmount
        // 40. The two amounts follow the selected disposition.
        object result = AllowCustomSettlement
            ? new Dtos.BillingSettlementChoice
            {
                AmountPaid = _paidNow,
                RemainderDisposition = SettlementRemainder <= 0.01m ? "Paid" : _remainderDisposition,
                BargainAmount = _remainderDisposition == "Bargain" ? SettlementRemainder : 0m,
                OutstandingAmount = _remainderDisposition == "Outstanding" ? SettlementRemainder : 0m
            }
            : true;
        // If no dialog instance was cascaded, nothing is closed and no result is delivered.
        MudDialog?.Close(DialogResult.Ok(result));
    }

    /// <summary>
    /// Cancel returns a cancelled result, which tells the caller the user backed out rather than
    /// confirmed.
    /// </summary>
    private void Cancel() => MudDialog?.Cancel();
}
