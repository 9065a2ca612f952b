/*
 * Wraps arbitrary child content in a titled finance section. A header holds an icon span, an h2
 * title and a help paragraph, and below it a body div renders ChildContent. The component keeps no
 * state. Every instance emits its own style block defining the bordered rounded card, the gradient
 * header and the padded body.
 */
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Shared;

public class Panel : ComponentBase
{
    [Parameter] public string Icon { get; set; } = "account_balance";
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string Help { get; set; } = string.Empty;
    /// <summary>
    /// Optional: when null, AddContent renders nothing, and the body div stays empty but keeps its
    /// padding.
    /// </summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "finance-panel");
        __builder.OpenElement(2, "header");
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "material-icons");
        // The icon is placed as text inside a material-icons span, so both the default and any
        // replacement must be icon names rather than markup.
        __builder.AddContent(5, Icon);
        __builder.CloseElement();
        __builder.OpenElement(6, "div");
        __builder.OpenElement(7, "h2");
        __builder.AddContent(8, Title);
        __builder.CloseElement();
        __builder.OpenElement(9, "p");
        __builder.AddContent(10, Help);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\n    ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "finance-panel-body");
        __builder.AddContent(14, ChildContent);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\n");
        __builder.AddMarkupContent(16, "<style>\n.finance-panel{border:1px solid #d8e8df;border-radius:20px;background:#fff;box-shadow:0 14px 34px #163b2710;overflow:hidden}.finance-panel>header{display:flex;align-items:center;gap:12px;padding:18px 20px;border-bottom:1px solid #e4eee8;background:linear-gradient(135deg,#fff,#f3fbf7)}.finance-panel>header>span{display:grid;place-items:center;width:42px;height:42px;border-radius:12px;background:#ddf5e9;color:#087b52}.finance-panel h2{font-size:18px;margin:0;color:#10271b}.finance-panel p{margin:2px 0 0;color:#718178;font-size:13px}.finance-panel-body{padding:18px}\n</style>");
    }
}
