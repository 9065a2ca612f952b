/*
 * Shows a loader while handling a route the user could not open. After the first render it reads
 * the authentication state. Signed-in users see the message change to 'Access denied.', and anyone
 * else is redirected to login with the current path and query as an escaped returnUrl.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.CompilerServices;

namespace POS.Shared.Components.Shared;

public class RouteAuthFallback : ComponentBase
{
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    private string _message = "Returning to sign in...";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "app-route-loader");
        __builder.OpenComponent<GaldaNoLoader>(2);
        __builder.AddComponentParameter(3, "Message", (object)RuntimeHelpers.TypeCheck<string>(_message));
        __builder.AddComponentParameter(4, "Detail", (object)RuntimeHelpers.TypeCheck<string>("Opening the secure sign-in screen"));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// This work runs after the first render so the loader is on screen before the authentication
    /// lookup. Later renders, including the one triggered after the message changes, return
    /// immediately.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        var state = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        if (state.User.Identity?.IsAuthenticated == true)
        {
            _message = "Access denied.";
            await InvokeAsync(StateHasChanged);
            return;
        }

        var targetPath = Uri.EscapeDataString(new Uri(Navigation.Uri).PathAndQuery);
        Navigation.NavigateTo($"/login?returnUrl={targetPath}", forceLoad: false, replace: true);
    }
}
