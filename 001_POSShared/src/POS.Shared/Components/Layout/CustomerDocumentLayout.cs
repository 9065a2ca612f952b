/*
 * Passes the routed page body straight through, with no theme, providers or surrounding markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace POS.Shared.Components.Layout;

public class CustomerDocumentLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Body);
    }
}
