using System.Net.Http.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Customers;

public sealed class CustomOrderTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    private static readonly Guid QuotedToken = Guid.Parse("4d2a1f3e-8b7c-4e6d-9a5b-1c2d3e4f5a02");
    private static readonly Guid InProduction = Guid.Parse("0b6f8a52-6c1e-4a55-8d1d-0f4a1b2c3d03");

    [Fact]
    public async Task A_counter_order_needs_a_valid_mobile_number()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0001", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Contains("New order")).Click();
        page.WaitForElement(".order-drawer");
        var drawer = () => page.Find(".order-drawer");
        drawer().QuerySelectorAll("input")[0].Input("Nikhil Joseph");
        page.FindAll(".order-drawer button").First(b => b.TextContent.Contains("Save & continue")).Click();
        page.WaitForAssertion(() => Assert.Contains("Customer and a valid 10-digit Indian mobile are required", context.Snacks()));

        drawer().QuerySelectorAll("input")[1].Input("9847012399");
        page.FindAll(".order-drawer button").First(b => b.TextContent.Contains("Save & continue")).Click();
        page.WaitForAssertion(() => Assert.Contains("Draft created for NIKHIL JOSEPH", context.Snacks()));
        var orders = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<List<CustomOrderSummary>>("api/custom-orders");
        Assert.Contains(orders!, o => o.Mobile == "9847012399" && o.Status == "Enquiry" && o.TotalAmount > 0);
    }

    [Fact]
    public async Task The_workspace_moves_an_order_from_production_to_quality_check()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0003", page.Markup));

        page.FindAll(".order-card").First(c => c.TextContent.Contains("CO-0003")).QuerySelectorAll("button").Last().Click();
        page.WaitForAssertion(() => Assert.Contains("Send to quality check", page.Markup));
        page.FindAll(".order-workspace button").First(b => b.TextContent.Contains("Send to quality check")).Click();

        page.WaitForAssertion(() => Assert.Contains("Mark ready for handover", page.Markup));
        var detail = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomOrderDetail>($"api/custom-orders/{InProduction}");
        Assert.Equal("QualityCheck", detail!.Timeline[^1].Status);
    }

    [Fact]
    public async Task The_customer_accepts_the_quote_from_the_order_link()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomOrderCustomerPage>(p => p.Add(x => x.Token, QuotedToken));
        page.WaitForAssertion(() => Assert.Contains("Accept this quote", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Contains("Accept this quote")).Click();

        page.WaitForAssertion(() => Assert.Contains("Your response was received", page.Markup));
        var view = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomOrderCustomerView>($"api/custom-orders/customer/{QuotedToken}");
        Assert.Equal("Confirmed", view!.Status);
    }

    [Fact]
    public async Task The_order_rules_refuse_a_missing_mobile_a_skipped_stage_and_a_repeated_customer_answer()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var request = new CustomOrderCreateRequest(Guid.NewGuid(), "Walk-in", "", null, null, "Cake", null, null, null, null, null, null, null,
            1, 10, DateTime.UtcNow.AddDays(2), "Pickup", null, null, null, null, null, null, null, null, 0, 0, null, null, null, 0, 0, 0, null,
            [new CustomOrderLineInput("Custom cake", 1, 900)], []);
        var created = await api.CreateAsync(1, request);
        Assert.False(created.IsSuccess);

        var fresh = await api.CreateAsync(1, request with { Mobile = "9847000001" });
        var skipped = await api.TransitionAsync(1, new(Guid.NewGuid(), fresh.Data!.Id, "Ready", "skip ahead"));
        Assert.False(skipped.IsSuccess);
        Assert.Contains("cannot move to Ready", skipped.ErrorMessage);

        var answer = await api.CustomerActionAsync(fresh.Data.CustomerToken, new(Guid.NewGuid(), "ApproveQuote", "too early"));
        Assert.False(answer.IsSuccess);
    }

    [Fact]
    public void Pricing_takes_the_weight_price_first_then_the_flavour_rate()
    {
        var weights = new[] { new CustomOrderWeightPrice("Belgian chocolate", 2, 1700) };
        var rates = new Dictionary<string, decimal> { ["Belgian chocolate"] = 900, ["Pineapple"] = 700 };

        Assert.Equal(1700, CustomOrderPricing.Resolve("belgian chocolate", 2, weights, rates));
        Assert.Equal(1350, CustomOrderPricing.Resolve("Belgian chocolate", 1.5m, weights, rates));
        Assert.Null(CustomOrderPricing.Resolve("Mango", 1, weights, rates));
    }
}

public sealed class CustomOrderBoardTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_production_board_puts_each_order_in_the_lane_of_its_stage()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0003", page.Markup));

        page.WaitForAssertion(() => page.FindAll(".view-tabs button").First(b => b.TextContent.Contains("Production board")).Click());

        page.WaitForAssertion(() =>
        {
            var lanes = page.FindAll(".kanban-lane");
            Assert.Equal(4, lanes.Count);
            var finishing = lanes.Single(l => l.TextContent.Contains("Finishing"));
            Assert.Contains("CO-0003", finishing.TextContent);
            Assert.DoesNotContain("CO-0003", lanes.Single(l => l.TextContent.Contains("Prep & baking")).TextContent);
            Assert.DoesNotContain("CO-0001", page.Find(".kanban-board").TextContent);
        });
    }
}
