/*
 * Checks the customer list page against StandInServer: adding a customer through the dialog after
 * a required-name check, and a delete the API refuses after the list has loaded. Each result is
 * confirmed in the page or snackbar and through the customers API.
 */
using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;

namespace POS.Tests.Customers;

public sealed class CustomersPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Lists_customers_and_saves_a_new_one_through_the_customer_dialog()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        // The dialog provider is rendered so the customer dialog has a host to appear in.
        var dialogs = context.Render<MudDialogProvider>();
        var page = context.Render<CustomersPage>();
        page.WaitForAssertion(() => Assert.Contains("Anita Menon", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Contains("Add customer")).Click();
        dialogs.WaitForAssertion(() => Assert.Contains("Save customer", dialogs.Markup));
        dialogs.FindAll("button").First(b => b.TextContent.Contains("Save customer")).Click();
        // Saving with every field empty is refused for the missing name.
        dialogs.WaitForAssertion(() => Assert.Contains("Customer name is required.", dialogs.Markup));

        dialogs.FindAll("input")[0].Change("Deepa George");
        // Input 0 is the name and input 3 the phone number.
        dialogs.FindAll("input")[3].Change("9847099999");
        dialogs.FindAll("button").First(b => b.TextContent.Contains("Save customer")).Click();

        page.WaitForAssertion(() => Assert.Contains("Deepa George", page.Markup));
        Assert.Contains("Customer added successfully.", context.Snacks());
        var stored = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<List<CustomerDto>>("api/customers");
        Assert.Contains(stored!, c => c.Name == "Deepa George" && c.PhoneNumber == "9847099999");
    }

    [Fact]
    public async Task A_delete_the_api_refuses_shows_its_reason_and_keeps_the_page()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomersPage>();
        page.WaitForAssertion(() => Assert.Contains("Rahul Nair", page.Markup));

        // Rahul buys on credit from another till after the list was loaded: the API now refuses the delete.
        using var api = CustomerAreaContext.Api(standIn);
        var rahul = await api.GetFromJsonAsync<CustomerDto>("api/customers/2");
        rahul!.InvoiceCount = 1;
        (await api.PutAsJsonAsync("api/customers/2", rahul)).EnsureSuccessStatusCode();

        // The second button of the row is its delete action.
        page.FindAll("tr").First(r => r.TextContent.Contains("Rahul Nair")).QuerySelectorAll("button")[1].Click();

        page.WaitForAssertion(() => Assert.Contains("This customer has invoices and cannot be deleted.", context.Snacks()));
        // The refused customer stays listed.
        Assert.Contains("Rahul Nair", page.Markup);
    }
}
