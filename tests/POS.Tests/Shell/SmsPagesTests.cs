using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Shell;

public sealed class SmsPagesTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Superadmin_saves_the_provider_connection_and_a_notification_mapping()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn, "superadmin", "Super@123");
        var page = shell.Bunit.Render<SmsProviderSettingsPage>();
        page.WaitForAssertion(() => Assert.Contains("MSG91", page.Find(".provider-card h2").TextContent));

        await page.InvokeAsync(() => page.Find("input[type=password]").Change("msg91-key"));
        await page.InvokeAsync(() => page.FindAll("button").Single(b => b.TextContent.Contains("Save provider connection")).Click());

        page.WaitForAssertion(() => Assert.Contains("MSG91 settings saved.", page.Find(".mud-alert").TextContent));
        var saved = await shell.Api.GetFromJsonAsync<SmsProviderConfigDto>("api/sms/provider");
        // The saved configuration reports that a key exists but returns it blank, and the page
        // shows the saved-key hint instead of the value.
        Assert.Equal((true, ""), (saved!.HasApiKey, saved.ApiKey));
        Assert.Contains("A key is saved securely", page.Markup);
    }

    [Theory]
    [InlineData("superadmin", "Super@123", true)]
    [InlineData("owner", "Owner@123", false)]
    public async Task Provider_page_is_for_the_superadmin_role_only(string userName, string password, bool allowed)
    {
        await using var shell = await ShellContext.SignedInAsync(standIn, userName, password);

        // Mirrors the router: the cascading state feeds AuthorizeRouteView, which applies the
        // page's authorization with the real services that ShellContext registers and renders NOT
        // AUTHORIZED when refused.
        var view = shell.Bunit.Render<CascadingAuthenticationState>(p => p.AddChildContent<AuthorizeRouteView>(route => route
            .Add(r => r.RouteData, new RouteData(typeof(SmsProviderSettingsPage), new Dictionary<string, object?>()))
            .Add(r => r.NotAuthorized, (RenderFragment<AuthenticationState>)(_ => b => b.AddContent(0, "NOT AUTHORIZED")))));

        view.WaitForAssertion(() => Assert.Equal(allowed, view.Markup.Contains("SMS provider</h1>")));
        Assert.Equal(!allowed, view.Markup.Contains("NOT AUTHORIZED"));
    }

    [Fact]
    public async Task Owner_sees_usage_by_outlet_and_switches_automatic_reminders_on()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn);
        // Reminders are allowed and assigned to Main Outlet before render, so the switch can be
        // turned on.
        await shell.Api.PutAsJsonAsync("api/sms/owner-usage/reminders", new SmsReminderPolicyDto { Allowed = true, AssignedOutlets = ["Main Outlet"] });
        var page = shell.Bunit.Render<SmsOwnerUsagePage>();
        page.WaitForAssertion(() => Assert.Contains("segments remaining · BUSINESS", page.Find(".usage-metrics").TextContent));
        Assert.Equal(["Billing"], page.FindAll(".usage-modules h3").Select(h => h.TextContent));

        // Picks value 1 in the outlet select by raising its ValueChanged, which adds the Repairs
        // module to the list.
        await page.InvokeAsync(() => page.FindComponent<MudBlazor.MudSelect<int>>().Instance.ValueChanged.InvokeAsync(1));
        Assert.Equal(["Billing", "Repairs"], page.FindAll(".usage-modules h3").Select(h => h.TextContent));

        await page.InvokeAsync(() => page.Find(".mud-switch input").Change(true));
        await page.InvokeAsync(() => page.FindAll("button").Single(b => b.TextContent.Contains("Save reminder schedule")).Click());

        page.WaitForAssertion(() => Assert.Contains("Reminder schedule saved.", page.Markup));
        Assert.True((await shell.Api.GetFromJsonAsync<SmsReminderPolicyDto>("api/sms/owner-usage/reminders"))!.Enabled);
    }

    [Fact]
    public async Task Usage_counts_the_codes_sent_for_the_business_at_the_plan_price_once_the_provider_is_on()
    {
        await using var admin = await ShellContext.SignedInAsync(standIn, "superadmin", "Super@123");
        // The provider is enabled first, so the recovery requests below send codes that count as
        // usage.
        await admin.Bunit.Services.GetRequiredService<SmsApiClient>().SaveProviderAsync(new SmsProviderConfigDto { Enabled = true, ApiKey = "msg91-key" });
        foreach (var user in new[] { "owner", "owner", "gst" })
        {
            // Two codes go to owner and one goes to gst.
            await admin.Api.PostAsJsonAsync("api/account-recovery/request", new { userName = user });
        }

        await using var shell = await ShellContext.SignedInAsync(standIn);
        var page = shell.Bunit.Render<SmsOwnerUsagePage>();

        // The GST business's code is not Demo Foods's: two segments at ₹0.25.
        page.WaitForAssertion(() => Assert.Contains("998 segments remaining", page.Find(".usage-metrics").TextContent));
        // ₹0.50 is two segments at ₹0.25, and the two accepted password reset rows match the two
        // owner codes.
        Assert.Contains("₹0.50", page.Find(".usage-metrics").TextContent);
        Assert.Equal(2, page.FindAll("tbody tr").Count(r => r.TextContent.Contains("Password reset code") && r.TextContent.Contains("Accepted")));
        Assert.DoesNotContain("SMS delivery is currently unavailable", page.Markup);
    }

    [Theory]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    [InlineData(false, false, true)]
    public async Task Reminder_switch_is_locked_only_when_not_allowed_and_not_on(bool allowed, bool enabled, bool locked)
    {
        await using var shell = await ShellContext.SignedInAsync(standIn);
        await shell.Api.PutAsJsonAsync("api/sms/owner-usage/reminders", new SmsReminderPolicyDto { Allowed = allowed, Enabled = enabled });

        var page = shell.Bunit.Render<SmsOwnerUsagePage>();

        // Of the three cases only the one that is neither allowed nor enabled locks the switch, so
        // an owner can still switch off a schedule that is on.
        page.WaitForAssertion(() => Assert.Equal(locked, page.Find(".mud-switch input").HasAttribute("disabled")));
        // The hint appears whenever reminders are not allowed, whether or not the switch is
        // locked.
        Assert.Equal(!allowed, page.Markup.Contains("You can still turn off an existing schedule."));
    }
}
