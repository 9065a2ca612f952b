/*
 * Renders a busy notice only while Visible is true: a polite, aria-busy status region holding a
 * spinner, the Message text and a fixed warning not to resubmit. When Visible is false nothing is
 * emitted at all, so the notice leaves the DOM rather than being hidden.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace POS.Shared.Components.Shared;
public class CustomOrderBusy : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public string Message { get; set; } = "Saving changes…";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
            return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "order-busy");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "aria-busy", "true");
        builder.OpenElement(5, "div");
        builder.AddMarkupContent(6, "<span class=\"spinner\"></span>");
        builder.OpenElement(7, "strong");
        // Message goes through AddContent, so it is HTML-encoded, unlike the fixed markup
        // fragments around it.
        builder.AddContent(8, Message);
        builder.CloseElement();
        builder.AddMarkupContent(9, "<small>Please wait. Do not submit this action again.</small>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
