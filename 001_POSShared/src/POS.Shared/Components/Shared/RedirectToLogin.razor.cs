/*
 * Sends the user to the login page on initialization, passing the current path and query as an
 * escaped returnUrl. Because the history entry is replaced, Back skips this page; the component
 * itself renders nothing.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Shared;

public class RedirectToLogin : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    protected override void OnInitialized()
    {
        var targetPath = Uri.EscapeDataString(new Uri(Navigation.Uri).PathAndQuery);
        Navigation.NavigateTo($"/login?returnUrl={targetPath}", forceLoad: false, replace: true);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}
