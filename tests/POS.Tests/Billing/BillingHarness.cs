using System.Net.Http.Json;
using System.Text.Json.Nodes;
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests.Billing;

/// <summary>The counter as the program joins it: the library's registration against the stand-in, signed in as the seed owner.</summary>
public sealed class BillingHarness : IAsyncDisposable
{
    /// <summary>
    /// Service provider used only for signing in; the harness owns it and disposes it after the
    /// context in DisposeAsync.
    /// </summary>
    private readonly ServiceProvider _auth;

    private BillingHarness(StandInServer standIn, ServiceProvider auth, BunitContext context)
    {
        StandIn = standIn;
        _auth = auth;
        Context = context;
    }

    public StandInServer StandIn { get; }
    public BunitContext Context { get; }
    public IRenderedComponent<MudDialogProvider> Dialogs { get; private set; } = default!;
    public HttpClient Api => new() { BaseAddress = StandIn.BaseUri };

    public static async Task<BillingHarness> StartAsync(StandInServer standIn, IAppShellProfile? shell = null)
    {
        // Raising the displayed limit to 50 lets many messages show in ShownSnackbars at once,
        // which Snackbars and WaitForSnackbar read.
        var context = standIn.CreateBunitContext(options => options.SnackbarConfiguration.MaxDisplayedSnackbars = 50);
        context.Services.AddSingleton(shell ?? new WebAppShellProfile());
        var auth = standIn.CreateServices();
        // The signed-in result comes from the separate provider and is registered in the page's
        // container, so rendered pages start signed in.
        context.Services.AddSingleton(await standIn.SignedInAsync(auth));
        var harness = new BillingHarness(standIn, auth, context);
        // These hosts are rendered before any page, so dialogs and popovers a page opens have
        // somewhere to appear.
        context.Render<MudPopoverProvider>();
        harness.Dialogs = context.Render<MudDialogProvider>();
        return harness;
    }

    public IRenderedComponent<T> Open<T>(string url) where T : IComponent
    {
        // Navigation happens before rendering, so the page sees the URL on its first render.
        Context.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return Context.Render<T>();
    }

    /// <summary>The counter once its start-up checks are done: its tables or products are on screen.</summary>
    public IRenderedComponent<BillingPage> OpenCounter(string url)
    {
        var page = Open<BillingPage>(url);
        // Gives the counter up to 15 seconds to show at least one table card or product card.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".pos-table-card, .pos-product-card")), TimeSpan.FromSeconds(15));
        return page;
    }

    public IEnumerable<string> Snackbars => Context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(snackbar => snackbar.Message);

    /// <summary>Waits for a message; a snackbar re-renders no component of the test, so this polls.</summary>
    public void WaitForSnackbar(string text)
    {
        // Ten-second deadline; on timeout the assertion lists every message shown, and the loop
        // blocks the thread for 50 ms between checks.
        var until = DateTime.UtcNow.AddSeconds(10);
        while (!Snackbars.Any(message => message.Contains(text, StringComparison.OrdinalIgnoreCase)))
        {
            Assert.True(DateTime.UtcNow < until, $"No message \"{text}\" among: {string.Join(" | ", Snackbars)}");
            Thread.Sleep(50);
        }
    }

    public static void Click<T>(IRenderedComponent<T> component, string text) where T : IComponent =>
        ClickFirst(component, "button", element => ButtonNamed(component, element, text));

    /// <summary>The button whose text is <paramref name="text"/>, else the first whose text starts with it.</summary>
    private static bool ButtonNamed<T>(IRenderedComponent<T> component, IElement button, string text) where T : IComponent
    {
        // An exact match wins over a prefix match. With buttons "Pay" and "Pay later", "Pay"
        // matches only the first. With just "Pay later", "Pay" matches it by prefix. Buttons with
        // identical markup also count as the exact one, so ClickFirst takes the first of them.
        var exact = component.FindAll("button").FirstOrDefault(candidate => string.Equals(candidate.TextContent.Trim(), text, StringComparison.OrdinalIgnoreCase));
        return exact is not null
            ? ReferenceEquals(exact, button) || exact.OuterHtml == button.OuterHtml
            : button.TextContent.Trim().StartsWith(text, StringComparison.OrdinalIgnoreCase);
    }

    public static void ClickCard<T>(IRenderedComponent<T> component, string selector, string text) where T : IComponent =>
        ClickFirst(component, selector, element => element.TextContent.Contains(text, StringComparison.Ordinal));

    public static IElement Button<T>(IRenderedComponent<T> component, string text) where T : IComponent
    {
        IElement? found = null;
        // Searches again on each render until a matching button appears or 10 seconds pass.
        component.WaitForAssertion(() =>
        {
            found = component.FindAll("button").FirstOrDefault(button => ButtonNamed(component, button, text));
            Assert.NotNull(found);
        }, TimeSpan.FromSeconds(10));
        return found!;
    }

    /// <summary>Clicks the first matching element, finding it again when a render replaced it in between.</summary>
    private static void ClickFirst<T>(IRenderedComponent<T> component, string selector, Func<IElement, bool> match) where T : IComponent
    {
        component.WaitForAssertion(() =>
        {
            var element = component.FindAll(selector).FirstOrDefault(match);
            Assert.NotNull(element);
            // If a render replaced the element, the click throws. Turning that into an assertion
            // failure makes WaitForAssertion look up the new element and try again.
            try
            {
                element.Click();
            }
            catch (UnknownEventHandlerIdException)
            {
                Assert.Fail("The element was re-rendered before the click.");
            }
        }, TimeSpan.FromSeconds(10));
    }

    public async Task<JsonArray> GetArrayAsync(string path) =>
        (await Api.GetFromJsonAsync<JsonArray>(path))!;

    /// <summary>Waits until the stand-in holds a document at <paramref name="path"/> that satisfies <paramref name="ready"/>.</summary>
    public async Task<JsonNode> WaitForDocumentAsync(string path, Func<JsonNode, bool> ready)
    {
        var until = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            // A failed response or a document that is not ready yet leads to another try every 50
            // ms until the 10-second deadline.
            var response = await Api.GetAsync(path);
            if (response.IsSuccessStatusCode && await response.Content.ReadFromJsonAsync<JsonNode>() is { } document && ready(document))
            {
                return document;
            }

            Assert.True(DateTime.UtcNow < until, $"Nothing ready at {path}.");
            await Task.Delay(50);
        }
    }

    public async Task PutAsync(string path, object body) =>
        (await Api.PutAsJsonAsync(path, body)).EnsureSuccessStatusCode();

    public async ValueTask DisposeAsync()
    {
        // The bUnit context goes first, so its components are torn down before the sign-in
        // services they were given.
        await Context.DisposeAsync();
        await _auth.DisposeAsync();
    }
}
