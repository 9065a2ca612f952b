/*
 * Renders InventoryPage, and in one test the recovery notice, against the StandInServer. The tests
 * cover stock adjustments, write-offs that need a manager PIN, HSN/SAC validation, the status
 * filters, the lazily loaded ageing tab, and the replay of a pending stock request. Each outcome
 * is checked in the markup or snackbars and again by reading data back through InventoryApiClient.
 * StockOf and OpenAdjustmentAsync are shared helpers: the first reads one item's stock, the second
 * opens the adjustment form for a named item.
 */
using Bunit;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Enums;
using POS.Shared.Services;
using Microsoft.Extensions.DependencyInjection;

namespace POS.Tests.Inventory;

public sealed class InventoryPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Single throws if no overview item, or more than one, has this display name.
    /// </summary>
    private static async Task<int> StockOf(Bunit.BunitContext context, string name) =>
        (await context.Api<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(item => item.DisplayName == name).StockQuantity;

    /// <summary>
    /// Clicks the "Adjust" button in the smallest element showing the item, found by ButtonsNear.
    /// It then waits for "Save adjustment" so the caller knows the form is open.
    /// </summary>
    private static async Task<IRenderedComponent<Bunit.Rendering.ContainerFragment>> OpenAdjustmentAsync(Bunit.BunitContext context, string item)
    {
        var cut = context.RenderWithProviders<InventoryPage>();
        cut.WaitForAssertion(() => Assert.Contains(item, cut.Markup));
        await cut.InvokeAsync(() => cut.ButtonsNear(item).Single(button => button.TextContent.Trim() == "Adjust").Click());
        cut.WaitForAssertion(() => Assert.Contains("Save adjustment", cut.Markup));
        return cut;
    }

    [Fact]
    public async Task A_stock_adjustment_is_saved_and_its_projected_stock_shown_first()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = await OpenAdjustmentAsync(context, "Filter Coffee");

        // The first spin-button input is the adjustment quantity.
        await cut.InvokeAsync(() => cut.FindAll("input[role=spinbutton]")[0].Input("6"));
        // The preview is shown before saving: stock 4 plus 6 gives 10.
        cut.WaitForAssertion(() => Assert.Contains("Filter Coffee: 4 → <strong>10</strong>", cut.Markup));
        cut.ClickButton("Save adjustment");

        cut.WaitForAssertion(() => Assert.Contains("Stock adjustment saved.", context.Snacks()));
        Assert.Equal(10, await StockOf(context, "Filter Coffee"));
        var audit = (await context.Api<InventoryApiClient>().GetAuditAsync()).Data!;
        // The audit entry records the values as strings, "4" before and "10" after.
        Assert.Contains(audit, entry => entry.ProductName == "Filter Coffee" && entry.BeforeValue == "4" && entry.AfterValue == "10");
    }

    [Fact]
    public async Task A_write_off_is_refused_without_manager_approval_and_saved_with_it()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = await OpenAdjustmentAsync(context, "Masala Tea");
        var movement = cut.FindComponent<MudSelect<StockMovementType>>();
        // Switching the movement type to StockOut turns the adjustment into a write-off, which
        // needs approval.
        await cut.InvokeAsync(() => movement.Instance.ValueChanged.InvokeAsync(StockMovementType.StockOut));
        await cut.InvokeAsync(() => cut.FindAll("input[role=spinbutton]")[0].Input("3"));
        // 40 minus 3 gives the projected 37.
        cut.WaitForAssertion(() => Assert.Contains("Masala Tea: 40 → <strong>37</strong>", cut.Markup));

        cut.ClickButton("Save adjustment");
        cut.WaitForComponent<ApprovalPinDialog>();
        // Cancelling the PIN dialog must refuse the write-off with this message rather than save
        // it.
        cut.ClickButton("Cancel", ".mud-dialog");
        cut.WaitForAssertion(() => Assert.Contains("Stock write-off cancelled. Manager approval is required.", context.Snacks()));

        cut.ClickButton("Save adjustment");
        cut.WaitForComponent<ApprovalPinDialog>();
        // A PIN the server rejects, so the stock below must stay at 40.
        await cut.InvokeAsync(() => cut.Find(".mud-dialog input[type=password]").Input("0000"));
        cut.ClickButton("Approve", ".mud-dialog");
        cut.WaitForAssertion(() => Assert.Contains("The approval PIN is not valid.", context.Snacks()));
        Assert.Equal(40, await StockOf(context, "Masala Tea"));

        cut.ClickButton("Save adjustment");
        cut.WaitForComponent<ApprovalPinDialog>();
        // A PIN the server accepts. The next snackbars confirm both the save and the approver's
        // name.
        await cut.InvokeAsync(() => cut.Find(".mud-dialog input[type=password]").Input("4321"));
        cut.ClickButton("Approve", ".mud-dialog");
        cut.WaitForAssertion(() => Assert.Contains("Stock adjustment saved.", context.Snacks()));
        Assert.Contains("Stock write-off approved by Store Manager.", context.Snacks());
        Assert.Equal(37, await StockOf(context, "Masala Tea"));
    }

    [Fact]
    public async Task A_tax_mapping_is_saved_trimmed_and_an_invalid_hsn_is_refused()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<InventoryPage>();
        cut.WaitForAssertion(() => Assert.Contains("Veg Samosa", cut.Markup));
        // Both are local functions so each call queries again. A re-render can replace the row's
        // elements, and a stored element would go stale.
        IEnumerable<AngleSharp.Dom.IElement> Row() => cut.FindAll("tr").Where(row => row.TextContent.Contains("Veg Samosa"));
        // The HSN box is the row's only input that is not readonly, not a spin button and not a
        // checkbox. Single fails if the row layout adds another.
        AngleSharp.Dom.IElement Hsn() => Row().Single().QuerySelectorAll("input:not([readonly]):not([role=spinbutton]):not([type=checkbox])").Single();

        // "12a" contains a letter and "123" has three digits, so both break the 2, 4, 6 or 8
        // digits rule.
        foreach (var invalid in new[] { "12a", "123" })
        {
            await cut.InvokeAsync(() => Hsn().Input(invalid));
            await cut.InvokeAsync(() => Row().Single().QuerySelectorAll("button").First(button => button.TextContent.Trim() == "Save").Click());
            cut.WaitForAssertion(() => Assert.Contains("HSN/SAC must contain 2, 4, 6 or 8 digits.", context.Snacks()));
            // After each refusal, the stored HSN code is still the value it had before.
            Assert.Equal(string.Empty, (await context.Api<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(product => product.DisplayName == "Veg Samosa").HsnCode);
        }

        // The padding must be trimmed. "1905" has four digits and is accepted.
        await cut.InvokeAsync(() => Hsn().Input(" 1905 "));
        await cut.InvokeAsync(() => Row().Single().QuerySelectorAll("button").First(button => button.TextContent.Trim() == "Save").Click());

        cut.WaitForAssertion(() => Assert.Contains("GST mapping updated.", context.Snacks()));
        var item = (await context.Api<InventoryApiClient>().GetOverviewAsync()).Data!.Products.Single(product => product.DisplayName == "Veg Samosa");
        Assert.Equal("1905", item.HsnCode);
        Assert.True(item.IsTaxMapped);
    }

    [Fact]
    public async Task Each_item_status_filter_shows_only_its_items()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<InventoryPage>();
        cut.WaitForAssertion(() => Assert.Contains("Cola 300ml", cut.Markup));

        // Every filter button reads "Name (count)". Each pair is a filter label and the one
        // product expected under it.
        foreach (var (filter, expected) in new[] { ("Low Inventory", "Filter Coffee"), ("Out of Stock", "Veg Samosa"), ("Near Expiry", "Paneer 200g"), ("Inactive", "Cola 300ml") })
        {
            // Matching on the label followed by " (" picks the filter button and not some other
            // button that begins with the same words.
            await cut.InvokeAsync(() => cut.FindAll("button").First(button => button.TextContent.Trim().StartsWith(filter + " (")).Click());
            // Assert.Single fails unless exactly one body row remains. That row's strong element
            // holds the product name.
            cut.WaitForAssertion(() => Assert.Equal(expected, Assert.Single(cut.FindAll("tbody tr")).QuerySelector("strong")!.TextContent));
            Assert.Contains($"{filter} (1)", cut.Markup);
        }
    }

    [Fact]
    public async Task The_ageing_tab_loads_the_ageing_report_when_opened()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        // A sale today keeps Paneer fresh; Cola last sold in September stays dormant.
        await context.Api<InvoicesApiClient>().CreateAsync(new() { OutletId = 1, Items = [new() { ProductId = 4, Quantity = 1, UnitPrice = 95m }] });
        var cut = context.RenderWithProviders<InventoryPage>();
        cut.WaitForAssertion(() => Assert.Contains("Masala Tea", cut.Markup));
        // The ageing advice is absent until the tab is opened, so the report is not part of the
        // initial load.
        Assert.DoesNotContain("Run a promotion", cut.Markup);

        await cut.InvokeAsync(() => cut.FindAll("button").First(button => button.TextContent.Contains("Ageing")).Click());

        cut.WaitForAssertion(() => Assert.Contains("Run a promotion or return to supplier", cut.Markup));
        // The Fresh filter must hide the dormant item's advice and show the fresh item's "Keep
        // stocking".
        await cut.InvokeAsync(() => cut.FindAll("button").First(button => button.TextContent.Trim().StartsWith("Fresh (")).Click());
        cut.WaitForAssertion(() => Assert.DoesNotContain("Run a promotion", cut.Markup));
        Assert.Contains("Keep stocking", cut.Markup);
    }

    [Fact]
    public async Task A_stock_request_left_pending_is_shown_by_the_layout_notice_and_retried_once()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        // The pending command carries the adjustment's own OperationId, so the removal checked at
        // the end can be tied to this request.
        var request = new POS.Shared.Dtos.InventoryAdjustmentDto { OutletId = 1, ProductId = 4, MovementType = StockMovementType.StockIn, Quantity = 2, Reason = "Receiving mismatch" };
        var pending = new PendingInventoryCommand { Id = request.OperationId, Path = "adjust", Request = System.Text.Json.JsonSerializer.SerializeToElement(request) };
        var store = context.JSInterop.SetupModule("./_content/POS.Shared/billing-recovery.js");
        // The mocked module's "read" returns the pending command for any arguments, which makes
        // the notice find it.
        store.Setup<PendingInventoryCommand?>("read", _ => true).SetResult(pending);

        var before = await StockOf(context, "Paneer 200g");
        // The notice is rendered alone, without the dialog providers. Its only button is the
        // retry.
        var cut = context.Render<POS.Shared.Components.Common.InventoryRecoveryNotice>();
        cut.WaitForAssertion(() => Assert.Contains("A stock request is awaiting confirmation.", cut.Markup));
        await cut.InvokeAsync(() => cut.Find("button").Click());

        // After the replay, the app navigates to the inventory page.
        cut.WaitForAssertion(() => Assert.EndsWith("/inventory", context.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri));
        // Stock rises by exactly the request's quantity of 2.
        Assert.Equal(before + 2, await StockOf(context, "Paneer 200g"));
        // Argument 1 of "remove" must be the OperationId. Argument 0 is not checked.
        Assert.Contains(store.Invocations, invocation => invocation.Identifier == "remove" && Equals(invocation.Arguments[1], request.OperationId));
    }
}
