/*
 * Opens the inventory dialogs directly through IDialogService and drives them the way a user
 * would. Each test then checks what the dialog produced: the JS interop download call, a print job
 * recorded by the StandInServer, the dialog's result data, or records read back through the API
 * clients. ShowAsync wraps a placeholder component in the dialog providers so that a shown dialog
 * has somewhere to render. PrintJobAsync polls the server because a print lands after the click
 * returns. Each test builds a fresh bunit context from InventoryTestHost, while xUnit shares the
 * StandInServer fixture across the class.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Bunit.Rendering;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Models;
using POS.Shared.Services;

namespace POS.Tests.Inventory;

/// <summary>The purchasing, barcode and compatibility dialogs no page of the first commit opens, and the bulk import ProductsPage opens.</summary>
public sealed class InventoryDialogTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// MudSpacer is rendered only as a host inside RenderWithProviders, which puts a
    /// MudDialogProvider in the tree, so the dialog's markup appears in the returned cut. The
    /// caller gets the root, for finding buttons, and the reference whose Result completes when the
    /// dialog closes.
    /// </summary>
    private static async Task<(IRenderedComponent<ContainerFragment> Cut, IDialogReference Dialog)> ShowAsync<TDialog>(BunitContext context, DialogParameters parameters)
        where TDialog : Microsoft.AspNetCore.Components.IComponent
    {
        var cut = context.RenderWithProviders<MudSpacer>();
        var dialogs = context.Services.GetRequiredService<IDialogService>();
        // Shown inside InvokeAsync so the provider's re-render runs on the renderer's dispatcher.
        var dialog = await cut.InvokeAsync(() => dialogs.ShowAsync<TDialog>(string.Empty, parameters));
        // Without this wait, a FindAll straight after ShowAsync could run before the dialog's
        // buttons exist.
        cut.WaitForComponent<TDialog>();
        return (cut, dialog);
    }

    /// <summary>The print job the stand-in queued for <paramref name="reference"/> (the dialog dispatches it asynchronously).</summary>
    private async Task<JsonNode?> PrintJobAsync(string reference)
    {
        using var http = new HttpClient { BaseAddress = standIn.BaseUri };
        // Up to 50 tries with 100 ms pauses, about five seconds in all. Null means no job with
        // that reference showed up in that time.
        for (var attempt = 0; attempt < 50; attempt++)
        {
            // The whole job list is fetched on every try and matched on referenceNumber. An item
            // lacking that property yields null and does not match.
            var job = (await http.GetFromJsonAsync<JsonArray>("api/print-jobs"))!.FirstOrDefault(item => item?["referenceNumber"]?.GetValue<string>() == reference);
            if (job is not null)
            {
                return job;
            }

            await Task.Delay(100);
        }

        return null;
    }

    [Fact]
    public async Task The_purchase_order_dialog_exports_csv_and_queues_its_print()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var order = new PurchaseOrderDto
        {
            PurchaseOrderNumber = "PO-0042", OutletId = 1, OutletName = "Main Outlet", SupplierName = "Bean Traders", Status = "Draft",
            Lines = [new PurchaseOrderLineDto { DisplayName = "Filter Coffee", SuggestedQuantity = 26, UnitCost = 10, LineTotal = 260 }]
        };
        // The key "PurchaseOrder" must match the dialog's parameter name.
        var (cut, _) = await ShowAsync<PurchaseOrderDetailDialog>(context, new DialogParameters { ["PurchaseOrder"] = order });

        cut.ClickButton("Export CSV");
        // Single asserts the export made exactly one download call. Argument 0 is the file name,
        // built here from the order number, and argument 1 is the CSV text.
        var csv = context.JSInterop.Invocations["posPrint.downloadText"].Single();
        Assert.Equal("PO-0042-purchase-order.csv", csv.Arguments[0]);
        Assert.Contains("Filter Coffee", (string)csv.Arguments[1]!);

        // Matches any button whose text contains "Print". ClickButton would need the exact label.
        await cut.InvokeAsync(() => cut.FindAll("button").First(button => button.TextContent.Contains("Print")).Click());
        Assert.NotNull(await PrintJobAsync("PO-0042"));
    }

    [Fact]
    public async Task The_purchase_return_dialog_exports_csv_and_prints_well_formed_html()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var purchaseReturn = new PurchaseReturnDto
        {
            ReturnNumber = "PR-0007", GrnNumber = "GRN-0003", SupplierName = "Snack Hub", OutletName = "Main Outlet", Reason = "Damaged", ItemCount = 1, TotalAmount = 60,
            Lines = [new PurchaseReturnLineDto { ProductName = "Veg Samosa", QuantityReturned = 10, UnitCost = 6, LineTotal = 60 }]
        };
        var (cut, _) = await ShowAsync<PurchaseReturnDetailDialog>(context, new DialogParameters { ["PurchaseReturn"] = purchaseReturn });

        cut.ClickButton("Export CSV");
        // Checks the row layout: quoted name, quantity, then money with two decimals, so UnitCost
        // 6 becomes "6.00" and LineTotal 60 becomes "60.00".
        Assert.Contains("\"Veg Samosa\",10,6.00,60.00", (string)context.JSInterop.Invocations["posPrint.downloadText"].Single().Arguments[1]!);

        cut.ClickButton("Print Return");
        var html = (await PrintJobAsync("PR-0007"))!["htmlContent"]!.GetValue<string>();
        // Splitting on a tag gives one more piece than it has occurrences, so equal piece counts
        // mean equal numbers of opening and closing tags. For example, two "<section" and two
        // "</section>" give 3 and 3. "<section" never matches inside "</section>", so closings are
        // not counted as openings.
        Assert.Equal(html.Split("<section").Length, html.Split("</section>").Length);
        Assert.Equal(html.Split("<div").Length, html.Split("</div>").Length);
    }

    [Fact]
    public async Task The_barcode_review_returns_the_items_with_their_sticker_quantities()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        List<BarcodePrintReviewItem> items =
        [
            new() { LabelName = "Tea", ProductName = "Masala Tea", Barcode = "890100000001", SellingPrice = 20, Quantity = 2 },
            new() { LabelName = "Coffee", ProductName = "Filter Coffee", Barcode = "890100000002", SellingPrice = 30, Quantity = 1 }
        ];
        var (cut, dialog) = await ShowAsync<BarcodePrintReviewDialog>(context, new DialogParameters { ["Items"] = items });

        // Sets the second item's quantity to 0 by raising ValueChanged on the second numeric field
        // directly. Index 1 assumes the fields render in item order.
        await cut.InvokeAsync(() => cut.FindComponents<MudNumericField<int>>()[1].Instance.ValueChanged.InvokeAsync(0));
        // The last button in the dialog is taken to be the confirm action.
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last().Click());

        var result = await dialog.Result;
        var returned = Assert.IsType<List<BarcodePrintReviewItem>>(result!.Data);
        // The row set to 0 is still returned with quantity 0, not dropped from the list.
        Assert.Equal([2, 0], returned.Select(item => item.Quantity));
    }

    [Fact]
    public async Task A_compatibility_group_needs_models_and_is_saved_through_the_products_api()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var model = new ProductCompatibilityGroupUpsertDto { Name = "Galaxy A series" };
        var (cut, dialog) = await ShowAsync<ProductCompatibilityGroupDialog>(context, new DialogParameters { ["Model"] = model });

        // No models are entered yet, so this click must raise a snackbar and leave the dialog open
        // rather than close it.
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last().Click());
        cut.WaitForAssertion(() => Assert.Contains("Enter at least one supported mobile model.", context.Snacks()));

        // The dialog got this same model object as its parameter, so setting SupportedModels here
        // changes what the next click saves.
        model.SupportedModels = "Galaxy A14\nGalaxy A15";
        await cut.InvokeAsync(() => cut.FindAll(".mud-dialog button").Last().Click());

        var saved = Assert.IsType<ProductCompatibilityGroupDto>((await dialog.Result)!.Data);
        // The newline-separated text comes back split into one model per line.
        Assert.Equal(["Galaxy A14", "Galaxy A15"], saved.Models);
        Assert.Contains((await context.Api<ProductsApiClient>().GetCompatibilityGroupsAsync()).Data!, group => group.Name == "Galaxy A series");
    }

    [Fact]
    public async Task Bulk_import_creates_the_pasted_products_and_reports_the_rows_to_correct()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<ProductsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Masala Tea", cut.Markup));

        cut.ClickButton("Bulk Add");
        cut.WaitForComponent<ProductBulkImportDialog>();
        // The paste has a header line and three rows. The second row quotes a name containing a
        // comma, and the last names category "Nowhere" and has only three fields.
        await cut.InvokeAsync(() => cut.Find(".mud-dialog textarea").Input("Name,Category,Selling price\nLemon Tea,Beverages,22,9,Cup,0902,5,30\n\"Tea, Ginger\",Beverages,25,10,Cup,0902,5,12\nMystery,Nowhere,10"));
        // Three rows are counted, so the header line is not treated as data.
        cut.WaitForAssertion(() => Assert.Contains("3 row(s) ready.", cut.Markup));
        cut.ClickButton("Import", ".mud-dialog");

        // Only the "Mystery,Nowhere" row is left for correction. The two Beverages rows are
        // created.
        cut.WaitForAssertion(() => Assert.Contains("2 product(s) created. 1 row(s) need correction.", context.Snacks()));
        var products = (await context.Api<ProductsApiClient>().GetAllAsync()).Data!;
        var lemon = products.Single(product => product.Name == "Lemon Tea");
        // Columns map in order: selling 22, purchase 9, then "Cup" and "0902" (not asserted), tax
        // 5, stock 30. "Beverages" resolves to category id 1.
        Assert.Equal((1, 22m, 9m, 5m, 30), (lemon.CategoryId, lemon.SellingPrice, lemon.PurchasePrice, lemon.TaxRate, lemon.StockQuantity));
        var ginger = products.Single(product => product.Name == "Tea, Ginger");
        // The quoted field keeps its comma, so the name is "Tea, Ginger" and the later columns are
        // not shifted.
        Assert.Equal((1, 25m, 10m, 12), (ginger.CategoryId, ginger.SellingPrice, ginger.PurchasePrice, ginger.StockQuantity));
    }
}
