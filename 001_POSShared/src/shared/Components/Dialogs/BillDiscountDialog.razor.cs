/*
 * Renders a point-of-sale bill discount dialog by hand with RenderTreeBuilder, offering a fixed
 * amount, a percentage, or a server-quoted coupon, and closes with the chosen discount. On start
 * it loads the outlet's coupon list and, if the dialog opens in coupon mode with a code, quotes
 * that code at once. The mode, entered value, coupon code and last quote are private state. The
 * mode buttons, input handlers and quote calls change that state, and the summary and Apply button
 * read it back through PreviewDiscount. Apply returns a BillDiscountSelectionDto to the caller,
 * and Cancel returns a cancelled dialog result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class BillDiscountDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Parameter] public decimal SubTotal { get; set; }
    [Parameter] public int OutletId { get; set; }
    [Parameter] public int? CustomerId { get; set; }
    [Parameter] public string CustomerPhone { get; set; } = "";
    [Parameter] public List<CouponRedemptionItemDto> Items { get; set; } = [];
    [Parameter] public bool CanApplyManual { get; set; } = true;
    [Parameter] public decimal InitialValue { get; set; }
    [Parameter] public string InitialMode { get; set; } = "Amount";
    [Parameter] public string InitialCouponCode { get; set; } = "";

    /// <summary>
    /// Modes are compared as exact, case-sensitive strings. Any value other than "Coupon" or
    /// "Percent", including an unexpected InitialMode, is treated as a fixed amount by
    /// PreviewDiscount and the input labels.
    /// </summary>
    private string _mode = "Amount";
    private decimal _value;
    private string _couponCode = "";
    private string _error = "";
    /// <summary>
    /// Set during both coupon quote calls. While it is true, the Redeem and Apply buttons are
    /// disabled and Redeem shows its checking label.
    /// </summary>
    private bool _checking;
    /// <summary>
    /// Holds the last successful server quote. PreviewDiscount reads it only in coupon mode.
    /// </summary>
    private DiscountCouponDto? _quote;
    private List<DiscountCouponDto> _coupons = [];
    /// <summary>
    /// The discount is capped at the subtotal and rounded to two places with decimal's default
    /// banker's rounding. With SubTotal 500: Percent 12.5 gives 500*12.5/100 = 62.50, Percent 150
    /// is clamped to 100 and gives 500, Amount 600 is capped to 500, and Amount -20 becomes 0. In
    /// coupon mode with no quote the result is 0, and a quoted 700 is capped to 500.
    /// </summary>
    private decimal PreviewDiscount => Math.Round(Math.Min(SubTotal, _mode == "Coupon" ? _quote?.QuotedDiscount ?? 0 : _mode == "Percent" ? SubTotal * Math.Clamp(_value, 0, 100) / 100 : Math.Max(0, _value)), 2);

    private const string AmountIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M13.66,7C13.1,5.82,11.9,5,10.5,5L6,5V3h12v2l-3.26,0c0.48,0.58,0.84,1.26,1.05,2L18,7v2l-2.02,0c-0.25,2.8-2.61,5-5.48,5 H9.77l6.73,7h-2.77L7,14v-2h3.5c1.76,0,3.22-1.3,3.46-3L6,9V7L13.66,7z\"/></g></g>";
    private const string PercentIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><g><path d=\"M7.5,11C9.43,11,11,9.43,11,7.5S9.43,4,7.5,4S4,5.57,4,7.5S5.57,11,7.5,11z M7.5,6C8.33,6,9,6.67,9,7.5S8.33,9,7.5,9 S6,8.33,6,7.5S6.67,6,7.5,6z\"/></g></g><g><rect height=\"2\" transform=\"matrix(0.7071 -0.7071 0.7071 0.7071 -4.9706 12)\" width=\"20.63\" x=\"1.69\" y=\"11\"/></g><g><g><path d=\"M16.5,13c-1.93,0-3.5,1.57-3.5,3.5s1.57,3.5,3.5,3.5s3.5-1.57,3.5-3.5S18.43,13,16.5,13z M16.5,18 c-0.83,0-1.5-0.67-1.5-1.5s0.67-1.5,1.5-1.5s1.5,0.67,1.5,1.5S17.33,18,16.5,18z\"/></g></g></g></g>";
    private const string CouponIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><g><path d=\"M22,10V6c0-1.11-0.9-2-2-2H4C2.9,4,2.01,4.89,2.01,6v4C3.11,10,4,10.9,4,12s-0.89,2-2,2v4c0,1.1,0.9,2,2,2h16 c1.1,0,2-0.9,2-2v-4c-1.1,0-2-0.9-2-2S20.9,10,22,10z M13,17.5h-2v-2h2V17.5z M13,13h-2v-2h2V13z M13,8.5h-2v-2h2V8.5z\"/></g></g></g>";
    private const string BestOfferIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9l1.25-2.75L23 5l-2.75-1.25L19 1l-1.25 2.75L15 5l2.75 1.25L19 9zm-7.5.5L9 4 6.5 9.5 1 12l5.5 2.5L9 20l2.5-5.5L17 12l-5.5-2.5zM19 15l-1.25 2.75L15 19l2.75 1.25L19 23l1.25-2.75L23 19l-2.75-1.25L19 15z\"/>";
    private const string ApplyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";

    private const string Styles = "<style>\r\n    .offer-dialog .mud-dialog-content{padding:18px 20px 8px}.offer-head span,.offer-summary span,.offer-label{color:#687995;font-size:12px;font-weight:800;letter-spacing:.06em}.offer-head h2{margin:2px 0;font-size:23px;color:#172238}.offer-head p{margin:0;color:#71809a}.offer-summary{display:grid;grid-template-columns:repeat(3,1fr);gap:9px;margin:15px 0}.offer-summary>div{display:grid;gap:6px;padding:14px;border:1px solid #e1e7ef;border-radius:16px;background:#f8fafc}.offer-summary .after{background:linear-gradient(135deg,#f2fbf8,#e8faf5);border-color:#c9e8dd}.offer-summary strong{font-size:20px;color:#172238}.offer-modes{display:grid;grid-template-columns:repeat(3,1fr);gap:9px;margin-bottom:15px}.offer-modes button{display:flex;align-items:center;justify-content:center;gap:8px;min-height:50px;border:1px solid #dfe4eb;border-radius:15px;background:#fff;color:#344158;font-weight:800}.offer-modes button.active{border-color:#54ad9f;background:#edfbf7;color:#08776a;box-shadow:inset 4px 0 #369d91}.coupon-entry{display:grid;grid-template-columns:1fr auto;gap:8px}.best-offer{display:flex;align-items:center;gap:7px;margin:10px 0;padding:8px 0;border:0;background:none;color:#60349a;font-weight:800;cursor:pointer}.coupon-list{display:grid;gap:6px;max-height:150px;overflow:auto}.coupon-list button{display:grid;text-align:left;padding:9px;border:1px solid #e1e5eb;border-radius:10px;background:#fff}.coupon-list button.selected{border-color:#0b7958;background:#eefaf5}.coupon-list span,.offer-help{color:#748197;font-size:11px}.offer-warning{margin-top:12px;padding:11px;border-radius:12px;background:#fff0f2;color:#c51f46;font-weight:700}.offer-dialog .mud-dialog-actions{padding:12px 20px 18px}@media(max-width:600px){.offer-summary,.offer-modes{grid-template-columns:1fr}.coupon-entry{grid-template-columns:1fr}}\r\n</style>";

    /// <summary>
    /// The sequence numbers are assigned by hand and must stay constant for each source position so
    /// Blazor's diff can match frames across renders. The two fragments and the outer tree use
    /// separate number ranges, and new frames need unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "offer-dialog");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(98, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
        // The style block is emitted as a sibling after the dialog component, not inside it. It
        // still styles the dialog through the offer-dialog class set above.
        builder.AddMarkupContent(118, Styles);
    }

    /// <summary>
    /// Rebuilt on every render, so the summary and the input section follow the current mode, value
    /// and quote. The Amount and Percent buttons appear only when CanApplyManual is true, and
    /// Coupon is always offered.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(3, "<div class=\"offer-head\"><div><span>OFFER</span><h2>Bill discount</h2><p>Apply amount, percent, or coupon redemption.</p></div></div>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "offer-summary");
        builder.OpenElement(6, "div");
        builder.AddMarkupContent(7, "<span>Bill subtotal</span>");
        builder.OpenElement(8, "strong");
        builder.AddContent(9, Money(SubTotal));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddMarkupContent(12, "<span>Discount</span>");
        builder.OpenElement(13, "strong");
        builder.AddContent(14, Money(PreviewDiscount));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "after");
        builder.AddMarkupContent(18, "<span>After discount</span>");
        builder.OpenElement(19, "strong");
        // The floor at zero keeps the shown total from going negative, although PreviewDiscount
        // already never exceeds SubTotal.
        builder.AddContent(20, Money(Math.Max(0, SubTotal - PreviewDiscount)));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "offer-modes");
        if (CanApplyManual)
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", ModeClass("Amount"));
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMode("Amount")));
            builder.OpenComponent<MudIcon>(27);
            builder.AddComponentParameter(28, "Icon", AmountIcon);
            builder.CloseComponent();
            builder.AddContent(29, "Amount");
            builder.CloseElement();

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", ModeClass("Percent"));
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMode("Percent")));
            builder.OpenComponent<MudIcon>(34);
            builder.AddComponentParameter(35, "Icon", PercentIcon);
            builder.CloseComponent();
            builder.AddContent(36, "Percent");
            builder.CloseElement();
        }
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "class", ModeClass("Coupon"));
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMode("Coupon")));
        builder.OpenComponent<MudIcon>(40);
        builder.AddComponentParameter(41, "Icon", CouponIcon);
        builder.CloseComponent();
        builder.AddContent(42, "Coupon");
        builder.CloseElement();
        builder.CloseElement();

        if (_mode == "Coupon")
        {
            builder.AddMarkupContent(43, "<label class=\"offer-label\">Coupon code</label>");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "coupon-entry");
            builder.OpenComponent<MudTextField<string>>(46);
            builder.AddComponentParameter(47, "Placeholder", "Enter or scan coupon code");
            builder.AddComponentParameter(48, "Immediate", true);
            builder.AddComponentParameter(49, "Variant", Variant.Outlined);
            builder.AddComponentParameter(50, "Margin", Margin.Dense);
            builder.AddComponentParameter(51, "Value", _couponCode);
            builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _couponCode = value));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(53);
            builder.AddComponentParameter(54, "Variant", Variant.Filled);
            builder.AddComponentParameter(55, "Color", Color.Primary);
            builder.AddComponentParameter(56, "Disabled", _checking);
            builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, QuoteCouponAsync));
            builder.AddAttribute(58, "ChildContent", (RenderFragment)(content => content.AddContent(59, _checking ? "Checking…" : "Redeem")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "class", "best-offer");
            builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyBestOfferAsync));
            builder.OpenComponent<MudIcon>(64);
            builder.AddComponentParameter(65, "Icon", BestOfferIcon);
            builder.CloseComponent();
            builder.AddContent(66, " Apply best offer");
            builder.CloseElement();

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "coupon-list");
            // Only coupons flagged as currently redeemable are listed. Each iteration's lambda
            // captures its own coupon, so a click quotes that coupon's code.
            foreach (var coupon in _coupons.Where(x => x.IsCurrentlyRedeemable))
            {
                builder.OpenElement(70, "button");
                // The match is an exact, case-sensitive string comparison. A code typed in lower
                // case is highlighted only after a successful quote replaces it with the server's
                // code.
                builder.AddAttribute(71, "class", _couponCode == coupon.Code ? "selected" : null);
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCouponAsync(coupon.Code)));
                builder.OpenElement(73, "strong");
                builder.AddContent(74, coupon.Code);
                builder.CloseElement();
                builder.OpenElement(75, "span");
                builder.AddContent(76, coupon.Description);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(77, "label");
            builder.AddAttribute(78, "class", "offer-label");
            builder.AddContent(79, _mode == "Percent" ? "Discount percent" : "Discount amount");
            builder.CloseElement();
            // Min and Max bound the field's input: 0–100 in percent mode, and 0 to SubTotal in
            // amount mode. PreviewDiscount clamps again regardless.
            builder.OpenComponent<MudNumericField<decimal>>(81);
            builder.AddComponentParameter(82, "Min", 0m);
            builder.AddComponentParameter(83, "Max", _mode == "Percent" ? 100m : SubTotal);
            builder.AddComponentParameter(84, "Immediate", true);
            builder.AddComponentParameter(85, "Variant", Variant.Outlined);
            builder.AddComponentParameter(86, "Adornment", Adornment.End);
            builder.AddComponentParameter(87, "AdornmentText", _mode == "Percent" ? "%" : "₹");
            builder.AddComponentParameter(88, "Value", _value);
            // The same _value backs both manual modes, so switching modes keeps the number. For
            // example, 20 entered as an amount becomes 20% after switching to Percent.
            builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => _value = value));
            builder.CloseComponent();
            builder.OpenElement(91, "small");
            builder.AddAttribute(92, "class", "offer-help");
            builder.AddContent(93, _mode == "Percent" ? "Maximum discount is 100%." : "Maximum discount is " + Money(SubTotal) + ".");
            builder.CloseElement();
        }

        // The warning is shown whenever no customer is set. Apply and both coupon actions also
        // refuse to proceed in that case.
        if (CustomerId is null)
            builder.AddMarkupContent(94, "<div class=\"offer-warning\">Select or add a customer before applying an offer, discount, or coupon.</div>");

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "offer-warning");
            builder.AddContent(97, _error);
            builder.CloseElement();
        }
    }

    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(99);
        builder.AddComponentParameter(100, "Variant", Variant.Outlined);
        builder.AddComponentParameter(101, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
        builder.AddAttribute(102, "ChildContent", (RenderFragment)(content => content.AddContent(103, "Clear")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(104);
        builder.AddComponentParameter(105, "Variant", Variant.Outlined);
        builder.AddComponentParameter(106, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(107, "ChildContent", (RenderFragment)(content => content.AddContent(108, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(109);
        builder.AddComponentParameter(110, "Variant", Variant.Filled);
        builder.AddComponentParameter(111, "Color", Color.Success);
        builder.AddComponentParameter(112, "StartIcon", ApplyIcon);
        // Apply is enabled only when a customer is set, the previewed discount is positive and no
        // quote is in progress. A coupon mode without a valid quote therefore cannot be applied.
        builder.AddComponentParameter(113, "Disabled", CustomerId is null || PreviewDiscount <= 0 || _checking);
        builder.AddComponentParameter(114, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(content => content.AddContent(116, "Apply")));
        builder.CloseComponent();
    }

    /// <summary>
    /// If manual discounts are not allowed, the initial mode is forced to Coupon whatever
    /// InitialMode says. The coupon list request passes true and the outlet id, and a null Data
    /// leaves the list empty. When the dialog starts in coupon mode with a pre-filled code, that
    /// code is quoted before first use so the summary shows its discount.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _mode = CanApplyManual ? InitialMode : "Coupon";
        _value = InitialValue;
        _couponCode = InitialCouponCode;
        var response = await OwnerAdminApiClient.GetDiscountCouponsAsync(true, OutletId);
        _coupons = response.Data ?? [];
        if (_mode == "Coupon" && !string.IsNullOrWhiteSpace(_couponCode)) await QuoteCouponAsync();
    }

    private string ModeClass(string mode) => _mode == mode ? "active" : "";
    /// <summary>
    /// Leaving coupon mode drops the quote, so returning to Coupon needs a new Redeem or selection
    /// before Apply is enabled. The coupon code text and _value are kept.
    /// </summary>
    private void SetMode(string mode) { _mode = mode; _error = ""; if (mode != "Coupon") _quote = null; }

    /// <summary>
    /// The code is trimmed and upper-cased before sending. For example, " save10 " is sent as
    /// "SAVE10". The bill's current subtotal, customer, outlet and the same Items list go with it.
    /// </summary>
    private CouponRedemptionQuoteDto Request(string code) => new()
    {
        Code = code.Trim().ToUpperInvariant(),
        OutletId = OutletId,
        CustomerId = CustomerId,
        CustomerPhone = CustomerPhone,
        SubTotal = SubTotal,
        Items = Items
    };

    /// <summary>
    /// Validation failures set an error and return before any call, leaving the existing quote
    /// untouched. Blazor re-renders after the handler's first await, so the checking state is
    /// visible while the request runs.
    /// </summary>
    private async Task QuoteCouponAsync()
    {
        if (CustomerId is null) { _error = "Select or add a customer before redeeming a coupon."; return; }
        if (string.IsNullOrWhiteSpace(_couponCode)) { _error = "Enter a coupon code."; return; }
        _checking = true; _error = "";
        var response = await OwnerAdminApiClient.QuoteCouponRedemptionAsync(Request(_couponCode));
        _checking = false;
        // A failed or empty response clears the quote, which drops the coupon preview to 0 and
        // disables Apply. The server's message is preferred over the fallback text.
        if (!response.IsSuccess || response.Data is null) { _quote = null; _error = response.ErrorMessage ?? "This coupon is not eligible for the current bill."; return; }
        _quote = response.Data;
        // Replacing the typed code with the returned one keeps the text field and list highlight
        // in line with what was actually quoted.
        _couponCode = response.Data.Code;
    }

    /// <summary>
    /// Used by the coupon list buttons: the clicked code is put in the field and quoted
    /// immediately, with the same customer and empty-code checks.
    /// </summary>
    private async Task SelectCouponAsync(string code) { _couponCode = code; await QuoteCouponAsync(); }

    /// <summary>
    /// Sends an empty code with the extra flag set to true and takes whatever coupon the server
    /// returns as the quote. Unlike QuoteCouponAsync, a failure here sets the error but leaves any
    /// earlier quote in place.
    /// </summary>
    private async Task ApplyBestOfferAsync()
    {
        if (CustomerId is null) { _error = "Select or add a customer before applying an offer."; return; }
        _checking = true; _error = "";
        var response = await OwnerAdminApiClient.QuoteCouponRedemptionAsync(Request(""), true);
        _checking = false;
        if (!response.IsSuccess || response.Data is null) { _error = response.ErrorMessage ?? "No eligible offer is available."; return; }
        _quote = response.Data; _couponCode = response.Data.Code;
    }

    /// <summary>
    /// The mode and the dialog stay as they are. Only the entered value, code, quote and error are
    /// reset, so the preview drops to 0.
    /// </summary>
    private void Clear() { _value = 0; _couponCode = ""; _quote = null; _error = ""; }
    private void Cancel() => MudDialog.Cancel();
    /// <summary>
    /// Value carries the quote's own Value in coupon mode and the raw entered number otherwise.
    /// DiscountAmount is always the capped, rounded preview. For example, Percent 150 on a 500 bill
    /// closes with Value 150 and DiscountAmount 500. The coupon code and name are empty outside
    /// coupon mode.
    /// </summary>
    private void Apply() => MudDialog.Close(DialogResult.Ok(new BillDiscountSelectionDto
    {
        Mode = _mode,
        Value = _mode == "Coupon" ? _quote?.Value ?? 0 : _value,
        DiscountAmount = PreviewDiscount,
        CouponCode = _mode == "Coupon" ? _quote?.Code ?? "" : "",
        CouponName = _mode == "Coupon" ? _quote?.Name ?? "" : ""
    }));
    /// <summary>
    /// N2 follows the current culture's separators. Under a culture with comma grouping, 1234.5
    /// shows as "₹1,234.50".
    /// </summary>
    private static string Money(decimal value) => $"₹{value:N2}";
}
