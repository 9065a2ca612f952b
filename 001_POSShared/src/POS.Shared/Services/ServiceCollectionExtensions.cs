using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Constants;

namespace POS.Shared.Services;

public static class ServiceCollectionExtensions
{
    public static HttpClient CreatePosApiClient(this IHttpClientFactory factory) =>
        factory.CreateClient(ApiRoutes.HttpClientName);

    /// <summary>Registers the POS API client and every library service against the API at <paramref name="apiBaseAddress"/>.</summary>
    public static IServiceCollection AddPosShared(this IServiceCollection services, Uri apiBaseAddress)
    {
        var baseAddress = new Uri(apiBaseAddress.ToString().TrimEnd('/') + "/");
        services.AddHttpClient(ApiRoutes.HttpClientName, client => client.BaseAddress = baseAddress);
        services.AddScoped<AuthApiClient>();
        services.AddScoped<PlatformMaintenanceApiClient>();
        services.AddScoped<IOutletConnectivityService>(_ => new CloudOnlyOutletConnectivityService(baseAddress));
        services.AddScoped<IDeviceUpdateService, NoDeviceUpdateService>();
        return services;
    }
}
