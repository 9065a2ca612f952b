using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Inventory;

public sealed class ReportsAndTransfersTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Builds the component parameters that pick which report InventoryReportsPage renders, such as
    /// "valuation" or "reorder".
    /// </summary>
    private static Dictionary<string, object?> Report(string name) => new() { ["ReportRoute"] = name };

    /// <summary>
    /// Single throws unless the name search at that outlet returns exactly one item, so the name
    /// must be unique there. Data! assumes the search succeeded.
    /// </summary>
    private static async Task<int> StockAt(Bunit.BunitContext context, int outletId, string name) =>
        (await context.Api<InventoryApiClient>().SearchItemsAsync(outletId, name)).Data!.Single().StockQuantity;

    [Fact]
    public async Task Stock_in_and_out_show_in_the_valuation_reorder_and_ageing_reports()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var inventory = context.Api<InventoryApiClient>();
        // The stock-in of 15 is applied before the stock-out of 3, and each adjustment must
        // succeed before the reports are read.
        foreach (var (movement, quantity) in new[] { (StockMovementType.StockIn, 15), (StockMovementType.StockOut, 3) })
        {
            Assert.True((await inventory.AdjustStockAsync(new InventoryAdjustmentDto { OutletId = 1, ProductId = 3, MovementType = movement, Quantity = quantity, Reason = "Count" })).IsSuccess);
        }

        var valuation = (await inventory.GetValuationAsync()).Data!.Rows.Single(row => row.DisplayName == "Veg Samosa");
        // The quantity 12 is the net of 15 in and 3 out. The cost value of 72 and retail value of
        // 180 work out to 12 × 6 and 12 × 15.
        Assert.Equal((12, 72m, 180m), (valuation.Quantity, valuation.CostValue, valuation.RetailValue));
        // The reorder report must see the same adjusted stock of 12 as the valuation.
        Assert.Equal(12, (await inventory.GetReorderSuggestionsAsync()).Data!.Rows.Single(row => row.DisplayName == "Veg Samosa").CurrentStock);
        var ageing = (await inventory.GetAgeingAsync()).Data!.Rows.Single(row => row.DisplayName == "Veg Samosa");
        Assert.Equal((12, 72m), (ageing.Quantity, ageing.StockValue));
    }

    [Fact]
    public async Task A_transfer_moves_stock_between_the_outlets_and_never_more_than_the_source_holds()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var inventory = context.Api<InventoryApiClient>();
        // Five is one more than the 4 Filter Coffee at outlet 1, so the transfer is refused with a
        // message naming the quantity on hand.
        var refused = await inventory.TransferStockAsync(new InventoryTransferDto { SourceOutletId = 1, DestinationOutletId = 2, ProductId = 2, DestinationProductId = 2, Quantity = 5 });
        Assert.Contains("Only 4 in stock for Filter Coffee.", refused.ErrorMessage);
        // A refused transfer must leave the source stock unchanged.
        Assert.Equal(4, await StockAt(context, 1, "Filter Coffee"));

        // Both outlets are read first so the later assertions can be relative to whatever the seed
        // holds.
        var (main, park) = (await StockAt(context, 1, "Masala Tea"), await StockAt(context, 2, "Masala Tea"));
        Assert.True((await inventory.TransferStockAsync(new InventoryTransferDto { SourceOutletId = 1, DestinationOutletId = 2, ProductId = 1, DestinationProductId = 1, Quantity = 5 })).IsSuccess);

        Assert.Equal((main - 5, park + 5), (await StockAt(context, 1, "Masala Tea"), await StockAt(context, 2, "Masala Tea")));
        // Only transfer lines for product 1 are kept, and the first two the ledger returns are
        // compared.
        var lines = (await inventory.GetLedgerAsync(new StockLedgerFilterDto { ProductId = 1 })).Data!.Where(line => line.ReferenceType == ReferenceType.Transfer).Take(2).ToList();
        // The destination's line, 5 in, comes before the source's line, 5 out, in the ledger's
        // order.
        Assert.Equal([("Park Outlet", 0, 5), ("Main Outlet", 5, 0)], lines.Select(line => (line.OutletName, line.OutQuantity, line.InQuantity)));
    }

    [Fact]
    public async Task A_sale_lowers_the_stock_it_sells_and_a_sales_return_puts_it_back()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var invoices = context.Api<InvoicesApiClient>();
        var before = await StockAt(context, 1, "Filter Coffee");
        // The same line of 2 units at 30 is used for the sale and for the return, so the return
        // exactly mirrors the sale.
        CreateInvoiceDto Bill(bool isReturn) => new() { OutletId = 1, IsSalesReturn = isReturn, Items = [new CreateInvoiceItemDto { ProductId = 2, Quantity = 2, UnitPrice = 30m }] };

        var sale = (await invoices.CreateAsync(Bill(false))).Data!;
        Assert.Equal(before - 2, await StockAt(context, 1, "Filter Coffee"));
        // Index 0 relies on the ledger listing the line for the sale just made first.
        var line = (await context.Api<InventoryApiClient>().GetLedgerAsync(new StockLedgerFilterDto { ProductId = 2 })).Data![0];
        // The cast to int? matches the nullable ReferenceId, tying the ledger line to the invoice
        // that caused it.
        Assert.Equal((ReferenceType.Invoice, 2, (int?)sale.Id), (line.ReferenceType, line.OutQuantity, line.ReferenceId));

        Assert.True((await invoices.CreateAsync(Bill(true))).IsSuccess);
        // The return restores the stock to its value before the sale.
        Assert.Equal(before, await StockAt(context, 1, "Filter Coffee"));
    }

    [Fact]
    public async Task The_valuation_export_downloads_the_filtered_rows_as_excel()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<InventoryReportsPage>(Report("valuation"));
        // This waits for the report's data to load before searching.
        cut.WaitForAssertion(() => Assert.Contains("Filter Coffee", cut.Markup));
        // The search box is matched either by its aria-label or by the label text around it. The
        // lowercase "coffee" must still match "Filter Coffee".
        await cut.InvokeAsync(() => cut.FindAll("input").First(input => input.GetAttribute("aria-label")?.StartsWith("Search product") == true || input.ParentElement!.TextContent.Contains("Search product")).Change("coffee"));
        // Waiting until the table drops Masala Tea proves the filter took effect before the export
        // runs.
        cut.WaitForAssertion(() => Assert.DoesNotContain("Masala Tea", cut.Find("tbody").TextContent));

        cut.ClickButton("Excel");

        // The export goes through the JS function; Single requires exactly one call, with the file
        // name as argument 0 and the content as argument 1.
        var download = context.JSInterop.Invocations["posPrint.downloadText"].Single();
        // The file is named .xls while its body is read as HTML text below.
        Assert.EndsWith(".xls", (string)download.Arguments[0]!);
        var html = (string)download.Arguments[1]!;
        Assert.Contains("Inventory Valuation", html);
        Assert.Contains("Filter Coffee", html);
        // The export contains only the rows that passed the filter.
        Assert.DoesNotContain("Masala Tea", html);
        Assert.Contains("Inventory valuation Excel downloaded.", context.Snacks());
    }

    [Fact]
    public async Task The_reorder_plan_groups_suppliers_and_creates_a_purchase_order_draft_for_one()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        // The stock-out is made through the API before the page renders, so the reorder plan loads
        // with it.
        Assert.True((await context.Api<InventoryApiClient>().AdjustStockAsync(new InventoryAdjustmentDto { OutletId = 1, ProductId = 5, MovementType = StockMovementType.StockOut, Quantity = 6, Reason = "Count" })).IsSuccess);
        var cut = context.RenderWithProviders<InventoryReportsPage>(Report("reorder"));
        cut.WaitForAssertion(() => Assert.Contains("Bean Traders", cut.Markup));
        // Split() with no arguments splits on whitespace. Dropping the empty words and rejoining
        // with single spaces reduces each chip to "name count".
        var carts = cut.FindAll("button.sup-cart-chip").Select(chip => chip.TextContent.Split().Where(word => word.Length > 0)).Select(words => string.Join(' ', words)).ToList();
        // Order() sorts the list, so the order of the chips on screen is not tested. "All
        // Suppliers 3" equals the sum of the three one-supplier chips.
        Assert.Equal(["All Suppliers 3", "Bean Traders 1", "Fizz Distributors 1", "Snack Hub 1"], carts.Order());
        // While no single supplier is chosen, the draft button is disabled.
        Assert.True(cut.FindAll("button").Single(button => button.TextContent.Trim() == "Create PO Draft").HasAttribute("disabled"));

        await cut.InvokeAsync(() => cut.FindAll("button.sup-cart-chip").Single(chip => chip.TextContent.Contains("Snack Hub")).Click());
        cut.WaitForAssertion(() => Assert.False(cut.FindAll("button").Single(button => button.TextContent.Trim() == "Create PO Draft").HasAttribute("disabled")));
        cut.ClickButton("Create PO Draft");

        // Numbering starts at PO-0001 in a fresh host.
        cut.WaitForAssertion(() => Assert.Contains("PO-0001 draft created.", context.Snacks()));
        Assert.Contains("PO-0001 draft created for Snack Hub.", cut.Markup);
        // A raw authorized HttpClient reads the purchase orders straight from the API rather than
        // through the page.
        var api = await ApiClientHelper.CreateAuthorizedClientAsync(context.Api<IHttpClientFactory>(), context.Api<IClientAuthService>());
        var order = Assert.Single((await api.GetFromJsonAsync<List<PurchaseOrderDto>>("api/purchase-orders"))!);
        var line = Assert.Single(order.Lines);
        // The line total is the suggested quantity × the unit cost of 6, and the order's estimated
        // total equals that single line total.
        Assert.Equal(("Veg Samosa", 6m, line.SuggestedQuantity * 6m, line.LineTotal), (line.DisplayName, line.UnitCost, line.LineTotal, order.EstimatedTotal));

        // For an outlet with no reorder row of its own, the lines are named, priced and categorised from the catalogue.
        await cut.InvokeAsync(() => cut.FindComponents<MudSelect<int>>().Single(select => select.Instance.Label == "PO Outlet").Instance.ValueChanged.InvokeAsync(2));
        // All Suppliers is clicked before Fizz Distributors, so the second draft starts from the
        // grouped view for the new outlet.
        await cut.InvokeAsync(() => cut.FindAll("button.sup-cart-chip").Single(chip => chip.TextContent.Contains("All Suppliers")).Click());
        await cut.InvokeAsync(() => cut.FindAll("button.sup-cart-chip").Single(chip => chip.TextContent.Contains("Fizz Distributors")).Click());
        cut.ClickButton("Create PO Draft");
        cut.WaitForAssertion(() => Assert.Contains("PO-0002 draft created.", context.Snacks()));
        // Last() takes the second order, PO-0002.
        var other = (await api.GetFromJsonAsync<List<PurchaseOrderDto>>("api/purchase-orders"))!.Last();
        var cola = Assert.Single(other.Lines);
        // Cola at outlet 2 gets its category "Beverages" and a unit cost of 25, and the estimated
        // total is the suggested quantity × 25.
        Assert.Equal((2, "Fizz Distributors", "Cola 300ml", "Beverages", 25m, cola.SuggestedQuantity * 25m), (other.OutletId, other.SupplierName, cola.DisplayName, cola.CategoryName, cola.UnitCost, other.EstimatedTotal));
    }

    [Fact]
    public async Task A_stock_transfer_dispatched_at_the_source_and_received_at_the_destination_moves_both_outlets_stock()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        // Both outlets' stock is captured before dispatch so the checks are relative.
        var (main, park) = (await StockAt(context, 1, "Masala Tea"), await StockAt(context, 2, "Masala Tea"));
        var cut = context.RenderWithProviders<OutletStockTransfersPage>();
        // The page is ready once the dispatch action is rendered.
        cut.WaitForAssertion(() => Assert.Contains("Confirm dispatch", cut.Markup));
        // The page has only one Guid select, the transfer route, and it is set by its Guid value.
        var route = cut.FindComponents<MudSelect<Guid>>().Single();
        await cut.InvokeAsync(() => route.Instance.ValueChanged.InvokeAsync(Guid.Parse("7b0c8f52-0d4f-4d5c-9c43-2f1d3c9b6a01")));
        // The single numeric field is the dispatch quantity, set to 3.
        await cut.InvokeAsync(() => cut.FindComponents<MudNumericField<int>>().Single().Instance.ValueChanged.InvokeAsync(3));

        cut.ClickButton("Confirm dispatch");
        cut.WaitForAssertion(() => Assert.Contains("In transit", cut.Markup));
        // The receive action is not offered while viewing the source outlet.
        Assert.DoesNotContain("Confirm goods received", cut.Markup);
        // Dispatch lowers the source at once, while the destination stays unchanged during
        // transit.
        Assert.Equal((main - 3, park), (await StockAt(context, 1, "Masala Tea"), await StockAt(context, 2, "Masala Tea")));

        // The first int select is the outlet picker. Switching it to 2 shows the transfer from the
        // destination's side.
        var outlet = cut.FindComponents<MudSelect<int>>().First();
        await cut.InvokeAsync(() => outlet.Instance.ValueChanged.InvokeAsync(2));
        cut.WaitForAssertion(() => Assert.Contains("Confirm goods received", cut.Markup));
        cut.ClickButton("Confirm goods received");

        cut.WaitForAssertion(() => Assert.Contains("Receipt saved and destination stock updated.", context.Snacks()));
        // The transfers are listed for the destination outlet 2.
        var transfers = (await context.Api<InventoryApiClient>().GetStockTransfersAsync(2)).Data!;
        var transfer = Assert.Single(transfers);
        Assert.Equal(3, transfer.Dispatch.Quantity);
        // The receipt records the receiving user's display name.
        Assert.Equal("Outlet Owner", transfer.Receipt!.ReceivedBy);
        // Only after receipt has the destination gained the 3 units.
        Assert.Equal((main - 3, park + 3), (await StockAt(context, 1, "Masala Tea"), await StockAt(context, 2, "Masala Tea")));
    }
}
