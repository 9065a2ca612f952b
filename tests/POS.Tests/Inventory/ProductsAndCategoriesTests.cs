/*
 * Drives ProductsPage and CategoriesPage with their edit and confirm dialogs against the
 * StandInServer. Saves are checked through the Products, Inventory and Categories API clients.
 * Some tests first change data through the API so that the page's list is stale and the UI delete
 * is refused. For those cases the tests require exactly one snackbar and no success message.
 */
using Bunit;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Inventory;

public sealed class ProductsAndCategoriesTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_product_is_saved_from_the_edit_dialog_with_its_category_and_opening_stock()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<ProductsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Masala Tea", cut.Markup));

        cut.ClickButton("Add Product");
        var dialog = cut.WaitForComponent<ProductEditDialog>();
        // The dialog preselects an outlet, and the test later expects the saved product at that
        // outlet.
        var outletId = dialog.Instance.SelectedOutletId;
        Assert.True(outletId > 0);
        cut.ClickButton("Save", ".mud-dialog");
        // An empty model fails the Name validation and is not saved.
        cut.WaitForAssertion(() => Assert.Contains("The Name field is required.", cut.Markup));

        // Fields are set directly on the dialog's model. The padded name must be saved trimmed, as
        // "Ginger Tea".
        dialog.Instance.Model.Name = " Ginger Tea ";
        dialog.Instance.Model.CategoryId = 1;
        dialog.Instance.Model.SellingPrice = 25;
        (dialog.Instance.Model.TrackStock, dialog.Instance.Model.StockQuantity) = (true, 12);
        cut.ClickButton("Save", ".mud-dialog");

        cut.WaitForAssertion(() => Assert.Contains("Product saved successfully.", context.Snacks()));
        var products = await context.Api<ProductsApiClient>().GetAllAsync();
        // Category id 1 must come back named "Beverages", so the saved product is linked to the
        // existing category.
        Assert.Contains(products.Data!, product => product.Name == "Ginger Tea" && product.OutletId == outletId && product.CategoryId == 1 && product.CategoryName == "Beverages");
        var stock = (await context.Api<InventoryApiClient>().SearchItemsAsync(outletId, "Ginger Tea")).Data!.Single();
        // The opening stock of 12 shows up through inventory search at the chosen outlet.
        Assert.Equal((12, "Beverages"), (stock.StockQuantity, stock.CategoryName));
    }

    [Fact]
    public async Task A_product_delete_refused_by_the_api_is_reported_and_not_announced_as_done()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<ProductsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Veg Samosa", cut.Markup));
        // Someone else removed it meanwhile: the API now refuses the delete.
        Assert.True((await context.Api<ProductsApiClient>().DeleteAsync(3)).IsSuccess);

        // The last button in the product's row is taken as delete.
        await cut.InvokeAsync(() => cut.ButtonsNear("Veg Samosa").Last().Click());
        cut.WaitForComponent<ConfirmActionDialog>();
        cut.ClickButton("Delete Product", ".mud-dialog");

        // One snackbar only, and it is not "Product deleted.", so the refusal is reported once.
        cut.WaitForAssertion(() => Assert.Single(context.Snacks()));
        Assert.DoesNotContain("Product deleted.", context.Snacks());
    }

    [Fact]
    public async Task A_deleted_tracked_product_takes_its_stock_at_every_outlet_out_of_the_inventory_and_valuation()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<ProductsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Filter Coffee", cut.Markup));

        await cut.InvokeAsync(() => cut.ButtonsNear("Filter Coffee").Last().Click());
        cut.WaitForComponent<ConfirmActionDialog>();
        cut.ClickButton("Delete Product", ".mud-dialog");

        cut.WaitForAssertion(() => Assert.Contains("Product deleted.", context.Snacks()));
        var inventory = context.Api<InventoryApiClient>();
        // Product id 2 is gone from the valuation rows.
        Assert.DoesNotContain((await inventory.GetValuationAsync()).Data!.Rows, row => row.ProductId == 2);
        // Searching with outlet id 0 finds nothing for Filter Coffee yet still finds Masala Tea.
        // So the empty result comes from the delete, not from a search that finds nothing at all.
        Assert.Empty((await inventory.SearchItemsAsync(0, "Filter Coffee")).Data!);
        Assert.NotEmpty((await inventory.SearchItemsAsync(0, "Masala Tea")).Data!);
    }

    [Fact]
    public async Task A_category_is_saved_with_its_sub_categories()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<CategoriesPage>();
        cut.WaitForAssertion(() => Assert.Contains("Beverages", cut.Markup));

        cut.ClickButton("Add Category");
        var dialog = cut.WaitForComponent<CategoryEditDialog>();
        // The last dialog button, Save, is disabled while the name is empty.
        Assert.True(cut.FindAll(".mud-dialog button").Last().HasAttribute("disabled"));
        dialog.Instance.Model.Name = "Desserts";
        // The textarea with four rows holds the sub-categories, one per line. The trailing newline
        // must not add a third, empty entry.
        await cut.InvokeAsync(() => cut.Find(".mud-dialog textarea[rows='4']").Input("Ice Cream\nCakes\n"));
        cut.ClickButton("Save", ".mud-dialog");

        cut.WaitForAssertion(() => Assert.Contains("Category saved with 2 sub-categories.", context.Snacks()));
        var categories = (await context.Api<CategoriesApiClient>().GetAllAsync()).Data!;
        var parent = categories.Single(category => category.Name == "Desserts");
        // Sub-categories are linked to the new parent and keep their entered order.
        Assert.Equal(["Ice Cream", "Cakes"], categories.Where(category => category.ParentCategoryId == parent.Id).Select(category => category.Name));
    }

    [Fact]
    public async Task A_category_with_products_or_sub_categories_cannot_be_deleted()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<CategoriesPage>();
        cut.WaitForAssertion(() => Assert.Contains("Seasonal", cut.Markup));
        var categories = (await context.Api<CategoriesApiClient>().GetAllAsync()).Data!;
        var beverages = categories.Single(category => category.Name == "Beverages");
        Assert.True(beverages.ProductCount > 0);
        // Beverages has two sub-categories, one of them Coffee, and it also has products.
        Assert.Equal((2, "Beverages"), (beverages.SubCategoryCount, categories.Single(category => category.Name == "Coffee").ParentCategoryName));

        // The row showing this text has its last button, delete, disabled, while Seasonal's stays
        // enabled.
        Assert.True(cut.ButtonsNear("Hot and cold drinks").Last().HasAttribute("disabled"));
        Assert.False(cut.ButtonsNear("Seasonal").Last().HasAttribute("disabled"));
        // The API refuses the delete of category 1 too, by throwing, so the rule is not only
        // enforced in the UI.
        await Assert.ThrowsAnyAsync<Exception>(() => context.Api<CategoriesApiClient>().DeleteAsync(1));
    }

    [Fact]
    public async Task A_category_refusal_by_the_api_is_shown_instead_of_breaking_the_page()
    {
        await using var context = await InventoryTestHost.CreateAsync(standIn);
        var cut = context.RenderWithProviders<CategoriesPage>();
        cut.WaitForAssertion(() => Assert.Contains("Seasonal", cut.Markup));
        // Category 4 is deleted behind the page's back. The page still lists Seasonal, so the UI
        // delete that follows is refused.
        await context.Api<CategoriesApiClient>().DeleteAsync(4);

        await cut.InvokeAsync(() => cut.ButtonsNear("Seasonal").Last().Click());
        cut.WaitForComponent<ConfirmActionDialog>();
        cut.ClickButton("Delete Category", ".mud-dialog");

        cut.WaitForAssertion(() => Assert.Single(context.Snacks()));
        Assert.DoesNotContain("Category deleted.", context.Snacks());
        // After the refusal, the page still renders and still lists Seasonal.
        Assert.Contains("Seasonal", cut.Markup);
    }
}
