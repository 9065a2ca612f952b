using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests.Inventory;

/// <summary>A bunit context joined as POS.Web joins the library: MudBlazor, the library's registration and the host's sign-in.</summary>
internal static class InventoryTestHost
{
    /// <summary>
    /// The sign-in comes from a separate service provider, and its session is registered here as a
    /// singleton. The caller owns and disposes the returned context.
    /// </summary>
    public static async Task<BunitContext> CreateAsync(StandInServer standIn)
    {
        var context = standIn.CreateBunitContext();
        context.Services.AddSingleton<IAppShellProfile, WebAppShellProfile>();
        var auth = standIn.CreateServices();
        context.Services.AddSingleton(await standIn.SignedInAsync(auth));
        context.Services.AddAuthorizationCore();
        context.Services.AddCascadingAuthenticationState();
        // The host's own authentication state provider replaces any default one, so pages see the
        // signed-in user.
        context.Services.AddScoped<AuthenticationStateProvider, PosAuthenticationStateProvider>();
        return context;
    }

    /// <summary>The page with the providers PosMainLayout gives it (dialogs, popovers, snackbars).</summary>
    public static IRenderedComponent<ContainerFragment> RenderWithProviders<TComponent>(this BunitContext context, IDictionary<string, object?>? parameters = null)
        where TComponent : IComponent => context.Render(builder =>
        {
            // The providers are rendered before the component, so dialogs and popovers opened by
            // it have a host.
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<TComponent>(2);
            // With null parameters the component renders with none. Every parameter shares
            // sequence 3, as is usual inside a loop.
            foreach (var (name, value) in parameters ?? new Dictionary<string, object?>())
            {
                builder.AddComponentParameter(3, name, value);
            }

            builder.CloseComponent();
        });

    /// <summary>
    /// Throws if the type is not registered, so a wiring mistake fails the test at once.
    /// </summary>
    public static T Api<T>(this BunitContext context) where T : notnull => context.Services.GetRequiredService<T>();

    /// <summary>
    /// Takes a snapshot list at call time. A null message counts as an empty string.
    /// </summary>
    public static IReadOnlyList<string> Snacks(this BunitContext context) =>
        context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(snack => snack.Message ?? string.Empty).ToList();

    /// <summary>The buttons of the innermost element that shows <paramref name="text"/> (a list row).</summary>
    public static IReadOnlyList<IElement> ButtonsNear(this IRenderedComponent<ContainerFragment> cut, string text) =>
        cut.FindAll("tr, li, .mud-paper, div")
            .Where(element => element.TextContent.Contains(text) && element.QuerySelectorAll("button").Length > 0)
            .OrderBy(element => element.QuerySelectorAll("*").Length)
            .First()
            .QuerySelectorAll("button")
            .ToList();

    /// <summary>Finds and clicks in one dispatcher turn, so a re-render in between cannot take the handler away.</summary>
    public static void ClickButton(this IRenderedComponent<ContainerFragment> cut, string text, string scope = "") =>
        cut.InvokeAsync(() => cut.FindAll($"{scope} button".Trim()).First(button => button.TextContent.Trim().Equals(text, StringComparison.OrdinalIgnoreCase)).Click()).GetAwaiter().GetResult();
}
