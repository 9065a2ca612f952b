using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;

namespace POS.Tests.Shell;

public sealed class DashboardTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Dashboard_shows_todays_sales_the_catalogue_and_the_low_stock_items()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn);
        // Products are counted before adding one, since the shared fixture may already hold
        // products from other tests.
        var products = (await shell.Api.GetFromJsonAsync<JsonArray>("api/products"))!.Count;
        await shell.Api.PostAsJsonAsync("api/products", new { name = "Cold Coffee", sellingPrice = 60 });
        foreach (var date in new[] { DateTime.UtcNow, DateTime.UtcNow.AddDays(-1) })
        {
            // One bill today and one yesterday; only today's must count.
            await shell.Api.PostAsJsonAsync("api/invoices", new CreateInvoiceDto { OutletId = 1, InvoiceDate = date, AmountPaid = 500, Items = [new() { ProductId = 1, Quantity = 1, UnitPrice = 500 }] });
        }

        var page = shell.Bunit.Render<DashboardPage>();

        // Today's bill with its 5 % GST; yesterday's is not today's; Filter Coffee (4 of 10) and Veg Samosa (0 of 12) are at or below their reorder level.
        page.WaitForAssertion(() => Assert.Equal(["₹525.00", "1", $"{products + 1}", "2"], page.FindAll(".stat-card .fw-bold").Select(v => v.TextContent)));
    }
}
