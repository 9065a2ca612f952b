/*
 * Drives one call per API client group end to end against the StandInServer fixture. Client builds
 * a fresh service provider per call with this test's recovery browser as IJSRuntime, signs it in
 * and resolves the client, so two Client calls in one test are two sessions that share browser
 * storage. Ok turns a failed ApiResult into a test failure carrying its error message. Stored
 * reads the server's JSON directly to confirm what a call saved. Every provider created is
 * disposed with the test instance.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Tests.Services;

/// <summary>One representative call per group of API clients, through the library's registration and sign-in against the stand-in.</summary>
public sealed class ApiClientGroupTests(StandInServer standIn) : IClassFixture<StandInServer>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own browser whose storage all of
    /// that test's sessions share; the currency test relies on this to load in one session what
    /// another saved.
    /// </summary>
    private readonly RecoveryJsRuntime _browser = new();
    private readonly List<ServiceProvider> _sessions = [];

    private async Task<T> Client<T>() where T : notnull
    {
        var session = standIn.CreateServices(services => services.AddSingleton<IJSRuntime>(_browser));
        _sessions.Add(session);
        await standIn.SignedInAsync(session);
        return session.GetRequiredService<T>();
    }

    /// <summary>
    /// A bare HttpClient with no sign-in is used, so the read bypasses the client under test; the
    /// path is relative to the fixture's base URI.
    /// </summary>
    private async Task<JsonNode> Stored(string path) =>
        (await new HttpClient { BaseAddress = standIn.BaseUri }.GetFromJsonAsync<JsonNode>(path))!;

    private static T Ok<T>(ApiResult<T> result)
    {
        Assert.True(result.IsSuccess, result.ErrorMessage);
        return result.Data!;
    }

    [Fact]
    public async Task Customers_are_created_updated_listed_and_deleted()
    {
        var customers = await Client<CustomersApiClient>();
        var saved = Ok(await customers.SaveAndReturnAsync(new CustomerUpsertDto { Name = "Asha", PhoneNumber = "9876543210" }));
        // Sending the saved Id turns this second save into an update of the same customer.
        Ok(await customers.SaveAndReturnAsync(new CustomerUpsertDto { Id = saved.Id, Name = "Asha K", PhoneNumber = "9876543210" }));

        // Assert.Single with the filter also proves the update did not add a second record for
        // that id.
        Assert.Equal("Asha K", Assert.Single(Ok(await customers.GetAllAsync()), c => c.Id == saved.Id).Name);
        await customers.DeleteAsync(saved.Id);
        Assert.DoesNotContain(Ok(await customers.GetAllAsync()), c => c.Id == saved.Id);
    }

    [Fact]
    public async Task Categories_save_and_list_for_an_outlet()
    {
        var categories = await Client<CategoriesApiClient>();
        var saved = await categories.SaveAndReturnAsync(new CategoryUpsertDto { Name = "Cakes", OutletId = 1, IsActive = true });

        // The listing is filtered by outletId 1, and the saved category must appear in it with its
        // name and outlet.
        Assert.Contains(Ok(await categories.GetAllAsync(outletId: 1)), c => c.Id == saved.Id && c.Name == "Cakes" && c.OutletId == 1);
    }

    [Fact]
    public async Task Products_and_compatibility_groups_save_list_and_delete()
    {
        var products = await Client<ProductsApiClient>();
        var group = Ok(await products.SaveCompatibilityGroupAsync(new ProductCompatibilityGroupUpsertDto { Name = "USB-C", SupportedModels = "A1, A2" }));
        var product = Ok(await products.SaveAndReturnAsync(new ProductUpsertDto { Name = "Charger", CategoryId = 1, SellingPrice = 499m, CompatibilityGroupId = group.Id }));

        Assert.Contains(Ok(await products.GetCompatibilityGroupsAsync()), g => g.Id == group.Id && g.SupportedModels == "A1, A2");
        Assert.Contains(Ok(await products.GetAllAsync("Charger")), p => p.Id == product.Id && p.SellingPrice == 499m && p.CompatibilityGroupId == group.Id);
        Ok(await products.DeleteAsync(product.Id));
        // A second delete of the same product reports failure rather than success.
        Assert.False((await products.DeleteAsync(product.Id)).IsSuccess);
    }

    [Fact]
    public async Task Stock_adjustment_is_sent_and_its_saved_request_cleared()
    {
        var inventory = await Client<InventoryApiClient>();
        var request = new InventoryAdjustmentDto { OutletId = 1, ProductId = 1, Quantity = 2, MovementType = StockMovementType.StockOut, Reason = "Damaged", OperationId = Guid.NewGuid() };
        // The id is kept aside because the client replaces the request's OperationId after a
        // successful send, as asserted below.
        var operation = request.OperationId;
        // Reads productId 1's stockQuantity from the products array of the stored inventory
        // overview.
        int Stock(JsonNode overview) => overview["products"]!.AsArray().First(p => p!["productId"]!.GetValue<int>() == 1)!["stockQuantity"]!.GetValue<int>();
        var before = Stock(await Stored("api/inventory"));

        Ok(await inventory.AdjustStockAsync(request));

        // A successful adjustment leaves no saved request in recovery storage and gives the
        // request a new OperationId for its next send.
        Assert.Null(await inventory.GetPendingAsync());
        Assert.NotEqual(operation, request.OperationId);
        // A StockOut of 2 lowers the stored quantity by 2; for example, 10 becomes 8.
        Assert.Equal(before - 2, Stock(await Stored("api/inventory")));
    }

    [Fact]
    public async Task Shift_opens_with_the_opening_cash()
    {
        var shifts = await Client<ShiftsApiClient>();
        var shift = Ok(await shifts.OpenAsync(new OpenShiftDto { OutletId = 2, OpeningCash = 1500m, Notes = "Morning" }));

        Assert.True(shift.Id > 0);
        Assert.Equal((2, 1500m), (shift.OutletId, shift.OpeningCash));
    }

    [Fact]
    public async Task Owner_admin_discount_coupon_saves_lists_and_deletes()
    {
        var ownerAdmin = await Client<OwnerAdminApiClient>();
        var coupon = Ok(await ownerAdmin.SaveDiscountCouponAsync(new DiscountCouponUpsertDto { Code = "FEST10", Name = "Festival", DiscountType = "Percent", Value = 10m }));

        // activeOnly: true still lists the new coupon, so a coupon saved with only these fields is
        // active.
        Assert.Contains(Ok(await ownerAdmin.GetDiscountCouponsAsync(activeOnly: true)), c => c.Id == coupon.Id && c.Code == "FEST10");
        Ok(await ownerAdmin.DeleteDiscountCouponAsync(coupon.Id));
        Assert.DoesNotContain(Ok(await ownerAdmin.GetDiscountCouponsAsync()), c => c.Id == coupon.Id);
    }

    [Fact]
    public async Task Custom_order_settings_save_and_read_back()
    {
        var orders = await Client<CustomOrdersApiClient>();
        var settings = new CustomOrderSettingsDto(Guid.NewGuid(), 1, "Cake studio", true, 24, 50m, 3m, 10m, 20,
            true, true, true, true, true, true, true, true, true, false, Flavours: ["Vanilla", "Chocolate"]);

        Ok(await orders.SaveSettingsAsync(1, settings));

        var read = Ok(await orders.SettingsAsync(1));
        Assert.Equal((settings.ChannelId, "Cake studio", 24), (read.ChannelId, read.DisplayName, read.MinimumLeadHours));
        Assert.Equal(["Vanilla", "Chocolate"], read.Flavours!);
    }

    [Fact]
    public async Task Jobsheet_saves_through_the_recovery_store_and_lists()
    {
        var jobsheets = await Client<JobsheetsApiClient>();
        var request = new JobsheetUpsertDto { OutletId = 1, CustomerName = "Ravi", Mobile = "9000000001", DeviceType = "Phone", ReportedFault = "No power" };

        var saved = Ok(await jobsheets.SaveAsync(request));

        Assert.True(saved.Id > 0);
        // Success also clears the jobsheet recovery entry that the save went through.
        Assert.Null(await jobsheets.GetPendingAsync());
        Assert.Contains(Ok(await jobsheets.GetAsync("Ravi", 1)), j => j.Id == saved.Id && j.ReportedFault == "No power");
    }

    [Fact]
    public async Task Financial_account_save_carries_the_selected_tenant()
    {
        var accounts = await Client<FinancialAccountsApiClient>();
        // The tenant is set on the client, not on the DTO. The stored account shows it under a
        // Pascal-case ClientTenantId key next to a camel-case id.
        accounts.ClientTenantId = 7;

        var saved = Ok(await accounts.SaveAsync(new FinancialAccountUpsertDto()));

        Assert.Contains((await Stored("api/financial-accounts"))["accounts"]!.AsArray(), a => a!["id"]!.GetValue<int>() == saved.Id && a["ClientTenantId"]!.GetValue<int>() == 7);
    }

    [Fact]
    public async Task Dispatched_print_job_is_pending_and_claimed_once()
    {
        var printing = await Client<PrintDispatchApiClient>();
        var job = Ok(await printing.DispatchAsync(new PrintJobRequestDto { OutletId = 41, Title = "Bill", ReferenceNumber = "INV-41", TextContent = "Total 100" }));

        Assert.True(job.IsAccepted);
        Assert.Contains(Ok(await printing.GetPendingAsync(41)), j => j.Id == job.PrintJobId && j.ReferenceNumber == "INV-41");
        Ok(await printing.ClaimAsync(job.PrintJobId, new PrintJobClaimRequestDto { BridgeName = "counter" }));
        // A second claim of the same job by a different bridge fails with an "already claimed"
        // message.
        Assert.Contains("already claimed", (await printing.ClaimAsync(job.PrintJobId, new PrintJobClaimRequestDto { BridgeName = "kitchen" })).ErrorMessage);
    }

    [Fact]
    public async Task Payment_provider_connection_saves_and_lists()
    {
        var providers = await Client<PaymentProvidersApiClient>();
        Ok(await providers.SaveConnectionAsync(new PaymentProviderConnectionSaveDto()));

        Assert.Single(Ok(await providers.GetConnectionsAsync()));
    }

    [Fact]
    public async Task Sms_provider_saves_and_reads_back()
    {
        var sms = await Client<SmsApiClient>();
        Ok(await sms.SaveProviderAsync(new SmsProviderConfigDto { Enabled = true, Provider = "Msg91", Routes = [new SmsProviderRouteDto { Code = "INVOICE", Enabled = true, ProviderTemplateId = "T-1" }] }));

        var provider = Ok(await sms.GetProviderAsync());
        Assert.Equal((true, "Msg91"), (provider.Enabled, provider.Provider));
        Assert.Equal("T-1", Assert.Single(provider.Routes).ProviderTemplateId);
    }

    [Fact]
    public async Task Currency_choice_is_saved_loaded_in_a_new_session_and_formats_amounts()
    {
        var currency = await Client<CurrencyDisplayService>();
        // Before any choice is saved, amounts format in rupees with two decimals.
        Assert.Equal("₹1,234.50", currency.Format(1234.5m));

        // The lower-case code is accepted, and a new session reads it back as USD.
        await currency.SaveAsync("usd");
        var next = await Client<CurrencyDisplayService>();
        await next.LoadAsync();
        Assert.Equal(("USD", "$12.00"), (next.Current.CurrencyCode, next.Format(12m)));

        // An unknown code does not keep the previous USD choice; the current currency falls back
        // to INR.
        await next.SaveAsync("XYZ");
        Assert.Equal("INR", next.Current.CurrencyCode);
    }

    /// <summary>
    /// Disposes every session that Client created during this test.
    /// </summary>
    public void Dispose() => _sessions.ForEach(session => session.Dispose());
}
