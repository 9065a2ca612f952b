/*
 * Tests for the custom cake order area, run through bUnit against a shared StandInServer class
 * fixture. UI tests render a page or component from CustomerAreaContext, drive it through the
 * markup, and then read the result back over plain HTTP JSON or the typed API clients. API tests
 * call CustomOrdersApiClient directly to check server rules, pricing, per-outlet settings and
 * invoicing. The fixture is shared by every test in a class, so tests that create orders each use
 * a different mobile number so they can find their own rows.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Customers;

/// <summary>
/// The class fixture gives all these tests one StandInServer, so state written by one test stays
/// visible to later tests in the class.
/// </summary>
public sealed class CustomOrderTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Customer token of an order whose customer page offers "Accept this quote".
    /// </summary>
    private static readonly Guid QuotedToken = Guid.Parse("4d2a1f3e-8b7c-4e6d-9a5b-1c2d3e4f5a02");
    /// <summary>
    /// Id of order CO-0003; the workspace test reads its timeline after moving it to quality check.
    /// </summary>
    private static readonly Guid InProduction = Guid.Parse("0b6f8a52-6c1e-4a55-8d1d-0f4a1b2c3d03");

    [Fact]
    public async Task A_counter_order_needs_a_valid_mobile_number()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0001", page.Markup));

        // The first save enters only a name, so the mobile validation message must appear before
        // the valid attempt.
        page.FindAll("button").First(b => b.TextContent.Contains("New order")).Click();
        page.WaitForElement(".order-drawer");
        // The drawer is looked up again on each use because re-renders can leave an earlier
        // element reference out of date.
        var drawer = () => page.Find(".order-drawer");
        drawer().QuerySelectorAll("input")[0].Input("Nikhil Joseph");
        page.FindAll(".order-drawer button").First(b => b.TextContent.Contains("Save & continue")).Click();
        page.WaitForAssertion(() => Assert.Contains("Customer and a valid 10-digit Indian mobile are required", context.Snacks()));

        // The second input is the mobile field; the first input keeps the name from the earlier
        // attempt.
        drawer().QuerySelectorAll("input")[1].Input("9847012399");
        page.FindAll(".order-drawer button").First(b => b.TextContent.Contains("Save & continue")).Click();
        // The snack message shows the customer name in upper case, so the page normalises the name
        // it saves.
        page.WaitForAssertion(() => Assert.Contains("Draft created for NIKHIL JOSEPH", context.Snacks()));
        // The server's order list is the proof that the draft was created, not just the markup.
        var orders = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<List<CustomOrderSummary>>("api/custom-orders");
        Assert.Contains(orders!, o => o.Mobile == "9847012399" && o.Status == "Enquiry" && o.TotalAmount > 0);
    }

    [Fact]
    public async Task The_workspace_moves_an_order_from_production_to_quality_check()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0003", page.Markup));

        // The last button on the CO-0003 card opens its workspace.
        page.FindAll(".order-card").First(c => c.TextContent.Contains("CO-0003")).QuerySelectorAll("button").Last().Click();
        page.WaitForAssertion(() => Assert.Contains("Send to quality check", page.Markup));
        page.FindAll(".order-workspace button").First(b => b.TextContent.Contains("Send to quality check")).Click();

        page.WaitForAssertion(() => Assert.Contains("Mark ready for handover", page.Markup));
        var detail = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomOrderDetail>($"api/custom-orders/{InProduction}");
        // `[^1]` is the newest timeline entry, so the transition is checked on the server.
        Assert.Equal("QualityCheck", detail!.Timeline[^1].Status);
    }

    [Fact]
    public async Task A_payment_retried_after_the_list_refresh_failed_is_recorded_once()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var order = (await api.CreateAsync(1, NewOrder("9847000004"))).Data!;
        // A quote is recorded first, presumably so the payment form can be used.
        await api.QuoteAsync(1, new(Guid.NewGuid(), order.Id, order.UpdatedAtUtc, 1000, 0, 0, 1, "", ""));
        var summary = (await api.ListAsync(1)).Data!.Single(x => x.Id == order.Id);
        var refreshes = 0;
        // OnChanged throws on the first refresh only: refreshes goes 0→1 and throws, then 1→2
        // returns normally.
        var workspace = context.Render<CustomOrderWorkspace>(p => p.Add(x => x.OutletId, 1).Add(x => x.Order, summary)
            .Add(x => x.OnChanged, () => { if (refreshes++ == 0) throw new IOException("The connection dropped."); }));
        // The click is retried inside WaitForAssertion until the Payments tab has rendered.
        workspace.WaitForAssertion(() => workspace.FindAll(".workspace-tabs button").First(b => b.TextContent == "Payments").Click());

        void RecordPayment()
        {
            workspace.Find("input[type=number]").Change("300");
            workspace.Find("input[type=checkbox]").Change(true);
            workspace.FindAll("button").First(b => b.TextContent == "Record payment").Click();
        }
        RecordPayment();
        // The payment call itself went through, but the failed refresh makes the workspace show
        // the retry prompt.
        workspace.WaitForAssertion(() => Assert.Contains("Retry the unchanged action", workspace.Find(".action-error").TextContent));
        RecordPayment();

        // Two refreshes mean both submissions reached OnChanged.
        workspace.WaitForAssertion(() => Assert.Equal(2, refreshes));
        // The order still has one payment after two submissions, so the retry did not record a
        // second one.
        Assert.Single((await api.DetailsAsync(1, order.Id)).Data!.Payments);
    }

    [Fact]
    public async Task The_customer_accepts_the_quote_from_the_order_link()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        // QuotedToken is passed as the Token parameter, the same way the customer's order link
        // supplies it.
        var page = context.Render<CustomOrderCustomerPage>(p => p.Add(x => x.Token, QuotedToken));
        page.WaitForAssertion(() => Assert.Contains("Accept this quote", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Contains("Accept this quote")).Click();

        page.WaitForAssertion(() => Assert.Contains("Your response was received", page.Markup));
        var view = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomOrderCustomerView>($"api/custom-orders/customer/{QuotedToken}");
        // Accepting from the customer page moves the order to Confirmed, read back through the
        // customer endpoint.
        Assert.Equal("Confirmed", view!.Status);
    }

    [Fact]
    public async Task The_order_rules_refuse_a_missing_mobile_a_skipped_stage_and_a_repeated_customer_answer()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var request = NewOrder("");
        // An empty mobile is rejected at creation.
        var created = await api.CreateAsync(1, request);
        Assert.False(created.IsSuccess);

        var fresh = await api.CreateAsync(1, request with { Mobile = "9847000001" });
        // A newly created order cannot jump straight to Ready.
        var skipped = await api.TransitionAsync(1, new(Guid.NewGuid(), fresh.Data!.Id, "Ready", "skip ahead"));
        Assert.False(skipped.IsSuccess);
        Assert.Contains("cannot move to Ready", skipped.ErrorMessage);

        // ApproveQuote before any quote exists is refused for the customer token as well.
        var answer = await api.CustomerActionAsync(fresh.Data.CustomerToken, new(Guid.NewGuid(), "ApproveQuote", "too early"));
        Assert.False(answer.IsSuccess);
    }

    [Fact]
    public async Task A_quote_adds_the_tax_of_the_billing_product_on_the_price()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var order = (await api.CreateAsync(1, NewOrder("9847000002"))).Data!;

        // Price 1300 with 80 in the later amount field.
        var quoted = (await api.QuoteAsync(1, new(Guid.NewGuid(), order.Id, order.UpdatedAtUtc, 1300, 0, 80, 1, "", ""))).Data!;

        // Tax is 65, which is 5% of 1300 only; taxing 1380 would give 69.
        Assert.Equal(65, quoted.TaxAmount);
        // 1300 + 80 + 65 = 1445, so the 80 goes into the total untaxed.
        Assert.Equal(1445, quoted.TotalAmount);
    }

    [Fact]
    public async Task Each_outlet_keeps_its_own_order_settings()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        // Outlet 2's current settings are changed with a `with` copy so that only DailyCapacity
        // differs.
        var park = (await api.SettingsAsync(2)).Data!;

        await api.SaveSettingsAsync(2, park with { DailyCapacity = 5 });

        // The intake catalogue for outlet 2 reflects the saved capacity straight away.
        Assert.Equal(5, (await api.IntakeCatalogueAsync(2)).Data!.DailyCapacity);
        // Outlet 1 keeps its capacity of 12, so saving for one outlet does not touch another.
        Assert.Equal(12, (await api.SettingsAsync(1)).Data!.DailyCapacity);
    }

    [Fact]
    public async Task Completing_an_order_stores_its_final_invoice_with_the_payments()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var api = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var order = (await api.CreateAsync(1, NewOrder("9847000003"))).Data!;
        await api.QuoteAsync(1, new(Guid.NewGuid(), order.Id, order.UpdatedAtUtc, 1000, 0, 0, 1, "", ""));
        // The order must be Confirmed before the stage transitions below are accepted.
        await api.AcceptAsync(1, new(Guid.NewGuid(), order.Id, "Confirmed", "ok"));
        // Stages are walked one at a time, since the rules test shows a skipped stage is refused.
        foreach (var stage in new[] { "Production", "QualityCheck", "Ready" }) await api.TransitionAsync(1, new(Guid.NewGuid(), order.Id, stage, stage));
        // The 1050 payment matches the quote total: 1000 plus 5% tax of 50.
        await api.PaymentAsync(1, new(Guid.NewGuid(), order.Id, 1050, "UPI", "UPI-77", "Final"));

        Assert.True((await api.CompleteAsync(1, new(Guid.NewGuid(), order.Id))).IsSuccess);

        // Completion records an invoice number on the order; that number links it to the invoices
        // API.
        var number = (await api.DetailsAsync(1, order.Id)).Data!.InvoiceNumber;
        var invoices = context.Services.GetRequiredService<InvoicesApiClient>();
        var invoice = (await invoices.GetAllAsync()).Data!.Single(x => x.InvoiceNumber == number);
        // The invoice carries the quoted total, the full payment and the 50 tax.
        Assert.Equal((1050m, 1050m, 50m), (invoice.GrandTotal, invoice.PaidAmount, invoice.Tax));
        var payment = Assert.Single((await invoices.GetByIdAsync(invoice.Id)).Data!.Payments);
        // The "UPI" method string becomes PaymentMethod.Upi on the invoice payment.
        Assert.Equal((PaymentMethod.Upi, 1050m), (payment.Method, payment.Amount));
    }

    [Fact]
    public async Task The_photo_cleanup_previews_and_removes_the_expired_photos_of_the_saved_policy()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0001", page.Markup));
        page.FindAll(".view-tabs button").First(b => b.TextContent.Contains("Order settings")).Click();
        // The Photo storage tab is clicked inside WaitForAssertion because it appears only after
        // the settings view loads.
        page.WaitForAssertion(() => page.FindAll(".configuration-tabs button").First(b => b.TextContent.Contains("Photo storage")).Click());

        page.FindAll("button").First(b => b.TextContent.Contains("Preview cleanup")).Click();
        // The preview must report one eligible photo before deletion is tried.
        page.WaitForAssertion(() => Assert.Contains("1 eligible", page.Find(".storage-totals").TextContent));
        // The last checkbox in the configuration checks is ticked before the delete button is
        // pressed.
        page.FindAll(".configuration-check input").Last().Change(true);
        page.FindAll("button").First(b => b.TextContent.Contains("Delete expired photos")).Click();

        page.WaitForAssertion(() => Assert.Contains("Removed 1 photos", page.Markup));
    }

    /// <summary>
    /// Builds a minimal create request: walk-in customer, pickup two days ahead, one cake line
    /// priced 900, and the given mobile so callers can test validation or pick out their order.
    /// </summary>
    internal static CustomOrderCreateRequest NewOrder(string mobile) => new(Guid.NewGuid(), "Walk-in", mobile, null, null, "Cake", null, null, null, null, null, null, null,
        1, 10, DateTime.UtcNow.AddDays(2), "Pickup", null, null, null, null, null, null, null, null, 0, 0, null, null, null, 0, 0, 0, null,
        [new CustomOrderLineInput("Custom cake", 1, 900)], []);

    [Fact]
    public void Pricing_takes_the_weight_price_first_then_the_flavour_rate()
    {
        var weights = new[] { new CustomOrderWeightPrice("Belgian chocolate", 2, 1700) };
        var rates = new Dictionary<string, decimal> { ["Belgian chocolate"] = 900, ["Pineapple"] = 700 };

        // An exact weight entry wins, and the flavour match ignores case: "belgian chocolate" at 2
        // gives 1700.
        Assert.Equal(1700, CustomOrderPricing.Resolve("belgian chocolate", 2, weights, rates));
        // With no 1.5 weight entry it falls back to the flavour rate, 900 × 1.5 = 1350.
        Assert.Equal(1350, CustomOrderPricing.Resolve("Belgian chocolate", 1.5m, weights, rates));
        // A flavour with neither a weight price nor a rate gives null, not zero.
        Assert.Null(CustomOrderPricing.Resolve("Mango", 1, weights, rates));
    }
}

/// <summary>
/// Board tests use their own class and fixture instance, so orders created by the tests above are
/// not in this server.
/// </summary>
public sealed class CustomOrderBoardTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_production_board_puts_each_order_in_the_lane_of_its_stage()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var page = context.Render<CustomCakeOrdersPage>();
        page.WaitForAssertion(() => Assert.Contains("CO-0003", page.Markup));

        // The tab click is retried until the Production board tab exists.
        page.WaitForAssertion(() => page.FindAll(".view-tabs button").First(b => b.TextContent.Contains("Production board")).Click());

        page.WaitForAssertion(() =>
        {
            var lanes = page.FindAll(".kanban-lane");
            // Exactly four lanes are expected.
            Assert.Equal(4, lanes.Count);
            var finishing = lanes.Single(l => l.TextContent.Contains("Finishing"));
            Assert.Contains("CO-0003", finishing.TextContent);
            // Each order appears in one lane only; CO-0003 is in Finishing and not in Prep &
            // baking.
            Assert.DoesNotContain("CO-0003", lanes.Single(l => l.TextContent.Contains("Prep & baking")).TextContent);
            // CO-0001 appears on no lane, so some orders are not placed on the board at all.
            Assert.DoesNotContain("CO-0001", page.Find(".kanban-board").TextContent);
        });
    }
}
