/*
 * Shows a confirmation dialog that lists barcode print items, lets the user edit each sticker
 * quantity and hands the list back to the caller. The markup is written directly into the render
 * tree. The content fragment draws summary counts and one row per item. The actions fragment
 * totals the quantities to label and enable the confirm button. Quantity edits are written
 * straight onto the item objects, so the list returned on confirm carries them.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Models;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public class BarcodePrintReviewDialog : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element, including those inside raw markup strings, so
    /// that isolated stylesheet rules keyed on this attribute match; any new element needs it too.
    /// </summary>
    private const string Scope = "b-c2ocaotifm";

    /// <summary>
    /// SVG inner markup passed to MudIcon as its Icon parameter.
    /// </summary>
    private const string ReviewIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,3H4C2.9,3,2,3.9,2,5v14c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V5 C22,3.9,21.1,3,20,3z M10,17H5v-2h5V17z M10,13H5v-2h5V13z M10,9H5V7h5V9z M14.82,15L12,12.16l1.41-1.41l1.41,1.42L17.99,9 l1.42,1.42L14.82,15z\" fill-rule=\"evenodd\"/></g></g>";
    private const string InfoIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";
    private const string PrintIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
    [Parameter] public List<BarcodePrintReviewItem> Items { get; set; } = [];

    /// <summary>
    /// Fills the dialog's three slots (title, content, actions) with render fragments built by the
    /// methods below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "Class", "barcode-review-dialog");
        builder.AddAttribute(2, "TitleContent", new RenderFragment(BuildTitle));
        builder.AddAttribute(3, "DialogContent", new RenderFragment(BuildContent));
        builder.AddAttribute(4, "DialogActions", new RenderFragment(BuildActions));
        builder.CloseComponent();
    }

    private void BuildTitle(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "review-title");
        // An attribute with a name but no value renders as a bare attribute.
        builder.AddAttribute(2, Scope);
        builder.OpenComponent<MudIcon>(3);
        builder.AddComponentParameter(4, "Icon", ReviewIcon);
        builder.CloseComponent();
        // Raw markup is not diffed element by element, so the scope attribute has to be
        // interpolated into each tag by hand.
        builder.AddMarkupContent(5, $"<div {Scope}><strong {Scope}>Confirm barcode print run</strong><small {Scope}>Review every product and set the final sticker quantity.</small></div>");
        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "review-summary");
        builder.AddAttribute(2, Scope);
        // Example: quantities 3, 0 and 5 give Products 3, Total stickers 8 and Ready 2, since
        // Ready counts only quantities above zero.
        BuildSummaryCell(builder, 3, "Products", Items.Count);
        BuildSummaryCell(builder, 4, "Total stickers", Items.Sum(x => x.Quantity));
        BuildSummaryCell(builder, 5, "Ready", Items.Count(x => x.Quantity > 0));
        builder.CloseElement();

        builder.AddMarkupContent(6, $"<div class=\"review-list-head\" {Scope}><span {Scope}>Product</span><span {Scope}>Barcode</span><span {Scope}>Price</span><span {Scope}>Sticker qty</span></div>");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "review-list");
        builder.AddAttribute(9, Scope);
        // Every row reuses sequence numbers 10 to 33 and has no key, so rows are matched to
        // earlier renders by position.
        foreach (var item in Items)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "review-row");
            builder.AddAttribute(12, Scope);

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, Scope);
            builder.OpenElement(15, "strong");
            builder.AddAttribute(16, Scope);
            builder.AddContent(17, item.LabelName);
            builder.CloseElement();
            builder.OpenElement(18, "small");
            builder.AddAttribute(19, Scope);
            builder.AddContent(20, item.ProductName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "code");
            builder.AddAttribute(22, Scope);
            builder.AddContent(23, item.Barcode);
            builder.CloseElement();

            builder.OpenElement(24, "strong");
            builder.AddAttribute(25, Scope);
            builder.AddContent(26, CurrencyDisplay.Format(item.SellingPrice));
            builder.CloseElement();

            builder.OpenComponent<MudNumericField<int>>(27);
            // The numeric field limits input to the range 0 to 9999.
            builder.AddComponentParameter(28, "Min", 0);
            builder.AddComponentParameter(29, "Max", 9999);
            builder.AddComponentParameter(30, "Variant", Variant.Outlined);
            builder.AddComponentParameter(31, "Margin", Margin.Dense);
            builder.AddComponentParameter(32, "Value", item.Quantity);
            // The lambda captures this row's item, so each field writes only to its own item.
            // Because the callback is created with this component as receiver, the component
            // re-renders afterwards, which refreshes the summary counts and the confirm button
            // total.
            builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int>(this, value => item.Quantity = value));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "review-note");
        builder.AddAttribute(36, Scope);
        builder.OpenComponent<MudIcon>(37);
        builder.AddComponentParameter(38, "Icon", InfoIcon);
        builder.CloseComponent();
        // The note says zero excludes a product, but the list itself is not filtered here;
        // zero-quantity items stay in the returned list.
        builder.AddContent(39, " Set quantity to zero to exclude a product from this print run.");
        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion gives each call its own sequence-number space, so the inner numbers 0 to 5 do not
    /// collide across the three cells, which share one parent.
    /// </summary>
    private static void BuildSummaryCell(RenderTreeBuilder builder, int sequence, string label, int value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, Scope);
        builder.AddMarkupContent(2, $"<span {Scope}>{label}</span>");
        builder.OpenElement(3, "strong");
        builder.AddAttribute(4, Scope);
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        // Recomputed on every render from the current quantities. Confirm is disabled at zero, for
        // example when every field is set to 0.
        var totalStickers = Items.Sum(x => x.Quantity);

        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Go back")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "StartIcon", PrintIcon);
        builder.AddComponentParameter(8, "Disabled", totalStickers <= 0);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, "Confirm & print ");
            content.AddContent(1, totalStickers);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closes the dialog as cancelled, with no result data.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Returns the same Items list, quantity edits included, as the dialog's OK result.
    /// </summary>
    private void Confirm() => MudDialog.Close(DialogResult.Ok(Items));
}
