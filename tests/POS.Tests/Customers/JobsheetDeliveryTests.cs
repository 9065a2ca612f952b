/*
 * Tests repair delivery and settlement of jobsheets held by StandInServer, through the delivery
 * page and directly against the jobsheets API, and checks that the public repair status page
 * follows a delivery. Open navigates to the delivery URL before rendering, so the page finds the
 * jobsheet id in the query string.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;

namespace POS.Tests.Customers;

public sealed class JobsheetDeliveryTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_ready_repair_is_delivered_only_once_the_settlement_balances()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = Open(context, 1);
        var deliver = () => page.FindAll("button").First(b => b.TextContent.Contains("DELIVER"));
        page.WaitForAssertion(() => Assert.Contains("JS-1001", page.Markup));
        // Deliver stays disabled until the settlement balances; Full cash fills the 3000 due and
        // enables it.
        Assert.True(deliver().HasAttribute("disabled"));

        page.FindAll("button").First(b => b.TextContent.Contains("Full cash")).Click();
        Assert.False(deliver().HasAttribute("disabled"));
        deliver().Click();

        page.WaitForAssertion(() => Assert.Contains("Device delivered and payment recorded.", context.Snacks()));
        var flow = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<JobsheetWorkflowDto>("api/jobsheets/1/workflow");
        Assert.Equal("Delivered", flow!.Jobsheet.Status);
        Assert.Equal(3000, flow.Delivery!.CashAmount);
        Assert.False(flow.IsPaymentDue);
    }

    [Fact]
    public async Task An_outstanding_balance_is_collected_through_the_settlement_dialog()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var dialogs = context.Render<MudDialogProvider>();
        var page = Open(context, 2);
        page.WaitForAssertion(() => Assert.Contains("OUTSTANDING", page.Markup));

        dialogs.WaitForAssertion(() =>
        {
            // The click is retried inside the wait until the Collect payment dialog shows.
            if (!dialogs.Markup.Contains("Collect payment")) page.FindAll("button").First(b => b.TextContent.Contains("OUTSTANDING")).Click();
            Assert.Contains("Collect payment", dialogs.Markup);
        });
        dialogs.Find(".mud-dialog input").Change("0");
        // An amount of 0 leaves the confirm button disabled.
        Assert.True(dialogs.FindAll(".mud-dialog button").Last().HasAttribute("disabled"));
        dialogs.Find(".mud-dialog input").Change("1500");
        dialogs.FindAll(".mud-dialog button").Last().Click();

        page.WaitForAssertion(() => Assert.Contains("Repair payment collected.", string.Join(" ", context.Snacks())));
        var flow = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<JobsheetWorkflowDto>("api/jobsheets/2/workflow");
        // Collecting 1500 leaves 500 outstanding, so jobsheet 2 owed 2000 before.
        Assert.Equal(500, flow!.OutstandingBalance);
        page.WaitForAssertion(() => Assert.Contains("500.00 OUTSTANDING", page.Markup));
    }

    [Fact]
    public async Task The_delivery_rules_refuse_an_unbalanced_settlement_and_an_over_collection()
    {
        using var api = CustomerAreaContext.Api(standIn);
        // Cash 0 against a return of 100 does not balance and gets 400; a return of 800 alone is
        // accepted, after which even 10 is more than is owed and is refused.
        var unbalanced = await api.PostAsJsonAsync("api/jobsheets/deliver", new JobsheetDeliveryRequestDto { JobsheetId = 3, CashAmount = 0, ReturnAmount = 100 });
        Assert.Equal(400, (int)unbalanced.StatusCode);
        var refund = await api.PostAsJsonAsync("api/jobsheets/deliver", new JobsheetDeliveryRequestDto { JobsheetId = 3, ReturnAmount = 800 });
        refund.EnsureSuccessStatusCode();
        var tooMuch = await api.PostAsJsonAsync("api/jobsheets/collect-outstanding", new JobsheetReceivablePaymentDto { JobsheetId = 3, Amount = 10 });
        Assert.Equal(400, (int)tooMuch.StatusCode);
    }

    private static IRenderedComponent<JobsheetDeliveryPage> Open(BunitContext context, int id)
    {
        // Navigating first puts the id in the query string the page reads when it renders.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo($"/jobsheets/delivery?id={id}");
        return context.Render<JobsheetDeliveryPage>();
    }
}

/// <summary>
/// This class gets its own StandInServer, so jobsheet 1 is still awaiting delivery with 3000 due
/// here.
/// </summary>
public sealed class RepairStatusTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_repair_status_follows_the_jobsheet_delivery()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var token = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001");
        var page = context.Render<RepairStatusPage>(p => p.Add(x => x.PublicToken, token));
        page.WaitForAssertion(() => Assert.Contains("3,000.00", page.Find(".balance").TextContent));
        Assert.Contains("Your device is ready", page.Markup);

        using var api = CustomerAreaContext.Api(standIn);
        (await api.PostAsJsonAsync("api/jobsheets/deliver", new JobsheetDeliveryRequestDto { JobsheetId = 1, CashAmount = 3000 })).EnsureSuccessStatusCode();

        // A fresh render loads the status again after the delivery; the balance then reads 0.00
        // and the timeline lists Delivered.
        page = context.Render<RepairStatusPage>(p => p.Add(x => x.PublicToken, token));
        page.WaitForAssertion(() => Assert.Equal("Delivered", page.Find(".status").TextContent));
        Assert.Contains("0.00", page.Find(".balance").TextContent);
        Assert.Contains("Delivered", page.Find(".repair-timeline").TextContent);
    }
}
