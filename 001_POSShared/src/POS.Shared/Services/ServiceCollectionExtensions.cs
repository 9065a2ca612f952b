/*
 * Wires the shared client library into dependency injection. AddPosShared registers one named
 * HttpClient for the POS API and a set of scoped services. CreatePosApiClient fetches that same
 * named client, so callers using it talk to the configured base address.
 */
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
        // Makes the base end in exactly one slash: ".../api" and ".../api//" both become
        // ".../api/". Without the slash, a relative route would replace the last path segment when
        // it is resolved against BaseAddress.
        var baseAddress = new Uri(apiBaseAddress.ToString().TrimEnd('/') + "/");
        services.AddHttpClient(ApiRoutes.HttpClientName, client => client.BaseAddress = baseAddress);
        services.AddScoped<AuthApiClient>();
        services.AddScoped<PlatformMaintenanceApiClient>();
        services.AddScoped<OwnerAdminApiClient>();
        services.AddScoped<CurrencyDisplayService>();
        services.AddScoped<DashboardApiClient>();
        services.AddScoped<DemoRequestsApiClient>();
        services.AddScoped<DeviceSessionsApiClient>();
        services.AddScoped<DigitalMenusApiClient>();
        services.AddScoped<SmsApiClient>();
        services.AddScoped<PaymentProvidersApiClient>();
        services.AddScoped<WorkspaceApiClient>();
        services.AddScoped<OutletHubManagementApiClient>();
        services.AddScoped<InvoicesApiClient>();
        services.AddScoped<InventoryApiClient>();
        services.AddScoped<JobsheetsApiClient>();
        services.AddScoped<ProductsApiClient>();
        services.AddScoped<CategoriesApiClient>();
        services.AddScoped<CustomersApiClient>();
        services.AddScoped<CustomerLinksApiClient>();
        services.AddScoped<CustomerDocumentsApiClient>();
        services.AddScoped<CustomOrdersApiClient>();
        services.AddScoped<FinancialAccountsApiClient>();
        services.AddScoped<OperatingExpensesApiClient>();
        services.AddScoped<PurchaseOrderApiClient>();
        services.AddScoped<TableOrdersApiClient>();
        services.AddScoped<ShiftsApiClient>();
        services.AddScoped<PrintDispatchApiClient>();
        services.AddScoped<CaptainSyncApiClient>();
        services.AddScoped<ParkedBillsApiClient>();
        // With scoped lifetime, the state of WorkspaceIdentity and ActiveBillProtectionService is
        // shared by everything resolved within one scope, but not across scopes.
        services.AddScoped<WorkspaceIdentity>();
        services.AddScoped<ActiveBillProtectionService>();
        services.AddScoped<GrnApiClient>();
        services.AddScoped<GstComplianceApiClient>();
        // The connectivity service is built with the same normalized base address that the HTTP
        // client uses.
        services.AddScoped<IOutletConnectivityService>(_ => new CloudOnlyOutletConnectivityService(baseAddress));
        services.AddScoped<IDeviceUpdateService, NoDeviceUpdateService>();
        return services;
    }
}
