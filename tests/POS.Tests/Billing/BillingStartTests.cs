/*
 * Covers the work around a sale: opening and closing shifts with cash counts, held-bill counts on
 * shift reports, the staff PIN keypad, routing from the POS entry page, and print dispatch and
 * retention. Shift and print cases call the typed API clients from the test context's services
 * directly. UI steps go through the harness's click helpers. CountAsync and Sell are the shared
 * steps of the shift test, and Shell gives the entry-page test a chosen app code. Each class takes
 * its own StandInServer fixture, shared only by the tests inside it.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Web.Services;
using static POS.Tests.Billing.BillingHarness;

namespace POS.Tests.Billing;

public sealed class BillingStartTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_shift_opened_at_the_counter_bills_under_it_and_closes_with_its_totals_and_variance()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var shifts = pos.Context.Services.GetRequiredService<ShiftsApiClient>();
        Assert.True((await shifts.CloseAsync(new CloseShiftDto { ShiftId = 1, CountedCash = 1000m })).IsSuccess); // the seed's open shift
        var page = pos.Open<BillingPage>("/retail-pos");
        // With the seed's shift closed, the page names the outlet, shows no products and refuses
        // Charge.
        page.WaitForAssertion(() => Assert.Contains("Open a shift for Main Outlet before starting Retail POS.", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Empty(page.FindAll(".pos-product-card"));
        Click(page, "Charge");
        pos.WaitForSnackbar("Open your shift for this outlet before billing.");

        Click(page, "Open shift");
        Click(pos.Dialogs, "Count Denominations");
        // One note in the first counted row sets an opening cash of 500.
        await CountAsync(pos, (1, 1)); // 1 x 500
        Click(pos.Dialogs, "Open Shift");
        pos.WaitForSnackbar("Shift opened. Billing is ready.");
        Sell(pos, page, "Masala Chai", "Cash"); // 42.00
        Sell(pos, page, "Paneer Tikka", "UPI"); // 231.00

        Click(page, "Close shift");
        // Expected cash is the opening 500 plus the 42 cash sale. The 231 UPI sale adds nothing to
        // the drawer, so counting 540 gives a variance of -2.
        await CountAsync(pos, (3, 5), (5, 2)); // 5 x 100 + 2 x 20 = 540 against 542 expected
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Confirm shift closing", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        Click(pos.Dialogs, "Confirm & Close Shift");
        // The closing summary reports the shift's two invoices. After it, the page offers to open
        // a shift again.
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("2 invoice(s) loaded", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        page.WaitForAssertion(() => Assert.NotNull(Button(page, "Open shift")), TimeSpan.FromSeconds(10));

        // The first entry of the outlet's history is the shift just closed. Its total sales of 273
        // are 42 + 231.
        var closed = (await shifts.GetHistoryAsync(1)).Data!.First();
        Assert.Equal(("Closed", 2, 273m, 42m, 231m), (closed.Status, closed.InvoiceCount, closed.TotalSales, closed.CashSales, closed.UpiSales));
        Assert.Equal((500m, 542m, 540m, -2m), (closed.OpeningCash, closed.ExpectedCash, closed.CountedCash, closed.CashVariance));
        Assert.False((await shifts.GetCurrentAsync(1)).Data!.HasOpenShift);
    }

    [Fact]
    public async Task The_shift_report_counts_its_outlets_held_bills_still_open()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var (shifts, held) = (pos.Context.Services.GetRequiredService<ShiftsApiClient>(), pos.Context.Services.GetRequiredService<ParkedBillsApiClient>());
        // A new shift on outlet 2 with three held bills: T1 stays open, T2 is recalled, and T3
        // belongs to outlet 1.
        var shift = (await shifts.OpenAsync(new OpenShiftDto { OutletId = 2, OpeningCash = 500m })).Data!;
        var open = (await held.CreateAsync(new UpsertParkedBillDto { OutletId = 2, Token = "T1" })).Data!;
        Assert.True((await held.RecallAsync((await held.CreateAsync(new UpsertParkedBillDto { OutletId = 2, Token = "T2" })).Data!.Id)).IsSuccess);
        Assert.True((await held.CreateAsync(new UpsertParkedBillDto { OutletId = 1, Token = "T3" })).IsSuccess);

        var closed = (await shifts.CloseAsync(new CloseShiftDto { ShiftId = shift.Id!.Value, CountedCash = 500m })).Data!;
        // Only T1 counts, since it is both still open and on the shift's outlet.
        Assert.Equal(1, closed.OpenParkedBills);

        // A closed shift keeps the count it had at its close.
        Assert.True((await held.RecallAsync(open.Id)).IsSuccess);
        Assert.Equal(1, (await shifts.GetByIdAsync(shift.Id!.Value)).Data!.OpenParkedBills);
    }

    /// <summary>
    /// Sets counts in the denomination dialog by firing each field's ValueChanged, then takes the
    /// summed amount with Use total. Rows are positions in the dialog's list of numeric fields, so
    /// reordering the dialog's rows changes which note a count lands on.
    /// </summary>
    private static async Task CountAsync(BillingHarness pos, params (int Row, int Count)[] counts)
    {
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Cash Denominations", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        var fields = pos.Dialogs.FindComponents<MudNumericField<int>>();
        foreach (var (row, count) in counts)
        {
            // InvokeAsync runs the callback on the renderer's dispatcher, where component
            // callbacks must run.
            await fields[row].InvokeAsync(() => fields[row].Instance.ValueChanged.InvokeAsync(count));
        }

        Click(pos.Dialogs, "Use total");
    }

    /// <summary>
    /// Sells one product with the given tender through the whole charge flow. It returns only once
    /// the cart is empty, so calls can follow one another.
    /// </summary>
    private static void Sell(BillingHarness pos, IRenderedComponent<BillingPage> page, string product, string tender)
    {
        // Product cards appear only while a shift is open, so this wait also holds back a sale
        // started too early.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".pos-product-card")), TimeSpan.FromSeconds(10));
        ClickCard(page, ".pos-product-card", product);
        Click(page, tender);
        Click(page, "Charge");
        Click(pos.Dialogs, "Charge");
        Click(pos.Dialogs, "Done");
        page.WaitForAssertion(() => Assert.Contains("Add items to start the bill.", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task The_staff_pin_dial_returns_the_pin_typed_on_its_keys()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        // The dial is shown through the dialog service on the dialog host's dispatcher. Its result
        // is awaited only after the keys are pressed.
        var dialog = await pos.Dialogs.InvokeAsync(() => pos.Context.Services.GetRequiredService<IDialogService>().ShowAsync<StaffPinDialDialog>("PIN"));
        foreach (var digit in "2580")
        {
            // Each key is matched by its exact trimmed text and pressed once per digit.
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
        // Each row pairs a business profile and its permissions with an app code, plus the route
        // the entry page must reach. A restaurant tablet with retail goes to /retail-pos and
        // without retail to the unavailable page. A web account with neither POS lands on the
        // dashboard.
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
            // A fresh harness per row, since the shell profile is handed in at start and the PUT
            // below rewrites the workspace experience.
            await using var pos = await BillingHarness.StartAsync(standIn, new Shell(app));
            await pos.PutAsync("api/workspace/experience", new { businessProfileCode = profile, preferredPosExperience = preferred, canUseFoodPos = food, canUseRetailPos = retail });
            var navigation = pos.Context.Services.GetRequiredService<NavigationManager>();

            pos.Open<PosEntryPage>("/pos");

            // The wait polls on the dialog host's render but checks only the navigation manager's
            // URI.
            pos.Dialogs.WaitForAssertion(() => Assert.EndsWith(destination, navigation.Uri), TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// Takes all values from the web profile except the app code and the tablet and desktop flags,
    /// which follow the app code. It also reports no phone and no outlet hub.
    /// </summary>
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

/// <summary>Bridge heartbeats and queued jobs are the stand-in's state, so these keep a stand-in of their own.</summary>
public sealed class PrintDispatchTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Dispatch_says_whether_a_bridge_of_the_outlet_is_online_and_a_repeated_key_gets_the_queued_job()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var print = pos.Context.Services.GetRequiredService<PrintDispatchApiClient>();
        // This request carries an idempotency key, so sending it twice must return the same queued
        // job.
        var job = new PrintJobRequestDto { OutletId = 1, PrintType = "Invoice", ReferenceNumber = "INV-9", IdempotencyKey = "invoice:9" };

        var offline = (await print.DispatchAsync(job)).Data!;
        // No bridge has sent a heartbeat yet, so the outlet counts as offline.
        Assert.False(offline.IsBridgeOnline);
        Assert.Equal(offline.PrintJobId, (await print.DispatchAsync(job)).Data!.PrintJobId);
        await pos.Api.PostAsJsonAsync("api/print-jobs/bridges/heartbeat", new { bridgeName = "Counter PC", outletId = 2 });
        // A heartbeat from a bridge on outlet 2 does not make outlet 1 online.
        Assert.False((await print.DispatchAsync(new PrintJobRequestDto { OutletId = 1 })).Data!.IsBridgeOnline);
        await pos.Api.PostAsJsonAsync("api/print-jobs/bridges/heartbeat", new { bridgeName = "Kitchen PC", outletId = 1 });
        Assert.True((await print.DispatchAsync(new PrintJobRequestDto { OutletId = 1 })).Data!.IsBridgeOnline);
        // Stopping the bridge by name takes outlet 1 offline again.
        await pos.Api.PostAsync("api/print-jobs/bridges/Kitchen PC/stop", null);
        Assert.False((await print.DispatchAsync(new PrintJobRequestDto { OutletId = 1 })).Data!.IsBridgeOnline);
    }

    [Fact]
    public async Task Retention_settings_default_until_saved_and_purge_removes_only_old_finished_jobs()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var print = pos.Context.Services.GetRequiredService<PrintDispatchApiClient>();
        // Outlet 2 reports 24 printed hours until a setting is saved.
        Assert.Equal(24, (await print.GetRetentionSettingsAsync(2)).Data!.PrintedRetentionHours);
        await print.SaveRetentionSettingsAsync(new PrintJobRetentionSettingsDto { OutletId = 2, PrintedRetentionHours = 6 });
        Assert.Equal(6, (await print.GetRetentionSettingsAsync(2)).Data!.PrintedRetentionHours);

        var ids = new List<int>();
        // Three jobs for outlet 2 and one for outlet 3. The third outlet-2 job is given no status
        // and stays queued.
        foreach (var outlet in new[] { 2, 2, 2, 3 })
        {
            ids.Add((await print.DispatchAsync(new PrintJobRequestDto { OutletId = outlet })).Data!.PrintJobId);
        }

        await pos.Api.PostAsJsonAsync($"api/print-jobs/{ids[0]}/status", new { status = "Printed" });
        await pos.Api.PostAsJsonAsync($"api/print-jobs/{ids[1]}/status", new { status = "Failed" });
        await pos.Api.PostAsJsonAsync($"api/print-jobs/{ids[3]}/status", new { status = "Printed" });
        Assert.Equal(0, (await print.PurgeAsync(2)).Data!.Deleted); // printed within 24 hours, failed within 7 days
        // With printed retention at 0, only the printed outlet-2 job is removed. The failed one is
        // still inside its days.
        Assert.Equal(1, (await print.PurgeAsync(2, printedRetentionHours: 0)).Data!.Deleted);
        // Adding failed retention of 0 removes the failed job. The printed one is already gone, so
        // the count is again 1.
        Assert.Equal(1, (await print.PurgeAsync(2, printedRetentionHours: 0, failedRetentionDays: 0)).Data!.Deleted);
        var left = (await pos.GetArrayAsync("api/print-jobs")).OfType<JsonObject>().Select(job => job["id"]!.GetValue<int>()).ToList();
        Assert.Equal([ids[3], ids[2]], left.Where(ids.Contains));
    }
}
