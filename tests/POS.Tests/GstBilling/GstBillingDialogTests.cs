/*
 * Shows two GST dialogs directly through IDialogService inside a rendered MudDialogProvider and
 * awaits each dialog reference's result. The first runs in a bare bUnit context with loose JS
 * interop and MudBlazor services. The second uses a context from the StandInServer fixture with a
 * signed-in GST user registered. Each test fills the dialog, clicks its approve or save button and
 * checks the value the dialog returns.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;

namespace POS.Tests.GstBilling;

/// <summary>The GST dialogs that nothing in the first commit opens: rendered and used on their own.</summary>
public sealed class GstBillingDialogTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Amendment_review_needs_a_note_and_returns_it()
    {
        await using var context = new BunitContext();
        // Loose mode answers MudBlazor's JS calls without any setups.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddMudServices();
        // The provider must be rendered for ShowAsync to have somewhere to render the dialog.
        var provider = context.Render<MudDialogProvider>();
        var dialogs = context.Services.GetRequiredService<IDialogService>();

        var reference = await provider.InvokeAsync(() => dialogs.ShowAsync<GstAmendmentReviewDialog>(string.Empty,
            new DialogParameters<GstAmendmentReviewDialog> { { d => d.Approve, true } }));
        var approve = provider.FindAll("button").Single(b => b.TextContent == "Approve and schedule");
        // Approve stays disabled while the note is empty.
        Assert.True(approve.HasAttribute("disabled"));

        // The padding spaces are trimmed from the note the dialog returns.
        provider.Find("textarea").Input("  Checked against the GSTR-1 filing.  ");
        provider.FindAll("button").Single(b => b.TextContent == "Approve and schedule").Click();

        var result = await reference.Result;
        Assert.Equal("Checked against the GSTR-1 filing.", result!.Data);
    }

    [Fact]
    public async Task Particular_dialog_returns_the_model_only_when_complete()
    {
        await using var context = standIn.CreateBunitContext();
        var auth = standIn.CreateServices();
        // The page's services get the gst user's signed-in auth service.
        context.Services.AddSingleton(await standIn.SignedInAsync(auth, "gst", "Gst@123"));
        var provider = context.Render<MudDialogProvider>();
        var dialogs = context.Services.GetRequiredService<IDialogService>();
        var model = new ProductUpsertDto { Uom = "Ltr", SellingPrice = 300m, TaxRate = 18m, GstType = "CGST + SGST", IsActive = true };

        var reference = await provider.InvokeAsync(() => dialogs.ShowAsync<GstBillingParticularDialog>(string.Empty,
            new DialogParameters<GstBillingParticularDialog> { { d => d.Model, model } }));
        provider.WaitForAssertion(() => Assert.Contains("Save new particular", provider.Markup));
        provider.FindAll("button").Single(b => b.TextContent.Contains("Save particular")).Click();
        // An incomplete save keeps the dialog open, so its result task is still pending.
        Assert.False(reference.Result.IsCompleted); // description and HSN/SAC are required

        var inputs = provider.FindAll("input");
        // Input 0 takes the description and input 2 the HSN/SAC code, matching the fields checked
        // below.
        inputs[0].Change("Coolant 1L");
        provider.FindAll("input")[2].Change("3820");
        provider.FindAll("button").Single(b => b.TextContent.Contains("Save particular")).Click();

        // The five-second limit turns a dialog that never closes into a failure instead of a hang.
        var result = await reference.Result.WaitAsync(TimeSpan.FromSeconds(5));
        // The dialog returns the very model it was given, with the typed values written into it.
        Assert.Same(model, result!.Data);
        Assert.Equal(("Coolant 1L", "3820"), (model.Name, model.HsnCode));
        await auth.DisposeAsync();
    }
}
