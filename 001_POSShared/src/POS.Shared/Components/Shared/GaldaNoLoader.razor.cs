/*
 * Branded loading indicator marked as a polite, busy status region for assistive technology. It
 * shows a decorative animated mark and a wordmark image. Below them come the Message text and,
 * when set, the Detail line, followed by a decorative progress bar. Compact adds a compact class
 * to the root for an alternate style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace POS.Shared.Components.Shared;

public class GaldaNoLoader : ComponentBase
{
    /// <summary>
    /// Bare attribute that ties these elements to the component's scoped styles; the static markup
    /// strings carry it inline as well.
    /// </summary>
    private const string ScopeAttribute = "b-tye4f2lvik";

    [Parameter]
    public bool Compact { get; set; }

    [Parameter]
    public string Message { get; set; } = "Preparing your workspace...";

    [Parameter]
    public string Detail { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dorbenor-loader " + (Compact ? "compact" : string.Empty));
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "aria-busy", "true");
        builder.AddAttribute(5, ScopeAttribute);
        // The mark is hidden from screen readers and its image has an empty alt, so only the text
        // content is announced.
        builder.AddMarkupContent(6, "<div class=\"dorbenor-loader-mark\" aria-hidden=\"true\" b-tye4f2lvik><span class=\"dorbenor-loader-orbit orbit-one\" b-tye4f2lvik></span>\n        <span class=\"dorbenor-loader-orbit orbit-two\" b-tye4f2lvik></span>\n        <span class=\"dorbenor-loader-glow\" b-tye4f2lvik></span>\n        <img src=\"/_content/POS.Shared/branding/galdano-icon.svg?v=hybrid-loader-20260725\" alt b-tye4f2lvik></div>\n    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "dorbenor-loader-copy");
        builder.AddAttribute(9, ScopeAttribute);
        builder.AddMarkupContent(10, "<img src=\"/_content/POS.Shared/branding/galdano-wordmark-dark.svg?v=hybrid-loader-20260725\" alt=\"GaldaNo\" b-tye4f2lvik>\n        ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, ScopeAttribute);
        builder.AddContent(13, Message);
        builder.CloseElement();

        // Detail renders only when it has non-whitespace text, so the empty default leaves out the
        // small element.
        if (!string.IsNullOrWhiteSpace(Detail))
        {
            builder.OpenElement(14, "small");
            builder.AddAttribute(15, ScopeAttribute);
            builder.AddContent(16, Detail);
            builder.CloseElement();
        }

        builder.AddMarkupContent(17, "<div class=\"dorbenor-loader-progress\" aria-hidden=\"true\" b-tye4f2lvik><i b-tye4f2lvik></i></div>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
