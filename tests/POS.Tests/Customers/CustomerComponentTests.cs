/*
 * Renders customer-area components one at a time in a signed-in bUnit context and checks each
 * against StandInServer: revoking a customer link, saving portal settings, publishing a repair
 * estimate, resending a stored jobsheet request, confirming a delete, and showing a status badge
 * and busy overlay. Where a component writes to the server, the test reads the result back over a
 * plain HttpClient instead of relying on the markup alone.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Common;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Helpers;
using POS.Shared.Services;

namespace POS.Tests.Customers;

/// <summary>The area's components that no page of the first commit opens, each doing its job.</summary>
public sealed class CustomerComponentTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task The_links_panel_lists_links_and_revokes_one()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var panel = context.Render<CustomerLinksPanel>(p => p.Add(x => x.TenantId, 1));
        // Waits for the panel to load tenant 1's links before looking for the CAKE0002 row.
        panel.WaitForAssertion(() => Assert.Contains("CAKE0002", panel.Markup));

        panel.FindAll("tr").First(r => r.TextContent.Contains("CAKE0002")).QuerySelectorAll("button").First(b => b.TextContent.Contains("Revoke")).Click();

        // Once revoked, the public lookup of the code answers 404.
        panel.WaitForAssertion(async () => Assert.Equal(404, (int)(await CustomerAreaContext.Api(standIn).GetAsync("api/customer-links/public/CAKE0002")).StatusCode));
    }

    [Fact]
    public async Task The_portal_settings_panel_loads_and_saves_the_client_settings()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var panel = context.Render<CustomerPortalSettingsPanel>(p => p.Add(x => x.TenantId, 1));
        panel.WaitForAssertion(() => Assert.Contains("Festive cakes are here", panel.Markup));

        // Only the opening hours change, and the later read must return exactly the new text.
        panel.FindAll("label").First(l => l.TextContent.StartsWith("Opening hours")).QuerySelector("textarea")!.Change("10 am to 8 pm");
        panel.FindAll("button").First(b => b.TextContent.Contains("Save customer experience")).Click();

        panel.WaitForAssertion(() => Assert.Contains("Customer experience saved.", panel.Markup));
        var saved = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomerPortalSettingsDto>("api/sms/portal/1/0");
        Assert.Equal("10 am to 8 pm", saved!.OpeningHours);
    }

    [Fact]
    public async Task The_estimate_panel_publishes_an_estimate_for_the_customer()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        // With status Awaiting Approval the panel enables its text area, so the wait holds until
        // it has loaded and unlocked it.
        var panel = context.Render<CustomerRepairEstimatePanel>(p => p.Add(x => x.JobsheetId, 7).Add(x => x.Status, "Awaiting Approval"));
        panel.WaitForAssertion(() => Assert.False(panel.Find("textarea").HasAttribute("disabled")));

        panel.Find("input[type=number]").Change("1250");
        panel.Find("textarea").Change("Replace speaker grille");
        panel.FindAll("button").First(b => b.TextContent.Contains("Publish estimate")).Click();

        panel.WaitForAssertion(() => Assert.Contains("Published.", panel.Markup));
        // After publishing, the panel shows the estimate as Pending, and the server stores the
        // amount of 1250.
        Assert.Contains("<strong>Pending", panel.Markup);
        var stored = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<CustomerRepairEstimateDto>("api/customer-links/estimate/7");
        Assert.Equal(1250, stored!.Amount);
    }

    [Fact]
    public async Task The_recovery_notice_resends_the_saved_jobsheet_request()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var request = new JobsheetDeliveryRequestDto { JobsheetId = 1, CashAmount = 3000 };
        // The command's Id is the request's OperationId and its body is the delivery request
        // serialized to JSON, as the read call of billing-recovery.js hands it back.
        var saved = new PendingJobsheetCommand { Id = request.OperationId, Path = "deliver", Method = "POST", Request = System.Text.Json.JsonSerializer.SerializeToElement(request), SavedAt = DateTime.UtcNow };
        var module = context.JSInterop.SetupModule("./_content/POS.Shared/billing-recovery.js");
        // Loose mode makes any module call not set up here return a default instead of failing the
        // render.
        module.Mode = JSRuntimeMode.Loose;
        // Every read call, whatever its arguments, returns the saved command, so the notice finds
        // a pending request.
        module.Setup<PendingJobsheetCommand?>("read", _ => true).SetResult(saved);
        var notice = context.Render<JobsheetRecoveryNotice>();
        notice.WaitForAssertion(() => Assert.Contains("A jobsheet request is awaiting confirmation.", notice.Markup));

        // Resending posts the saved request and navigates to the jobsheet list; jobsheet 1 then
        // reads as Delivered.
        notice.Find("button").Click();

        notice.WaitForAssertion(() => Assert.EndsWith("/jobsheets", context.Services.GetRequiredService<NavigationManager>().Uri));
        var flow = await CustomerAreaContext.Api(standIn).GetFromJsonAsync<JobsheetWorkflowDto>("api/jobsheets/1/workflow");
        Assert.Equal("Delivered", flow!.Jobsheet.Status);
    }

    [Fact]
    public async Task The_delete_confirmation_returns_true_only_when_confirmed()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var dialogs = context.Render<MudDialogProvider>();
        var service = context.Services.GetRequiredService<IDialogService>();
        var parameters = new DialogParameters<JobsheetDeleteConfirmDialog> { { d => d.JobsheetNumber, "JS-1009" }, { d => d.CustomerName, "Arjun Das" } };

        // ShowAsync is run through the provider's dispatcher because it changes rendered state.
        var kept = await dialogs.InvokeAsync(() => service.ShowAsync<JobsheetDeleteConfirmDialog>(string.Empty, parameters));
        Assert.Contains("JS-1009", dialogs.Markup);
        // The first dialog button cancels and the last confirms; only the confirm returns true as
        // data.
        dialogs.FindAll(".mud-dialog button").First().Click();
        Assert.True((await kept.Result)!.Canceled);

        var deleted = await dialogs.InvokeAsync(() => service.ShowAsync<JobsheetDeleteConfirmDialog>(string.Empty, parameters));
        dialogs.FindAll(".mud-dialog button").Last().Click();
        Assert.Equal(true, (await deleted.Result)!.Data);
    }

    [Fact]
    public async Task The_status_badge_and_busy_overlay_follow_their_parameters()
    {
        await using var context = await CustomerAreaContext.CreateAsync(standIn);
        var badge = context.Render<JobsheetStatusBadge>(p => p.Add(x => x.Status, "Ready for Delivery"));
        Assert.Contains("Ready for Delivery", badge.Markup);
        // The badge carries the tone for its status, and two different statuses get different
        // tones.
        Assert.Contains(JobsheetStatusTheme.Tone("Ready for Delivery"), badge.Markup);
        Assert.NotEqual(JobsheetStatusTheme.Tone("Ready for Delivery"), JobsheetStatusTheme.Tone("Cancelled"));

        // When hidden, the overlay renders none of its markup; re-rendered with Visible true, it
        // shows the message.
        var busy = context.Render<CustomOrderBusy>(p => p.Add(x => x.Visible, false));
        Assert.DoesNotContain("order-busy", busy.Markup);
        busy.Render(p => p.Add(x => x.Visible, true).Add(x => x.Message, "Sending your response…"));
        Assert.Contains("Sending your response", busy.Markup);
    }
}
