/*
 * Exercises the customer short-link portal, where a customer enters a mobile, receives a code by
 * SMS and sees the linked document only after entering it. RequestCodeAsync drives the mobile
 * step, and LastCodeAsync then reads the code from StandInServer's local SMS inbox, so the tests
 * call them in that order. Further tests approve a design proof through a link made for a new
 * order, end the viewing session when its grant expires, and show a promotion only inside its time
 * window.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Pages;
using POS.Shared.Components.Shared;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Customers;

public sealed class CustomerPortalTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_short_link_shows_the_document_after_the_sms_code_and_refuses_a_wrong_code()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        // RPR1004 opens a repair document whose text must stay hidden until the code is verified.
        var page = context.Render<CustomerShortLinkPage>(p => p.Add(x => x.Code, "RPR1004"));
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#customer-mobile")));
        Assert.DoesNotContain("Charging port loose", page.Markup);

        await RequestCodeAsync(page);
        // A wrong code is refused and the document stays hidden.
        page.Find(".short-card form input").Change("000000");
        page.Find(".short-card form").Submit();
        page.WaitForAssertion(() => Assert.Contains("The code is invalid or expired", page.Markup));
        Assert.DoesNotContain("Charging port loose", page.Markup);

        // The newest inbox entry holds the code that RequestCodeAsync just had sent.
        page.Find(".short-card form input").Change(await LastCodeAsync());
        page.Find(".short-card form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Charging port loose", page.Markup));
        Assert.Contains("Replace charging port", page.Markup);
    }

    [Fact]
    public async Task The_customer_approves_a_design_proof_through_the_short_link()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var orders = context.Services.GetRequiredService<CustomOrdersApiClient>();
        var order = (await orders.CreateAsync(1, CustomOrderTests.NewOrder("9847066605"))).Data!;
        // The order is quoted, accepted and given a proof with one file, so the customer has a
        // design to approve.
        await orders.QuoteAsync(1, new(Guid.NewGuid(), order.Id, order.UpdatedAtUtc, 900, 0, 0, 0, "", ""));
        await orders.AcceptAsync(1, new(Guid.NewGuid(), order.Id, "Confirmed", "ok"));
        await orders.ProofAsync(1, new(Guid.NewGuid(), order.Id, "Proof", [new("Proof", "", "proof.png", "image/png", "", 1, "AA==")]));
        var link = (await context.Services.GetRequiredService<CustomerDocumentsApiClient>().OrderLinkAsync(order.CustomerToken)).Data!;
        // The page takes as its code the part of the link from the fourth character on.
        var page = context.Render<CustomerShortLinkPage>(p => p.Add(x => x.Code, link[3..]));
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#customer-mobile")));
        await RequestCodeAsync(page, "9847066605");
        page.Find(".short-card form input").Change(await LastCodeAsync());
        page.Find(".short-card form").Submit();

        // The check box appears only after verification, so the wait retries ticking it until it
        // exists.
        page.WaitForAssertion(() => page.Find(".estimate-confirm input").Change(true));
        page.FindAll("button").First(b => b.TextContent.Contains("Approve design")).Click();

        page.WaitForAssertion(() => Assert.Contains("Your approval was received", page.Markup));
        // The approval is stored: the customer view reports the proof as Approved.
        Assert.Equal("Approved", (await orders.CustomerViewAsync(order.CustomerToken)).Data!.ProofStatus);
    }

    [Fact]
    public async Task The_viewing_session_ends_when_the_grant_expires()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn, services =>
            services.AddHttpClient(ApiRoutes.HttpClientName).AddHttpMessageHandler(() => new ShortGrant()));
        var page = context.Render<CustomerShortLinkPage>(p => p.Add(x => x.Code, "RPR1004"));
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#customer-mobile")));
        await RequestCodeAsync(page);
        page.Find(".short-card form input").Change(await LastCodeAsync());
        page.Find(".short-card form").Submit();
        page.WaitForAssertion(() => Assert.Contains("Charging port loose", page.Markup));

        // The longer wait covers the one-second grant running out; afterwards the document is gone
        // and the mobile prompt is back.
        page.WaitForAssertion(() => Assert.Contains("Your viewing session has expired.", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Charging port loose", page.Markup);
        Assert.NotNull(page.Find("#customer-mobile"));
    }

    [Fact]
    public async Task The_portal_shows_the_promotion_only_inside_its_window()
    {
        var now = new DateTime(2026, 12, 10, 12, 0, 0, DateTimeKind.Utc);
        var promotion = new CustomerPortalSettingsDto { PromotionsEnabled = true, PromotionTitle = "Festive cakes", StartsAtUtc = now.AddDays(-1), EndsAtUtc = now.AddDays(1) };
        // The window is open at a time between its bounds, closed at the end instant itself and
        // closed two days before the start.
        Assert.True(promotion.IsLive(now));
        Assert.False(promotion.IsLive(now.AddDays(1)));
        Assert.False(promotion.IsLive(now.AddDays(-2)));
        // A disabled promotion is not live; an enabled one with no bounds set is live.
        Assert.False(new CustomerPortalSettingsDto { PromotionsEnabled = false }.IsLive(now));
        Assert.True(new CustomerPortalSettingsDto { PromotionsEnabled = true }.IsLive(now));

        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var live = context.Render<CustomerPortalExtras>(p => p.Add(x => x.Settings, new CustomerPortalSettingsDto
        {
            PromotionsEnabled = true, PromotionTitle = "Festive cakes", ShoppingUrl = "https://shop.example.com", StartsAtUtc = DateTime.UtcNow.AddDays(-1), OpeningHours = "9 am to 9 pm"
        }).Add(x => x.ShopName, "Main Outlet"));
        Assert.Contains("Festive cakes", live.Markup);
        Assert.Contains("9 am to 9 pm", live.Markup);
        // Re-rendered with a window that ended a day ago, the extras drop the promotion title.
        live.Render(p => p.Add(x => x.Settings, new CustomerPortalSettingsDto { PromotionsEnabled = true, PromotionTitle = "Festive cakes", ShoppingUrl = "https://shop.example.com", EndsAtUtc = DateTime.UtcNow.AddDays(-1) }));
        Assert.DoesNotContain("Festive cakes", live.Markup);
    }

    /// <summary>
    /// The default mobile contains a space, and the form still accepts it and sends a code.
    /// </summary>
    private async Task RequestCodeAsync(IRenderedComponent<CustomerShortLinkPage> page, string mobile = "98470 66604")
    {
        page.Find("#customer-mobile").Change(mobile);
        page.Find(".short-card form").Submit();
        page.WaitForAssertion(() => Assert.Contains("a code has been sent", page.Markup));
        await Task.CompletedTask;
    }

    private async Task<string> LastCodeAsync()
    {
        var inbox = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<JsonArray>("api/sms/local-inbox");
        // Takes the code of the newest entry, so any other SMS sent in between would change which
        // code is read.
        return (string)inbox![^1]!["code"]!;
    }

    /// <summary>Shortens the viewing session the stand-in grants to one second.</summary>
    private sealed class ShortGrant : DelegatingHandler
    {
        /// <summary>
        /// Passes the request on, then for a successful verify call rewrites the grant to expire
        /// one second from now.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            if (request.RequestUri!.AbsolutePath.EndsWith("/verify") && response.IsSuccessStatusCode)
            {
                var grant = await response.Content.ReadFromJsonAsync<CustomerLinkGrantDto>(cancellationToken);
                grant!.ExpiresAt = DateTime.UtcNow.AddSeconds(1);
                // The body was read by ReadFromJsonAsync, so new content holding the changed grant
                // is put in its place.
                response.Content = JsonContent.Create(grant);
            }

            return response;
        }
    }
}
