using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace POS.Tests.Customers;

/// <summary>A bUnit context joined as the program joins the customer pages: MudBlazor, the library's registration and a signed-in owner.</summary>
internal static class CustomerAreaContext
{
    public static async Task<BunitContext> CreateAsync(StandInServer standIn, Action<IServiceCollection>? configure = null)
    {
        var context = standIn.CreateBunitContext();
        // Runs before anything is resolved or rendered, so a test's extra registrations, such as
        // an added message handler, still reach the container.
        configure?.Invoke(context.Services);
        var auth = standIn.CreateServices();
        context.Services.AddSingleton(await standIn.SignedInAsync(auth));
        // Rendered once up front so that MudBlazor inputs that open popovers have a host in every
        // test.
        context.Render<MudPopoverProvider>();
        return context;
    }

    public static IEnumerable<string> Snacks(this BunitContext context) =>
        context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(snack => snack.Message);

    public static HttpClient Api(StandInServer standIn) => new() { BaseAddress = standIn.BaseUri };
}
