using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Bunit;
using MudBlazor.Services;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests;

/// <summary>Starts the stand-in POS API (stubs/PosApi) on a free loopback port for the tests of one class.</summary>
public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public StandInServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUri = new Uri($"http://127.0.0.1:{port}/");

        var directory = Path.GetDirectoryName(typeof(PosApi.DocumentStore).Assembly.Location)!;
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(directory, "PosApi.dll")}\" --urls {BaseUri}")
        {
            WorkingDirectory = directory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["POSAPI_SEED_DIR"] = Path.Combine(directory, "seed");
        _process = Process.Start(start)!;
        // Both redirected streams are read and discarded, because an unread pipe can fill and
        // stall the child process.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        using var probe = new HttpClient { BaseAddress = BaseUri };
        // Polls up to 300 times at 100 ms, about 30 seconds, and treats a refused connection as
        // not yet started.
        for (var attempt = 0; attempt < 300; attempt++)
        {
            try
            {
                if (probe.GetAsync("").GetAwaiter().GetResult().IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (HttpRequestException)
            {
            }

            Thread.Sleep(100);
        }

        throw new InvalidOperationException("The stand-in POS API did not start.");
    }

    public Uri BaseUri { get; }

    /// <summary>The library's registration and the web host's sign-in, as POS.Web joins them.</summary>
    public ServiceProvider CreateServices(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddPosShared(BaseUri);
        services.AddDataProtection();
        // A singleton, so stored tokens survive across scopes and across service instances built
        // from this provider.
        services.AddSingleton<IJSRuntime, MemoryStorageJsRuntime>();
        // ProtectedSessionStorage protects values through data protection and reaches the browser
        // via IJSRuntime, here the dictionary-backed runtime.
        services.AddScoped<ProtectedSessionStorage>();
        services.AddScoped<IClientAuthService, ClientAuthService>();
        // Runs last, so a caller's registrations can add to or replace the defaults.
        configure?.Invoke(services);
        return services.BuildServiceProvider();
    }

    public async Task<IClientAuthService> SignedInAsync(IServiceProvider services, string userName = "owner", string password = "Owner@123")
    {
        var auth = services.GetRequiredService<IClientAuthService>();
        var result = await auth.LoginAsync(new POS.Shared.Dtos.LoginRequestDto { UserName = userName, Password = password });
        Assert.True(result.IsSuccess, result.Message);
        return auth;
    }

    /// <summary>A bunit context with MudBlazor and the library's registration against this stand-in (or <paramref name="apiBase"/>).</summary>
    public BunitContext CreateBunitContext(Action<MudServicesConfiguration>? mud = null, Uri? apiBase = null)
    {
        var context = new BunitContext();
        // Loose mode returns default results for JavaScript calls that no test has set up, instead
        // of failing the render.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMudServices(mud ?? (_ => { }));
        context.Services.AddPosShared(apiBase ?? BaseUri);
        return context;
    }

    public void Dispose()
    {
        try
        {
            // Kill throws InvalidOperationException when the process has already exited; the
            // handle is disposed either way.
            _process.Kill(entireProcessTree: true);
        }
        catch (InvalidOperationException)
        {
        }

        _process.Dispose();
    }
}

/// <summary>The browser's sessionStorage and localStorage as a dictionary.</summary>
public sealed class MemoryStorageJsRuntime : IJSRuntime
{
    public Dictionary<string, string?> Items { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        // For every handled call the first argument is the storage key; setItem also takes the
        // value as the second.
        var key = args?.FirstOrDefault()?.ToString() ?? string.Empty;
        object? result = null;
        // Matching on the suffix means sessionStorage and localStorage calls share one dictionary.
        if (identifier.EndsWith(".setItem", StringComparison.Ordinal))
        {
            Items[key] = args![1]?.ToString();
        }
        else if (identifier.EndsWith(".getItem", StringComparison.Ordinal))
        {
            result = Items.GetValueOrDefault(key);
        }
        else if (identifier.EndsWith(".removeItem", StringComparison.Ordinal))
        {
            Items.Remove(key);
        }

        // Anything other than a found getItem returns null.
        return ValueTask.FromResult((TValue)result!);
    }
}

internal static class TestTimeouts
{
    // A full run starts a stand-in per test class; under that load a render can take longer than bunit's 1 s default.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void WaitLonger() => Bunit.BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(15);
}
