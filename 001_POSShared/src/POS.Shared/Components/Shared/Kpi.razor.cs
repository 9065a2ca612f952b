/*
 * Renders one finance figure card: an icon span, a bold label with help text beneath it, and Value
 * shown with two decimals after a rupee sign, followed by the card's own style block. Setting
 * Highlight adds a class to which the style block gives a tinted background and border.
 */
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Shared;

public class Kpi : ComponentBase
{
    /// <summary>
    /// Placed as the text content of a span with the material-icons class, so this value is an icon
    /// name rather than markup.
    /// </summary>
    [Parameter] public string Icon { get; set; } = "payments";
    [Parameter] public string Label { get; set; } = string.Empty;
    [Parameter] public decimal Value { get; set; }
    [Parameter] public string Help { get; set; } = string.Empty;
    [Parameter] public bool Highlight { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "article");
        // When Highlight is false, concatenating null leaves 'finance-kpi ' with a trailing space,
        // which does not affect class matching.
        __builder.AddAttribute(1, "class", "finance-kpi " + (Highlight ? "highlight" : null));
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "material-icons");
        __builder.AddContent(4, Icon);
        __builder.CloseElement();
        __builder.OpenElement(5, "div");
        __builder.OpenElement(6, "b");
        __builder.AddContent(7, Label);
        __builder.CloseElement();
        __builder.OpenElement(8, "small");
        __builder.AddContent(9, Help);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(10, "strong");
        __builder.AddMarkupContent(11, "₹ ");
        // N2 follows the current culture; for example, 98765.4 shows as 98,765.40 where digits are
        // grouped with commas.
        __builder.AddContent(12, Value.ToString("N2"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\n");
        __builder.AddMarkupContent(14, "<style>.finance-kpi{display:flex;align-items:center;gap:11px;padding:17px;border:1px solid #dbe8e1;border-radius:17px;background:#fff}.finance-kpi>span{display:grid;place-items:center;width:42px;height:42px;border-radius:12px;background:#e5f6ed;color:#087a51}.finance-kpi div{display:grid;flex:1;color:#53675d}.finance-kpi small{color:#839087}.finance-kpi strong{font-size:19px;white-space:nowrap}.finance-kpi.highlight{background:#e9f8f1;border-color:#bfe6d3}</style>");
    }
}
