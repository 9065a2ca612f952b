/*
 * Builds one signed-in bunit context per test over a StandInServer. SignedInAsync creates the
 * host, registers the sign-in service, and then renders the MudBlazor popover and dialog providers
 * that the pages rely on. Set and Click act on inputs and buttons the way a user would, while
 * Snacks and StoredAsync let tests read the outcomes. DisposeAsync releases the HTTP client, then
 * the context, then the sign-in services.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Tests.Finance;

/// <summary>A bunit context with the library's registration against the stand-in, signed in as the seed owner.</summary>
internal sealed class FinanceHost : IAsyncDisposable
{
    /// <summary>
    /// Holds the services the sign-in was made with, so they are disposed together with the host.
    /// </summary>
    private readonly ServiceProvider _auth;

    private FinanceHost(StandInServer standIn, ServiceProvider auth)
    {
        StandIn = standIn;
        _auth = auth;
        Context = standIn.CreateBunitContext();
        Http = new HttpClient { BaseAddress = standIn.BaseUri };
    }

    public BunitContext Context { get; }
    public StandInServer StandIn { get; }
    public HttpClient Http { get; }
    public IRenderedComponent<MudDialogProvider> Dialogs { get; private set; } = null!;

    public static async Task<FinanceHost> SignedInAsync(StandInServer standIn, IClientAuthService? auth = null)
    {
        var services = standIn.CreateServices();
        var host = new FinanceHost(standIn, services);
        // The sign-in service is registered before anything renders, so every component resolves
        // it. If a caller passes its own auth, it is used instead of signing in as the seed owner.
        host.Context.Services.AddSingleton(auth ?? await standIn.SignedInAsync(services));
        // MudSelect items only render when a popover provider is present. Dialogs render into the
        // provider kept in Dialogs, not into the component under test, which is why tests look for
        // dialog content there.
        host.Context.Render<MudPopoverProvider>();
        host.Dialogs = host.Context.Render<MudDialogProvider>();
        return host;
    }

    /// <summary>
    /// Messages of all snackbars shown in this host, which tests use to read a page's outcome.
    /// </summary>
    public IEnumerable<string> Snacks => Context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(x => x.Message);

    /// <summary>Sets a MudBlazor input found by its label, as a user choosing a value does.</summary>
    public static void Set<TInput, T>(IEnumerable<IRenderedComponent<TInput>> inputs, string label, T value) where TInput : MudBaseInput<T>
    {
        // Takes the first input whose Label equals the text exactly, and throws if none matches.
        var input = inputs.First(x => x.Instance.Label == label);
        // Runs on the renderer's dispatcher and blocks until the value change and the re-render it
        // causes have completed.
        input.InvokeAsync(() => input.Instance.ValueChanged.InvokeAsync(value)).GetAwaiter().GetResult();
    }

    // A load that finishes between finding the button and clicking it re-renders it: find it again then.
    public static void Click<TComponent>(IRenderedComponent<TComponent> cut, string text) where TComponent : IComponent =>
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains(text, StringComparison.OrdinalIgnoreCase)).Click());

    public async Task<JsonNode?> StoredAsync(string path)
    {
        using var response = await Http.GetAsync(path);
        // Returns null for any non-success status, which tests read as nothing having been stored.
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<JsonNode>() : null;
    }

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await Context.DisposeAsync();
        await _auth.DisposeAsync();
    }
}
