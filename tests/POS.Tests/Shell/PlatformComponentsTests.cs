using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Shell;

public sealed class PlatformComponentsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// The tests look for this body's text to confirm that the layout still renders its child
    /// content alongside any banner.
    /// </summary>
    private static readonly RenderFragment Body = builder => builder.AddContent(0, "page body");

    [Fact]
    public async Task Auth_layout_shows_a_saved_maintenance_coming_up_within_its_notice_with_the_start_in_the_schedule_time_zone()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn, "superadmin", "Super@123");
        await SaveScheduleAsync(shell, TimeSpan.FromMinutes(45.5), TimeSpan.FromHours(2));
        // The stub answers only a call whose second argument is the schedule's zone, so seeing the
        // formatted text proves the layout passes that zone.
        shell.Bunit.JSInterop.Setup<string>("posTime.formatUtc", call => (string)call.Arguments[1]! == "Asia/Kolkata").SetResult("11 Dec 2026, 00:59 GMT+5:30");

        var layout = shell.Bunit.Render<AuthLayout>(p => p.Add(x => x.Body, Body));

        layout.WaitForAssertion(() => Assert.Contains("Scheduled maintenance is coming up", layout.Find("aside[role=alert]").TextContent));
        var notice = layout.Find("aside[role=alert]").TextContent;
        Assert.Contains("Database upgrade tonight.", notice);
        Assert.Contains("11 Dec 2026, 00:59 GMT+5:30", notice);
        // A start 45.5 minutes ahead has shrunk only slightly by render time, so the whole minutes
        // shown are 45.
        Assert.Contains("Starts in 45m", notice);
        Assert.Contains("page body", layout.Markup);
    }

    [Fact]
    public async Task Auth_layout_falls_back_to_utc_text_when_the_time_helper_fails_and_shows_no_banner_for_a_past_schedule()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn, "superadmin", "Super@123");
        var status = await SaveScheduleAsync(shell, TimeSpan.FromMinutes(-5), TimeSpan.FromMinutes(60.5));
        // Every formatUtc call throws, which forces the layout's fallback that prints the UTC end
        // time itself.
        shell.Bunit.JSInterop.Setup<string>("posTime.formatUtc", _ => true).SetException(new JSException("posTime is not loaded"));

        var layout = shell.Bunit.Render<AuthLayout>(p => p.Add(x => x.Body, Body));

        layout.WaitForAssertion(() => Assert.Contains("Scheduled maintenance is in progress", layout.Find("aside[role=alert]").TextContent));
        Assert.Contains($"{status.EndsAtUtc:dd MMM yyyy, HH:mm} UTC", layout.Find(".auth-maintenance-resume").TextContent);
        // An end 60.5 minutes ahead leaves just over 60 whole minutes, which is shown as 1h 0m.
        Assert.Contains("About 1h 0m remaining", layout.Find(".auth-maintenance-resume").TextContent);

        // A schedule that ended an hour ago is still enabled, yet the layout rendered for an
        // anonymous visitor shows no aside at all.
        await SaveScheduleAsync(shell, TimeSpan.FromHours(-2), TimeSpan.FromHours(-1));
        await using var quiet = ShellContext.Anonymous(standIn);
        var plain = quiet.Bunit.Render<AuthLayout>(p => p.Add(x => x.Body, Body));
        plain.WaitForAssertion(() => Assert.Contains("page body", plain.Markup));
        Assert.Empty(plain.FindAll("aside"));
    }

    [Theory]
    [InlineData("OUT-7", " out-7 ", true)]
    [InlineData("OUT-7", "OUT-8", false)]
    [InlineData("", "", false)]
    public async Task Force_delete_needs_the_typed_outlet_code(string outletCode, string typed, bool confirmed)
    {
        await using var shell = ShellContext.Anonymous(standIn);
        // Dialogs render into the provider, so it is rendered before ShowAsync and searched for
        // the dialog's input and buttons.
        var provider = shell.Bunit.Render<MudDialogProvider>();
        var dialogs = shell.Bunit.Services.GetService(typeof(IDialogService)) as IDialogService;
        var reference = await provider.InvokeAsync(() => dialogs!.ShowAsync<ForceDeleteOutletDialog>("Force delete", new DialogParameters
        {
            [nameof(ForceDeleteOutletDialog.OutletName)] = "Main Outlet",
            [nameof(ForceDeleteOutletDialog.OutletCode)] = outletCode
        }));

        await provider.InvokeAsync(() => provider.Find(".mud-dialog input").Input(typed));
        var delete = provider.FindAll("button").Single(b => b.TextContent.Contains("Force delete outlet"));
        // The first case shows that the match ignores surrounding spaces and letter case; the
        // empty case shows that an empty code never enables the button.
        Assert.Equal(!confirmed, delete.HasAttribute("disabled"));

        if (confirmed)
        {
            await provider.InvokeAsync(() => delete.Click());
            var result = await reference.Result;
            // Confirming closes the dialog uncancelled, with true as its data.
            Assert.Equal((false, true), (result!.Canceled, result.Data));
        }
    }

    [Fact]
    public async Task Sync_coverage_lists_the_tables_and_problems_and_filters_by_table_name()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn);
        var panel = shell.Bunit.Render<OutletSyncCoveragePanel>();
        panel.WaitForAssertion(() => Assert.Equal(4, panel.FindAll("tbody tr").Count));
        Assert.Equal("Table 'AuditTrail' is not classified.", panel.Find(".coverage-problem").TextContent);

        await panel.InvokeAsync(() => panel.Find("label input").Input("invoice"));

        // Lower-case "invoice" keeping both invoice tables shows that the filter is a
        // case-insensitive substring match on the table name.
        Assert.Equal(["Invoices", "InvoiceItems"], panel.FindAll("tbody tr td:first-child").Select(td => td.TextContent));
    }

    [Fact]
    public async Task Sync_coverage_reports_an_unreachable_api()
    {
        await using var shell = await ShellContext.SignedInAsync(standIn, apiBase: new Uri("http://127.0.0.1:9/"));

        var panel = shell.Bunit.Render<OutletSyncCoveragePanel>();

        panel.WaitForAssertion(() => Assert.StartsWith("Coverage unavailable: ", panel.Find("[role=alert]").TextContent));
        Assert.Empty(panel.FindAll("table"));
    }

    private static async Task<PlatformMaintenanceStatusDto> SaveScheduleAsync(ShellContext shell, TimeSpan startsIn, TimeSpan endsIn)
    {
        // Uses the component context's own API client, so the save carries that context's sign-in;
        // the tests call it from superadmin contexts.
        var saved = await shell.Bunit.Services.GetRequiredService<PlatformMaintenanceApiClient>().SaveAsync(new PlatformMaintenanceUpdateDto
        {
            IsEnabled = true, StartsAtUtc = DateTime.UtcNow.Add(startsIn), EndsAtUtc = DateTime.UtcNow.Add(endsIn), Message = "Database upgrade tonight."
        });
        Assert.True(saved.IsSuccess, saved.ErrorMessage);
        return saved.Data!;
    }
}
