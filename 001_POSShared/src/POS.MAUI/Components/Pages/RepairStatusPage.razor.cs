/*
 * Publicly reachable page that sets the browser title and renders a CustomerDocumentView for a
 * repair, passing the GUID from the route as its token.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;

namespace POS.Shared.Components.Pages;

/// <summary>
/// No sign-in is required, and the guid constraint means only paths with a valid GUID segment reach
/// this page.
/// </summary>
[AllowAnonymous]
[Route("/repair-status/{PublicToken:guid}")]
[Layout(typeof(CustomerDocumentLayout))]
public class RepairStatusPage : ComponentBase
{
    [Parameter]
    public Guid PublicToken { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment title = titleBuilder => titleBuilder.AddContent(2, "Repair details | Galdano");

        // Sequence numbers are fixed literals so Blazor's diffing matches the same frames on every
        // render.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", title);
        builder.CloseComponent();

        builder.AddMarkupContent(3, "\r\n");

        builder.OpenComponent<CustomerDocumentView>(4);
        builder.AddComponentParameter(5, "Kind", "repair");
        builder.AddComponentParameter(6, "Token", PublicToken);
        builder.CloseComponent();
    }
}
