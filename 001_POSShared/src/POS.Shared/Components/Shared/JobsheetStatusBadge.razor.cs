/*
 * Renders a status pill whose class combines a fixed base class, the tone that
 * JobsheetStatusTheme.Tone picks for Status, and "large" when Large is set, followed by an icon
 * hidden from screen readers and the status text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using POS.Shared.Helpers;
namespace POS.Shared.Components.Shared;
public class JobsheetStatusBadge : ComponentBase
{
    [Parameter, EditorRequired] public string Status { get; set; } = string.Empty;
    [Parameter] public bool Large { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"jobsheet-status-badge {JobsheetStatusTheme.Tone(Status)} {(Large ? "large" : string.Empty)}");
        builder.AddMarkupContent(2, "<i aria-hidden=\"true\"></i>");
        builder.OpenElement(3, "span");
        builder.AddContent(4, Status);
        builder.CloseElement();
        builder.CloseElement();
    }
}
