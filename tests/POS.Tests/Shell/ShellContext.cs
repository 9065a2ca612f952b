using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests.Shell;

/// <summary>A bunit context with the library's registration against the stand-in, signed in as a seed user as the web host does it.</summary>
public sealed class ShellContext : IAsyncDisposable
{
    private readonly ServiceProvider _auth;

    private ShellContext(StandInServer standIn, Uri apiBase)
    {
        // A separate provider owns the sign-in and its session storage. It must outlive the bunit
        // context, which holds its auth service.
        _auth = standIn.CreateServices();
        Bunit = standIn.CreateBunitContext(apiBase: apiBase);
        Bunit.Services.AddSingleton<IAppShellProfile, WebAppShellProfile>();
        // The real authorization services, in place of bunit's placeholders, so [Authorize] is checked as in the host.
        Bunit.Services.AddAuthorizationCore();
        Bunit.Services.Replace(ServiceDescriptor.Transient<IAuthorizationService, DefaultAuthorizationService>());
        Bunit.Services.Replace(ServiceDescriptor.Transient<IAuthorizationPolicyProvider, DefaultAuthorizationPolicyProvider>());
        Bunit.Services.AddScoped<AuthenticationStateProvider, PosAuthenticationStateProvider>();
    }

    public BunitContext Bunit { get; }

    public HttpClient Api { get; private init; } = null!;

    public static async Task<ShellContext> SignedInAsync(StandInServer standIn, string userName = "owner", string password = "Owner@123", Uri? apiBase = null)
    {
        var context = new ShellContext(standIn, apiBase ?? standIn.BaseUri) { Api = new HttpClient { BaseAddress = standIn.BaseUri } };
        context.Bunit.Services.AddSingleton(await standIn.SignedInAsync(context._auth, userName, password));
        return context;
    }

    public static ShellContext Anonymous(StandInServer standIn)
    {
        var context = new ShellContext(standIn, standIn.BaseUri) { Api = new HttpClient { BaseAddress = standIn.BaseUri } };
        context.Bunit.Services.AddSingleton(context._auth.GetRequiredService<IClientAuthService>());
        return context;
    }

    public async ValueTask DisposeAsync()
    {
        // Disposed in order of dependence: the components first, then the provider whose services
        // they used.
        await Bunit.DisposeAsync();
        Api.Dispose();
        await _auth.DisposeAsync();
    }
}
