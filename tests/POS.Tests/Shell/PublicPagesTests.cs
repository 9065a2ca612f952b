using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Pages;
using POS.Web.Components;

namespace POS.Tests.Shell;

public sealed class PublicPagesTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Pricing_cycle_toggle_changes_the_plan_links_and_captions()
    {
        await using var shell = ShellContext.Anonymous(standIn);
        // The page chooses its content from the current path, so the URI is set before rendering.
        shell.Bunit.Services.GetRequiredService<NavigationManager>().NavigateTo("/pricing");
        var page = shell.Bunit.Render<MarketingSolutionPage>();

        // Before any click the annual cycle is selected, as the recommended plan's link shows.
        Assert.Equal("/contact?plan=BUSINESS&cycle=Annual", page.Find(".mkt-plan-card.is-recommended a").GetAttribute("href"));
        page.FindAll(".mkt-billing-toggle button").Single(b => b.TextContent.Contains("MONTHLY")).Click();

        Assert.Contains("MONTHLY", page.Find(".mkt-billing-toggle button.is-selected").TextContent);
        Assert.Equal("/contact?plan=BUSINESS&cycle=Monthly", page.Find(".mkt-plan-card.is-recommended a").GetAttribute("href"));
        Assert.Contains("Flexible monthly billing", page.Find(".mkt-plan-card.is-recommended").TextContent);
        // The trial stays a trial whatever the cycle.
        Assert.Equal("/contact?plan=TRIAL&cycle=Trial", page.Find(".mkt-plan-card a").GetAttribute("href"));
    }

    [Theory]
    [InlineData("/solutions/retail-pos", "retail-pos", "A scan-first counter")]
    [InlineData("/solutions/no-such-page", "no-such-page", "Serve every table")]
    [InlineData("/support", null, "Operational help")]
    public async Task Slug_or_path_picks_the_page_and_an_unknown_slug_falls_back_to_restaurant_pos(string path, string? slug, string heading)
    {
        await using var shell = ShellContext.Anonymous(standIn);
        shell.Bunit.Services.GetRequiredService<NavigationManager>().NavigateTo(path);

        var page = shell.Bunit.Render<MarketingSolutionPage>(p => p.Add(x => x.Slug, slug));

        Assert.StartsWith(heading, page.Find("h1").TextContent);
        Assert.Empty(page.FindAll(".mkt-pricing"));
    }

    [Fact]
    public async Task Moving_between_the_public_pages_shows_each_page()
    {
        await using var shell = ShellContext.Anonymous(standIn);
        var navigation = shell.Bunit.Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/pricing");
        var routes = shell.Bunit.Render<Routes>();
        routes.WaitForAssertion(() => Assert.StartsWith("Start with the capabilities", routes.Find("h1").TextContent));

        // Navigating inside InvokeAsync runs on the renderer's dispatcher, so the router
        // re-renders for the new location.
        await routes.InvokeAsync(() => navigation.NavigateTo("/contact"));
        routes.WaitForAssertion(() => Assert.StartsWith("Tell us how your counters work", routes.Find("h1").TextContent));
        await routes.InvokeAsync(() => navigation.NavigateTo("/support"));
        routes.WaitForAssertion(() => Assert.StartsWith("Operational help", routes.Find("h1").TextContent));
    }

    [Fact]
    public async Task Password_recovery_sends_a_code_and_resets_the_password_for_the_next_sign_in()
    {
        await using var shell = ShellContext.Anonymous(standIn);
        var page = await RequestCodeAsync(shell.Bunit.Render<PasswordRecoveryPage>());

        var outbox = await shell.Api.GetFromJsonAsync<List<OutboxMessage>>("api/stand-in/sms-outbox");
        // The newest outbox message is the one just requested and its first six characters are the
        // code; they are followed by the new password and its confirmation.
        await FillAsync(page, outbox!.Last().Text[..6], "Recovered@1", "Recovered@1");
        await PressAsync(page, "Change password");

        page.WaitForAssertion(() => Assert.Equal("Password changed. Please sign in with your new password.", page.Find("[role=status]").TextContent));
        await using var signedIn = await ShellContext.SignedInAsync(standIn, "owner", "Recovered@1");
    }

    [Fact]
    public async Task Password_recovery_refuses_a_mismatched_confirmation_and_a_wrong_code()
    {
        await using var shell = ShellContext.Anonymous(standIn);
        var page = await RequestCodeAsync(shell.Bunit.Render<PasswordRecoveryPage>());

        await FillAsync(page, "000000", "One@1", "Other@2");
        await PressAsync(page, "Change password");
        page.WaitForAssertion(() => Assert.Equal("The passwords do not match.", page.Find("[role=status]").TextContent));

        await FillAsync(page, "000000", "One@1", "One@1");
        await PressAsync(page, "Change password");
        page.WaitForAssertion(() => Assert.Equal("The verification code is not valid or has expired.", page.Find("[role=status]").TextContent));
        // Three inputs after both refusals show that the page stays on the reset step.
        Assert.Equal(3, page.FindAll("input").Count);
    }

    private static async Task<IRenderedComponent<PasswordRecoveryPage>> RequestCodeAsync(IRenderedComponent<PasswordRecoveryPage> page)
    {
        page.WaitForAssertion(() => Assert.Single(page.FindAll("input")));
        await FillAsync(page, "owner");
        await PressAsync(page, "Send verification code");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("input").Count));
        return page;
    }

    private static async Task FillAsync(IRenderedComponent<PasswordRecoveryPage> page, params string[] values)
    {
        for (var i = 0; i < values.Length; i++)
        {
            // A per-iteration copy, so each lambda reads its own index rather than the shared loop
            // variable.
            var index = i;
            await page.InvokeAsync(() => page.FindAll("input")[index].Change(values[index]));
        }
    }

    private static Task PressAsync(IRenderedComponent<PasswordRecoveryPage> page, string text) =>
        page.InvokeAsync(() => page.FindAll("button").Single(b => b.TextContent == text).Click());

    private sealed record OutboxMessage(string UserName, string Text);
}
