/*
 * Shows a modal dialog where a user sets a product's HSN or SAC code and GST treatment, then saves
 * that mapping through the inventory API. The fields start from the passed product and are edited
 * through two-way bindings on private fields that the render tree reads back on every render.
 * Picking an approved tax rule copies that rule's GST type and rates into the same fields and
 * locks them. A successful save closes the dialog with a true result; a failed one keeps it open
 * and shows the error.
 */
#pragma warning disable CS8618
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class GstHsnSacMappingDialog : ComponentBase
{
    /// <summary>
    /// Comes from the surrounding MudBlazor dialog host, and both Close and Cancel go through it,
    /// so the component only works when it is opened as a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private InventoryApiClient InventoryApiClient { get; set; } = default!;
    [Parameter] public ProductDto Product { get; set; } = new();
    /// <summary>
    /// The rule picker lists only active entries, but ApplyRule searches the whole list by id.
    /// </summary>
    [Parameter] public List<TaxRuleDto> TaxRules { get; set; } = [];
    /// <summary>
    /// These starting values are replaced in OnInitialized, except _error, which stays empty until
    /// a save fails.
    /// </summary>
    private string _classification = "Goods", _hsnCode = "", _gstType = "CGST + SGST", _error = "";
    private decimal _taxRate, _cessRate;
    /// <summary>
    /// Zero means manual treatment; any positive id disables the GST type and both rate inputs.
    /// </summary>
    private int _taxRuleId;
    /// <summary>
    /// True while the API call is pending; it disables both action buttons and changes the Save
    /// caption.
    /// </summary>
    private bool _saving;

    protected override void OnInitialized()
    {
        // A null HSN code becomes an empty string, so the Trim in SaveAsync and the blank check on
        // the Save button never see null.
        _hsnCode = Product.HsnCode ?? "";
        // A blank or whitespace GST type falls back to the first option in the treatment list, so
        // the select always has a matching item.
        _gstType = string.IsNullOrWhiteSpace(Product.GstType) ? "CGST + SGST" : Product.GstType;
        _taxRate = Product.TaxRate;
        _cessRate = Product.CessRate;
        // Stock-tracked products start as goods and untracked ones as services. The choice drives
        // the code field's label and the highlighted switch button.
        _classification = Product.TrackStock ? "Goods" : "Service";
    }

    /// <summary>
    /// Bound as the rule select's change handler, so it receives the chosen item's id.
    /// </summary>
    private void ApplyRule(int id)
    {
        // The id is stored before the lookup, so choosing "Manual GST treatment" (0) still clears
        // the lock and re-enables the manual inputs.
        _taxRuleId = id;
        var r = TaxRules.FirstOrDefault(x => x.Id == id);
        // No rule has id 0, so picking manual returns here and leaves the last copied values in
        // place for the user to edit. FirstOrDefault takes the first match if ids repeat.
        if (r == null) return;
        // For example, a rule with GstPercent 18 and CessPercent 0 sets _taxRate to 18 and
        // _cessRate to 0 and overwrites the treatment with the rule's GstType.
        _gstType = r.GstType; _taxRate = r.GstPercent; _cessRate = r.CessPercent;
    }

    private async Task SaveAsync()
    {
        // Clearing the error first hides the previous alert while the retry runs.
        _saving = true; _error = "";
        var result = await InventoryApiClient.MapTaxAsync(new InventoryTaxMappingDto
        { ProductId = Product.Id, HsnCode = _hsnCode.Trim(), GstType = _gstType, TaxRate = _taxRate, CessRate = _cessRate });
        _saving = false;
        // The dialog stays open on failure and falls back to a generic message when the API gives
        // none.
        if (!result.IsSuccess) { _error = result.ErrorMessage ?? "Unable to save GST mapping."; return; }
        // The caller receives Ok(true) only after a successful save. Cancel yields a cancelled
        // result instead.
        MudDialog.Close(DialogResult.Ok(true));
    }

    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// The "0.##" format drops trailing zeros. GstPercent 18.00 with CessPercent 12.50 gives "Name
    /// · 18% + cess 12.5%", and a zero cess leaves off the whole cess suffix.
    /// </summary>
    private static string RuleLabel(TaxRuleDto x) => $"{x.Name} · {x.GstPercent:0.##}%{(x.CessPercent > 0 ? $" + cess {x.CessPercent:0.##}%" : "")}";

    /// <summary>
    /// Builds the dialog with content and action slots, followed by a style block. Each sequence
    /// number is tied to a fixed spot in this method so Blazor can diff successive renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudDialog>(0);
        __builder.AddComponentParameter(1, "Class", "hsn-map-dialog");
        __builder.AddAttribute(2, "DialogContent", 
            (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(3, "header");
                __builder2.AddAttribute(4, "class", "map-head");
                __builder2.OpenElement(5, "span");
                __builder2.OpenComponent<MudIcon>(6);
                __builder2.AddComponentParameter(7, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16.54,11L13,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L16.54,11z M11,7H2v2h9V7z M21,13.41L19.59,12L17,14.59 L14.41,12L13,13.41L15.59,16L13,18.59L14.41,20L17,17.41L19.59,20L21,18.59L18.41,16L21,13.41z M11,15H2v2h9V15z\"/></g>");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.OpenElement(8, "div");
                __builder2.AddMarkupContent(9, "<small>GST PARTICULAR MAPPING</small>");
                __builder2.OpenElement(10, "h2");
                __builder2.AddContent(11, Product.Name);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(12, "<p>Map the classification and approved tax treatment without leaving billing.</p>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(13, "\r\n        ");
                __builder2.OpenElement(14, "div");
                __builder2.AddAttribute(15, "class", "classification-switch");
                __builder2.OpenElement(16, "button");
                // A null attribute value is left out of the markup, so only the selected
                // classification button carries the "active" class.
                __builder2.AddAttribute(17, "class", _classification == "Goods" ? "active" : null);
                // A callback created with this component as receiver re-renders it after the
                // handler runs, which moves the highlight and relabels the code field.
                __builder2.AddAttribute(18, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { _classification = "Goods"; }));
                __builder2.AddMarkupContent(19, "<strong>Goods · HSN</strong>");
                __builder2.AddMarkupContent(20, "<span>Products, parts and materials</span>");
                __builder2.CloseElement();
                __builder2.OpenElement(21, "button");
                __builder2.AddAttribute(22, "class", _classification == "Service" ? "active" : null);
                __builder2.AddAttribute(23, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => { _classification = "Service"; }));
                __builder2.AddMarkupContent(24, "<strong>Service · SAC</strong>");
                __builder2.AddMarkupContent(25, "<span>Repair, labour and other services</span>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(26, "\r\n        ");
                __builder2.OpenComponent<MudTextField<string>>(27);
                // Switching classification only changes the label here; the same _hsnCode value is
                // kept for both kinds of code.
                __builder2.AddComponentParameter(28, "Label", _classification == "Service" ? "SAC code" : "HSN code");
                __builder2.AddComponentParameter(29, "Placeholder", "Enter the applicable classification code");
                __builder2.AddComponentParameter(30, "Required", true);
                // Counter and MaxLength together show the typed length out of 8 and stop input
                // beyond 8 characters.
                __builder2.AddComponentParameter(31, "Counter", (int?)8);
                __builder2.AddComponentParameter(32, "MaxLength", 8);
                // Immediate updates _hsnCode on each keystroke rather than on blur, so the Save
                // button's enabled state follows the text while the user types.
                __builder2.AddComponentParameter(33, "Immediate", true);
                __builder2.AddComponentParameter(34, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(35, "HelperText", "Confirm the code with the business accountant or GST adviser.");
                __builder2.AddComponentParameter(36, "Value", _hsnCode);
                // Two-way binding: the field's current text is written back into _hsnCode.
                __builder2.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<System.String>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _hsnCode = __value, _hsnCode)));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(38, "\r\n        ");
                __builder2.OpenComponent<MudSelect<int>>(39);
                __builder2.AddComponentParameter(40, "Value", _taxRuleId);
                // Selecting an item calls ApplyRule instead of a plain setter, so the rule's rates
                // are copied in the same step.
                __builder2.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<int>(this, ApplyRule));
                __builder2.AddComponentParameter(42, "Label", "Approved GST rule");
                __builder2.AddComponentParameter(43, "Variant", Variant.Outlined);
                __builder2.AddAttribute(44, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudSelectItem<int>>(45);
                    // Id 0 is the manual entry, matching the initial _taxRuleId so the select
                    // shows it on open.
                    __builder3.AddComponentParameter(46, "Value", 0);
                    __builder3.AddAttribute(47, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(48, "Manual GST treatment")));
                    __builder3.CloseComponent();
                    // Every rule item reuses the same sequence numbers on each loop pass, as
                    // Blazor expects for repeated content from one source location.
                    foreach (TaxRuleDto rule in TaxRules.Where(x => x.IsActive))
                    {
                        __builder3.OpenComponent<MudSelectItem<int>>(49);
                        __builder3.AddComponentParameter(50, "Value", rule.Id);
                        __builder3.AddAttribute(51, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(52, RuleLabel(rule))));
                        __builder3.CloseComponent();
                    }
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(53, "\r\n        ");
                __builder2.OpenElement(54, "div");
                __builder2.AddAttribute(55, "class", "tax-fields");
                __builder2.OpenComponent<MudSelect<string>>(56);
                __builder2.AddComponentParameter(57, "Label", "GST treatment");
                __builder2.AddComponentParameter(58, "Variant", Variant.Outlined);
                // Locked whenever a rule is selected, so the saved treatment matches the rule's
                // copied values.
                __builder2.AddComponentParameter(59, "Disabled", _taxRuleId > 0);
                __builder2.AddComponentParameter(60, "Value", _gstType);
                __builder2.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _gstType = __value, _gstType)));
                __builder2.AddAttribute(62, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudSelectItem<string>>(63);
                    // Each item's value must equal the strings set in OnInitialized and ApplyRule
                    // for the select to show the current treatment.
                    __builder3.AddComponentParameter(64, "Value", "CGST + SGST");
                    __builder3.AddAttribute(65, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(66, "CGST + SGST")));
                    __builder3.CloseComponent();
                    __builder3.OpenComponent<MudSelectItem<string>>(67);
                    __builder3.AddComponentParameter(68, "Value", "IGST");
                    __builder3.AddAttribute(69, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(70, "IGST")));
                    __builder3.CloseComponent();
                    __builder3.OpenComponent<MudSelectItem<string>>(71);
                    __builder3.AddComponentParameter(72, "Value", "Exempt");
                    __builder3.AddAttribute(73, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(74, "Exempt")));
                    __builder3.CloseComponent();
                    __builder3.OpenComponent<MudSelectItem<string>>(75);
                    __builder3.AddComponentParameter(76, "Value", "Nil Rated");
                    __builder3.AddAttribute(77, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(78, "Nil rated")));
                    __builder3.CloseComponent();
                    __builder3.OpenComponent<MudSelectItem<string>>(79);
                    __builder3.AddComponentParameter(80, "Value", "Non GST");
                    __builder3.AddAttribute(81, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(82, "Non-GST")));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.OpenComponent<MudNumericField<decimal>>(83);
                __builder2.AddComponentParameter(84, "Label", "GST %");
                // The numeric field keeps the GST rate between 0 and 100. The cess field below
                // uses the same range.
                __builder2.AddComponentParameter(85, "Min", 0m);
                __builder2.AddComponentParameter(86, "Max", 100m);
                __builder2.AddComponentParameter(87, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(88, "Disabled", _taxRuleId > 0);
                __builder2.AddComponentParameter(89, "Value", _taxRate);
                __builder2.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _taxRate = __value, _taxRate)));
                __builder2.CloseComponent();
                __builder2.OpenComponent<MudNumericField<decimal>>(91);
                __builder2.AddComponentParameter(92, "Label", "Cess %");
                __builder2.AddComponentParameter(93, "Min", 0m);
                __builder2.AddComponentParameter(94, "Max", 100m);
                __builder2.AddComponentParameter(95, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(96, "Disabled", _taxRuleId > 0);
                __builder2.AddComponentParameter(97, "Value", _cessRate);
                __builder2.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<decimal>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _cessRate = __value, _cessRate)));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                // The alert appears only after SaveAsync has stored a non-blank error, and it
                // disappears on the next save attempt.
                if (!string.IsNullOrWhiteSpace(_error))
                {
                    __builder2.OpenComponent<MudAlert>(99);
                    __builder2.AddComponentParameter(100, "Severity", Severity.Error);
                    __builder2.AddComponentParameter(101, "Dense", true);
                    __builder2.AddAttribute(102, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(103, _error)));
                    __builder2.CloseComponent();
                }
            }
        ));
        __builder.AddAttribute(104, "DialogActions", 
            (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(105);
                __builder2.AddComponentParameter(106, "Variant", Variant.Text);
                __builder2.AddComponentParameter(107, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel));
                // Cancel is blocked during a save, so the dialog cannot close while the API call
                // is still pending.
                __builder2.AddComponentParameter(108, "Disabled", _saving);
                __builder2.AddAttribute(109, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(110, "Cancel")));
                __builder2.CloseComponent();
                __builder2.OpenComponent<MudButton>(111);
                __builder2.AddComponentParameter(112, "Variant", Variant.Filled);
                __builder2.AddComponentParameter(113, "Color", Color.Primary);
                __builder2.AddComponentParameter(114, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                __builder2.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveAsync));
                // Save needs a non-blank code. A code of only spaces counts as blank here,
                // matching what Trim would send.
                __builder2.AddComponentParameter(116, "Disabled", _saving || string.IsNullOrWhiteSpace(_hsnCode));
                __builder2.AddAttribute(117, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(118, _saving ? "Saving mapping…" : "Save HSN/SAC mapping")));
                __builder2.CloseComponent();
            }
        ));
        __builder.CloseComponent();
        // The style block is emitted next to the dialog rather than inside it. Its selectors are
        // scoped by the "hsn-map-dialog" class set on the dialog and by the header, switch and
        // tax-field classes.
        __builder.AddMarkupContent(119, "\r\n\r\n");
        // Below 600px width, both the classification switch and the tax fields collapse to a
        // single column.
        __builder.AddMarkupContent(120, "<style>.hsn-map-dialog .mud-dialog-content{display:grid;gap:15px;padding:22px 24px 10px}.map-head{display:flex;gap:12px}.map-head>span{display:grid;place-items:center;width:48px;height:48px;border-radius:14px;background:linear-gradient(145deg,#1f4736,#087b52);color:#fff}.map-head small{color:#687b91;font-size:10px;font-weight:900;letter-spacing:.08em}.map-head h2{margin:1px 0;color:#182338;font-size:20px}.map-head p{margin:0;color:#728095;font-size:12px}.classification-switch{display:grid;grid-template-columns:1fr 1fr;gap:8px}.classification-switch button{display:grid;gap:2px;padding:12px;border:1px solid #dbe3e8;border-radius:13px;background:#fff;color:#405065;text-align:left}.classification-switch button.active{border-color:#72b79b;background:#eefaf5;color:#0b6848;box-shadow:inset 4px 0 #15835c}.classification-switch span{font-size:10px;color:#7b8798}.tax-fields{display:grid;grid-template-columns:1.25fr .75fr .75fr;gap:9px}.hsn-map-dialog .mud-dialog-actions{padding:12px 24px 20px}@media(max-width:600px){.classification-switch,.tax-fields{grid-template-columns:1fr}}</style>");
    }
}
