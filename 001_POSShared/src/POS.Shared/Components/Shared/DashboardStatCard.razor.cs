/*
 * Renders a dashboard statistic card with MudBlazor: a paper surface holds a horizontal stack,
 * with Title, Value and Subtitle as three text lines on the left and a large filled avatar on the
 * right tinted by Color and holding the Icon. Every parameter is read directly while rendering,
 * and the component keeps no other state. When the parent changes any parameter, the card simply
 * re-renders with the new values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace POS.Shared.Components.Shared;

public class DashboardStatCard : ComponentBase
{
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string Value { get; set; } = string.Empty;
    [Parameter] public string Subtitle { get; set; } = string.Empty;
    /// <summary>
    /// Default icon markup, passed unchanged to MudIcon as SVG path content; a parent may supply
    /// any other path markup string instead.
    /// </summary>
    [Parameter] public string Icon { get; set; } = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zM9 17H7v-5h2v5zm4 0h-2v-3h2v3zm0-5h-2v-2h2v2zm4 5h-2V7h2v10z\"/>";
    /// <summary>
    /// Affects only the avatar; the three text lines use fixed classes and ignore this value.
    /// </summary>
    [Parameter] public Color Color { get; set; } = Color.Primary;

    /// <summary>
    /// The numeric arguments are Blazor sequence numbers. The renderer's diff matches old and new
    /// frames by them, so each must stay fixed and unique to its position in this method. Add new
    /// numbers rather than renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudPaper>(0);
        __builder.AddComponentParameter(1, "Class", (object)"stat-card pa-4");
        // MudPaper's content is given as a nested RenderFragment with its own builder parameter.
        // The same pattern repeats one level down for the stack, the text lines and the avatar.
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenComponent<MudStack>(3);
            // Row true lays the children out side by side, and SpaceBetween pushes the text block
            // to the left edge and the avatar to the right edge.
            __builder2.AddComponentParameter(4, "Row", (object)RuntimeHelpers.TypeCheck<bool>(true));
            __builder2.AddComponentParameter(5, "AlignItems", (object)RuntimeHelpers.TypeCheck<AlignItems?>(AlignItems.Center));
            __builder2.AddComponentParameter(6, "Justify", (object)RuntimeHelpers.TypeCheck<Justify?>(Justify.SpaceBetween));
            __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((__builder3) => {
                // This div groups the three text lines, so the stack treats them as a single child
                // placed opposite the avatar.
                __builder3.OpenElement(8, "div");
                __builder3.OpenComponent<MudText>(9);
                __builder3.AddComponentParameter(10, "Typo", (object)RuntimeHelpers.TypeCheck<Typo>(Typo.caption));
                __builder3.AddComponentParameter(11, "Class", (object)"text-uppercase mud-secondary-text");
                __builder3.AddAttribute(12, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddContent(13, Title);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(14, "\n            ");
                __builder3.OpenComponent<MudText>(15);
                __builder3.AddComponentParameter(16, "Typo", (object)RuntimeHelpers.TypeCheck<Typo>(Typo.h5));
                __builder3.AddComponentParameter(17, "Class", (object)"fw-bold mt-1");
                __builder3.AddAttribute(18, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddContent(19, Value);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(20, "\n            ");
                __builder3.OpenComponent<MudText>(21);
                __builder3.AddComponentParameter(22, "Typo", (object)RuntimeHelpers.TypeCheck<Typo>(Typo.body2));
                __builder3.AddComponentParameter(23, "Class", (object)"mud-secondary-text mt-1");
                __builder3.AddAttribute(24, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.AddContent(25, Subtitle);
                }));
                __builder3.CloseComponent();
                __builder3.CloseElement();
                __builder3.AddMarkupContent(26, "\n        ");
                __builder3.OpenComponent<MudAvatar>(27);
                // The card's Color parameter reaches the avatar here, while Variant Filled and
                // Size Large are fixed.
                __builder3.AddComponentParameter(28, "Color", (object)RuntimeHelpers.TypeCheck<Color>(Color));
                __builder3.AddComponentParameter(29, "Variant", (object)RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
                __builder3.AddComponentParameter(30, "Size", (object)RuntimeHelpers.TypeCheck<Size>(Size.Large));
                __builder3.AddAttribute(31, "ChildContent", (RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<MudIcon>(32);
                    __builder4.AddComponentParameter(33, "Icon", (object)RuntimeHelpers.TypeCheck<string>(Icon));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
