using System.Text.Json.Nodes;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Services;
using POS.Web.Services;
using static POS.Tests.Billing.BillingHarness;

namespace POS.Tests.Billing;

public sealed class BillingStartTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_sale_is_refused_until_the_cashier_opens_a_shift()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        await pos.PutAsync("api/shifts/current", new { outletId = 1, status = "Not Open" });
        var page = pos.Open<BillingPage>("/retail-pos");
        page.WaitForAssertion(() => Assert.Contains("Open a shift for Main Outlet before starting Retail POS.", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Empty(page.FindAll(".pos-product-card"));

        Click(page, "Charge");
        pos.WaitForSnackbar("Open your shift for this outlet before billing.");
        Click(page, "Open shift");
        Click(pos.Dialogs, "Open Shift");

        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".pos-product-card")), TimeSpan.FromSeconds(10));
        pos.WaitForSnackbar("Shift opened. Billing is ready.");
        var shift = await pos.WaitForDocumentAsync("api/shifts/current", document => document["status"]!.GetValue<string>() == "Open");
        Assert.Equal(1, shift["outletId"]!.GetValue<int>());
    }

    [Fact]
    public async Task The_staff_pin_dial_returns_the_pin_typed_on_its_keys()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var dialog = await pos.Dialogs.InvokeAsync(() => pos.Context.Services.GetRequiredService<IDialogService>().ShowAsync<StaffPinDialDialog>("PIN"));
        foreach (var digit in "2580")
        {
            pos.Dialogs.FindAll("button").First(button => button.TextContent.Trim() == digit.ToString()).Click();
        }

        Assert.True(Button(pos.Dialogs, "Use PIN").HasAttribute("disabled") is false);
        Click(pos.Dialogs, "Use PIN");
        var result = await dialog.Result;
        Assert.Equal("2580", result!.Data);
    }
}

/// <summary>Each case rewrites the stand-in's workspace experience, so these keep a stand-in of their own.</summary>
public sealed class PosEntryPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_pos_entry_routes_by_business_profile_and_app()
    {
        var cases = new (string Profile, string Preferred, bool Food, bool Retail, string App, string Destination)[]
        {
            ("RESTAURANT", "Food", true, true, "WEB_POS", "/billing"),
            ("GENERAL_RETAIL", "Retail", false, true, "WEB_POS", "/retail-pos"),
            ("GST_BILLING", "Retail", false, true, "WEB_POS", "/gst-billing"),
            ("RESTAURANT", "Food", true, true, "TABLET_POS", "/retail-pos"),
            ("RESTAURANT", "Food", true, false, "TABLET_POS", "/mobile-pos-unavailable"),
            ("RESTAURANT", "Food", false, false, "WEB_POS", "/dashboard")
        };

        foreach (var (profile, preferred, food, retail, app, destination) in cases)
        {
            await using var pos = await BillingHarness.StartAsync(standIn, new Shell(app));
            await pos.PutAsync("api/workspace/experience", new { businessProfileCode = profile, preferredPosExperience = preferred, canUseFoodPos = food, canUseRetailPos = retail });
            var navigation = pos.Context.Services.GetRequiredService<NavigationManager>();

            pos.Open<PosEntryPage>("/pos");

            pos.Dialogs.WaitForAssertion(() => Assert.EndsWith(destination, navigation.Uri), TimeSpan.FromSeconds(10));
        }
    }

    private sealed class Shell(string appCode) : IAppShellProfile
    {
        private readonly WebAppShellProfile _web = new();
        public string AppCode => appCode;
        public string ShellClass => _web.ShellClass;
        public string DefaultAuthenticatedRoute => _web.DefaultAuthenticatedRoute;
        public bool IsPhone => false;
        public bool IsTablet => appCode == "TABLET_POS";
        public bool IsDesktopLike => appCode != "TABLET_POS";
        public string WorkspaceLabel => _web.WorkspaceLabel;
        public string NavigationHint => _web.NavigationHint;
        public bool SupportsOutletHub => false;
        public string ProductName => _web.ProductName;
        public string ProductVersion => _web.ProductVersion;
        public string PlatformLabel => _web.PlatformLabel;
    }
}
