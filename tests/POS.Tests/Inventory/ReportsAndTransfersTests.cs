using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Inventory;

public sealed class ReportsAndTransfersTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    private static Dictionary<string, object?> Report(string name) => new() { ["ReportRoute"] = name };

    [Fact]
    public async Task The_valuation_export_downloads_the_filtered_rows_as_excel()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<InventoryReportsPage>(Report("valuation"));
        cut.WaitForAssertion(() => Assert.Contains("Filter Coffee", cut.Markup));
        await cut.InvokeAsync(() => cut.FindAll("input").First(input => input.GetAttribute("aria-label")?.StartsWith("Search product") == true || input.ParentElement!.TextContent.Contains("Search product")).Change("coffee"));
        cut.WaitForAssertion(() => Assert.DoesNotContain("Masala Tea", cut.Find("tbody").TextContent));

        cut.ClickButton("Excel");

        var download = context.JSInterop.Invocations["posPrint.downloadText"].Single();
        Assert.EndsWith(".xls", (string)download.Arguments[0]!);
        var html = (string)download.Arguments[1]!;
        Assert.Contains("Inventory Valuation", html);
        Assert.Contains("Filter Coffee", html);
        Assert.DoesNotContain("Masala Tea", html);
        Assert.Contains("Inventory valuation Excel downloaded.", context.Snacks());
    }

    [Fact]
    public async Task The_reorder_plan_groups_suppliers_and_creates_a_purchase_order_draft_for_one()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<InventoryReportsPage>(Report("reorder"));
        cut.WaitForAssertion(() => Assert.Contains("Bean Traders", cut.Markup));
        var carts = cut.FindAll("button.sup-cart-chip").Select(chip => chip.TextContent.Split().Where(word => word.Length > 0)).Select(words => string.Join(' ', words)).ToList();
        Assert.Equal(["All Suppliers 2", "Bean Traders 1", "Snack Hub 1"], carts);
        Assert.True(cut.FindAll("button").Single(button => button.TextContent.Trim() == "Create PO Draft").HasAttribute("disabled"));

        await cut.InvokeAsync(() => cut.FindAll("button.sup-cart-chip").Single(chip => chip.TextContent.Contains("Snack Hub")).Click());
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("button").Single(button => button.TextContent.Trim() == "Create PO Draft").HasAttribute("disabled")));
        cut.ClickButton("Create PO Draft");

        cut.WaitForAssertion(() => Assert.Contains("PO-0001 draft created.", context.Snacks()));
        Assert.Contains("PO-0001 draft created for Snack Hub.", cut.Markup);
    }

    [Fact]
    public async Task A_stock_transfer_is_dispatched_at_the_source_and_received_at_the_destination()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<OutletStockTransfersPage>();
        cut.WaitForAssertion(() => Assert.Contains("Confirm dispatch", cut.Markup));
        var route = cut.FindComponents<MudSelect<Guid>>().Single();
        await cut.InvokeAsync(() => route.Instance.ValueChanged.InvokeAsync(Guid.Parse("7b0c8f52-0d4f-4d5c-9c43-2f1d3c9b6a01")));
        await cut.InvokeAsync(() => cut.FindComponents<MudNumericField<int>>().Single().Instance.ValueChanged.InvokeAsync(3));

        cut.ClickButton("Confirm dispatch");
        cut.WaitForAssertion(() => Assert.Contains("In transit", cut.Markup));
        Assert.DoesNotContain("Confirm goods received", cut.Markup);

        var outlet = cut.FindComponents<MudSelect<int>>().First();
        await cut.InvokeAsync(() => outlet.Instance.ValueChanged.InvokeAsync(2));
        cut.WaitForAssertion(() => Assert.Contains("Confirm goods received", cut.Markup));
        cut.ClickButton("Confirm goods received");

        cut.WaitForAssertion(() => Assert.Contains("Receipt saved and destination stock updated.", context.Snacks()));
        var transfers = (await context.Api<InventoryApiClient>().GetStockTransfersAsync(2)).Data!;
        var transfer = Assert.Single(transfers);
        Assert.Equal(3, transfer.Dispatch.Quantity);
        Assert.Equal("Outlet Owner", transfer.Receipt!.ReceivedBy);
    }
}
