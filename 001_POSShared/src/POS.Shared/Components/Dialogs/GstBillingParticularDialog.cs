/*
 * Shows a MudBlazor dialog for entering a billing particular (a product record with description,
 * code, HSN/SAC, unit, rates and GST details). It builds its render tree in C# with
 * RenderTreeBuilder. On initialization it fetches units of measure from the products API and keeps
 * the active ones, sorted by name, for the unit dropdown. BuildRenderTree passes title, form and
 * action fragments to MudDialog, and each form field writes its changes straight back to Model
 * through a ValueChanged callback. Save validates the captured form and closes the dialog with
 * Model as the result; Cancel cancels the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class GstBillingParticularDialog : ComponentBase
{
    /// <summary>
    /// Inner SVG markup passed to MudIcon as its Icon parameter in the title fragment.
    /// </summary>
    private const string TitleIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M17,19.22H5V7h7V5H5C3.9,5,3,5.9,3,7v12c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2v-7h-2V19.22z\"/><path d=\"M19,2h-2v3h-3c0.01,0.01,0,2,0,2h3v2.99c0.01,0.01,2,0,2,0V7h3V5h-3V2z\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"9\"/><polygon points=\"7,12 7,14 15,14 15,12 12,12\"/><rect height=\"2\" width=\"8\" x=\"7\" y=\"15\"/></g></g>";

    /// <summary>
    /// Emitted as raw markup after the dialog in BuildRenderTree; the rules style the
    /// particular-title block built in RenderTitle.
    /// </summary>
    private const string TitleStyles = "<style>\n    .particular-title { display:flex; align-items:center; gap:12px; }\n    .particular-title > .mud-icon-root { color:#6d28d9; }\n    .particular-title strong, .particular-title span { display:block; }\n    .particular-title span { margin-top:2px; color:#718096; font-size:11px; }\n</style>";

    /// <summary>
    /// Cascaded in by the MudBlazor dialog host; SubmitAsync and Cancel use it to close the dialog.
    /// </summary>
    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Field edits are assigned directly to this object, so they land on it as the user types,
    /// before Save is pressed, and stay on it after Cancel.
    /// </summary>
    [Parameter] public ProductUpsertDto Model { get; set; } = null!;

    [Inject] private ProductsApiClient ProductsApiClient { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture in RenderForm during rendering, so it exists by the time the
    /// Save button can call SubmitAsync.
    /// </summary>
    private MudForm _form = null!;
    /// <summary>
    /// Stays null if the API returns no data, and the unit select then renders no options.
    /// </summary>
    private List<ProductUomDto>? _uoms;
    /// <summary>
    /// Percentages offered in the GST rate select, shown with the "0.##" format, so 0.25m appears
    /// as "0.25%" and 12m as "12%".
    /// </summary>
    private static readonly decimal[] GstRates = [0m, 0.1m, 0.25m, 1m, 1.5m, 3m, 5m, 6m, 7.5m, 12m, 18m, 28m];

    protected override async Task OnInitializedAsync()
    {
        var result = await ProductsApiClient.GetUomsAsync();
        // A null Data makes the lifted comparison false, so _uoms stays null; when every unit is
        // inactive, the filter leaves an empty list instead.
        if (result.Data?.Count > 0)
        {
            _uoms = result.Data.Where(uom => uom.IsActive).OrderBy(uom => uom.Name).ToList();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals, so Blazor's diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "TitleContent", (RenderFragment)RenderTitle);
        builder.AddComponentParameter(2, "DialogContent", (RenderFragment)RenderForm);
        builder.AddComponentParameter(3, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
        builder.AddMarkupContent(4, TitleStyles);
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "particular-title");
        builder.OpenComponent<MudIcon>(2);
        builder.AddComponentParameter(3, "Icon", TitleIcon);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "<div><strong>Save new particular</strong><span>Reusable HSN, UOM, rate and GST details</span></div>");
        builder.CloseElement();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudForm>(0);
        builder.AddComponentParameter(1, "Model", Model);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudGrid>(0);
            grid.AddComponentParameter(1, "Spacing", 2);
            grid.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderFields);
            grid.CloseComponent();
        }));
        // Saves the rendered MudForm instance so SubmitAsync can validate it.
        builder.AddComponentReferenceCapture(3, form => _form = (MudForm)form);
        builder.CloseComponent();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        // Every item is full width (xs 12) on narrow screens; the sm widths 8+4, 4+4+4, 4+4+4 and
        // 6+6 each fill one 12-column row.
        AddItem(builder, 0, 8, TextField("Particular / service description", true, Model.Name, value => Model.Name = value));
        AddItem(builder, 1, 4, TextField("Item code (optional)", false, Model.ProductCode, value => Model.ProductCode = value));
        AddItem(builder, 2, 4, TextField("HSN / SAC", true, Model.HsnCode, value => Model.HsnCode = value));
        // The option value is the unit code, so Model.Uom stores the code while the label shows
        // "Name (Code)".
        AddItem(builder, 3, 4, SelectField("Unit of measure", true, Model.Uom, value => Model.Uom = value, items =>
        {
            foreach (var uom in _uoms ?? [])
            {
                AddSelectItem(items, 0, uom.Code, $"{uom.Name} ({uom.Code})");
            }
        }));
        // The minimum of 0.01 stops the default rate from going to zero or below; no maximum is
        // set.
        AddItem(builder, 4, 4, NumericField("Default rate", true, 0.01m, null, Model.SellingPrice, value => Model.SellingPrice = value));
        AddItem(builder, 5, 4, SelectField("GST treatment", false, Model.GstType, value => Model.GstType = value, items =>
        {
            AddSelectItem(items, 0, "CGST + SGST", "CGST + SGST");
            AddSelectItem(items, 1, "IGST", "IGST");
            AddSelectItem(items, 2, "Exempt", "Exempt");
            AddSelectItem(items, 3, "Nil Rated", "Nil rated");
            AddSelectItem(items, 4, "Non GST", "Non-GST");
        }));
        // The generic type is inferred as decimal from the rates, so the selected option assigns
        // one of the GstRates values to TaxRate.
        AddItem(builder, 6, 4, SelectField("GST rate", false, Model.TaxRate, value => Model.TaxRate = value, items =>
        {
            foreach (var rate in GstRates)
            {
                AddSelectItem(items, 0, rate, rate.ToString("0.##") + "%");
            }
        }));
        // Cess is bounded to 0–100, the only field here with a maximum.
        AddItem(builder, 7, 4, NumericField("Cess % (optional)", false, 0m, 100m, Model.CessRate, value => Model.CessRate = value));
        AddItem(builder, 8, 6, NumericField("Cost rate (optional)", false, 0m, null, Model.PurchasePrice, value => Model.PurchasePrice = value));
        AddItem(builder, 9, 6, CheckBoxField("Active and available for billing", Model.IsActive, value => Model.IsActive = value));
    }

    /// <summary>
    /// The region gives each call its own sequence scope, so the inner 0–3 numbers don't clash
    /// between items and the outer sequence tells items apart.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, int sm, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", sm);
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each field helper returns a fragment that captures the value passed in; RenderFields runs
    /// again on every render, so the shown value follows Model. Required is set only when true,
    /// otherwise MudBlazor's default applies.
    /// </summary>
    private RenderFragment TextField(string label, bool required, string value, Action<string> setValue) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(2, "Required", true);
        }
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// Max is set only when given, so the default and cost rates have no upper bound.
    /// </summary>
    private RenderFragment NumericField(string label, bool required, decimal min, decimal? max, decimal value, Action<decimal> setValue) => builder =>
    {
        builder.OpenComponent<MudNumericField<decimal>>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(2, "Required", true);
        }
        builder.AddComponentParameter(3, "Min", min);
        if (max.HasValue)
        {
            builder.AddComponentParameter(4, "Max", max.Value);
        }
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Margin", Margin.Dense);
        builder.AddComponentParameter(7, "Value", value);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<decimal>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// The option list is passed in as the items fragment and becomes the select's child content.
    /// </summary>
    private RenderFragment SelectField<T>(string label, bool required, T value, Action<T> setValue, RenderFragment items) => builder =>
    {
        builder.OpenComponent<MudSelect<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(2, "Required", true);
        }
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Margin", Margin.Dense);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.AddComponentParameter(7, "ChildContent", items);
        builder.CloseComponent();
    };

    /// <summary>
    /// Loop callers pass the same sequence for every option; the region keeps each option's inner
    /// sequence numbers separate.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, int sequence, T value, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private RenderFragment CheckBoxField(string label, bool value, Action<bool> setValue) => builder =>
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
    };

    /// <summary>
    /// Cancel is wrapped as an Action, and Save as a Func&lt;Task&gt; so the callback awaits the
    /// async validation before returning.
    /// </summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Cancel)));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", Icons.Material.Filled.Save);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SubmitAsync)));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save particular")));
        builder.CloseComponent();
    }

    private async Task SubmitAsync()
    {
        // Validation runs the form's field rules, including Required; if it fails, the dialog
        // stays open with the errors shown.
        await _form.ValidateAsync();
        if (!_form.IsValid) return;
        // The result carries the same Model reference the dialog was given, holding every edit.
        MudDialog.Close(DialogResult.Ok(Model));
    }

    /// <summary>
    /// Ends the dialog as cancelled; edits already written to Model are not undone.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();
}
