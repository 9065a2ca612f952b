/*
 * Handles customer, vehicle and product lookup, building bill lines, line money math, loading
 * print and credit settings, and quoting coupons for the GST billing page. The search methods
 * filter the in-memory _customers and _products lists and return capped results as completed
 * tasks. Selecting a customer or product fills the selection fields that AddParticular and
 * RedeemCouponAsync read, and a customer change drops any coupon quote. AddParticularProfileAsync
 * creates a catalog product through a dialog, inserts it into _products and then hands it to
 * AddParticular. Line amounts chain from gross to discount to taxable to tax-inclusive total.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using QRCoder;

namespace POS.Shared.Components.Pages;

public partial class GstBillingPage : ComponentBase
{
    /// <summary>
    /// Both flags are set while an async operation runs and reset in finally; _quotingCoupon also
    /// stops RedeemCouponAsync from starting a second quote.
    /// </summary>
    private bool _quotingCoupon; private bool _addingParticular;

    private async Task AddParticularProfileAsync()
    {
        if (_outletId is null) return;
        _addingParticular = true; try
        {
            // First throws if the outlet is missing from _outlets; the catch below turns that into
            // an error snackbar.
            var outlet = _outlets.First(item => item.Id == _outletId.Value);
            // UOMs, tax rules, compatibility groups and variants are shared masters.
            var categoriesTask = CategoriesForProductEditorAsync(_outletId.Value);
            var variantsTask = ProductsApiClient.GetVariantNamesAsync();
            var uomsTask = ProductsApiClient.GetUomsAsync();
            var taxRulesTask = OwnerAdminApiClient.GetTaxRulesAsync(outlet.ClientTenantId);
            var compatibilityTask = ProductsApiClient.GetCompatibilityGroupsAsync(outlet.ClientTenantId);
            // The five lookups run concurrently, so the .Result reads in the dialog parameters
            // only touch finished tasks.
            await Task.WhenAll(categoriesTask, variantsTask, uomsTask, taxRulesTask, compatibilityTask);
            var user = await AuthService.GetCurrentUserAsync();
            var draft = new ProductUpsertDto { ClientTenantId = outlet.ClientTenantId, OutletId = outlet.Id, IsActive = true, Uom = "Pc", GstType = "CGST + SGST", TrackStock = false };
            var dialogResult = await (await DialogService.ShowAsync<ProductEditDialog>(string.Empty, new DialogParameters
            {
                ["Model"] = draft, ["Categories"] = categoriesTask.Result, ["ClientOptions"] = new List<ClientTenantDto>(), ["OutletOptions"] = _outlets,
                ["VariantNames"] = variantsTask.Result.Data?.Select(item => item.Name).ToList() ?? new(), ["Uoms"] = uomsTask.Result.Data ?? new(),
                ["TaxRules"] = taxRulesTask.Result.Data ?? new(), ["CompatibilityGroups"] = compatibilityTask.Result.Data ?? new(),
                ["IsSuperAdmin"] = user?.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) == true,
                ["CanManageSharedConfiguration"] = OutletConnectivity.Profile.Mode != "LanOnly",
                ["BusinessProfileCode"] = "GST_BILLING", ["SelectedOutletId"] = outlet.Id
            }, new DialogOptions
            { MaxWidth = MaxWidth.ExtraExtraLarge, FullWidth = true, CloseButton = false, BackdropClick = false, CloseOnEscapeKey = false })).Result;
            // Returns when the dialog result is null, the dialog was canceled, or its data is not
            // a ProductUpsertDto.
            if (dialogResult?.Canceled != false || dialogResult.Data is not ProductUpsertDto profile) return;
            // A tenant chosen in the dialog is kept; the outlet is always forced to the current
            // one.
            profile.ClientTenantId ??= outlet.ClientTenantId;
            profile.OutletId = outlet.Id;
            var saved = await ProductsApiClient.SaveAndReturnAsync(profile);
            if (!saved.IsSuccess || saved.Data is null) { Snackbar.Add(saved.ErrorMessage ?? "Unable to save particular.", Severity.Error); return; }
            // Re-sorting keeps _products in the same name order that LoadProductsAsync produces.
            _products.Add(saved.Data); _products = _products.OrderBy(product => product.Name).ToList();
            // Setting both selection fields lets AddParticular pick up the new product, adding it
            // at quantity 1 and its selling price.
            _productToAdd = saved.Data.Id; _selectedProduct = saved.Data; AddParticular();
            Snackbar.Add("Product saved in the catalog and added to this bill.", Severity.Success);
        }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); } finally { _addingParticular = false; }
    }

    private async Task<List<CategoryDto>> CategoriesForProductEditorAsync(int outletId)
    {
        var response = await CategoriesApiClient.GetAllAsync(outletId: outletId);
        // Only active categories are offered; a response without data yields an empty list.
        return response.Data?.Where(category => category.IsActive).ToList() ?? [];
    }

    private Task<IEnumerable<CustomerDto>> SearchCustomersAsync(string? value, CancellationToken cancellationToken)
    {
        var term = value?.Trim() ?? string.Empty;
        // An empty or whitespace term returns the first 30 customers; otherwise the term is
        // matched case-insensitively anywhere in the joined search text, so "9876" finds any phone
        // containing it.
        return Task.FromResult<IEnumerable<CustomerDto>>(_customers.Where(customer => string.IsNullOrWhiteSpace(term) || CustomerSearchText(customer).Contains(term, StringComparison.OrdinalIgnoreCase)).Take(30));
    }

    /// <summary>
    /// string.Join turns null fields into empty strings, so customers with missing details are
    /// still searchable by the rest.
    /// </summary>
    private static string CustomerSearchText(CustomerDto customer) => string.Join(" ", customer.Name, customer.LegalName, customer.PhoneNumber, customer.AlternatePhoneNumber, customer.Gstin, customer.CustomerCode, customer.VehicleNumber);
    /// <summary>
    /// Phone and vehicle are appended only when present, giving "Name", "Name · phone" or "Name ·
    /// phone · vehicle".
    /// </summary>
    private static string CustomerSearchLabel(CustomerDto? customer) => customer is null ? string.Empty : $"{customer.Name}{(string.IsNullOrWhiteSpace(customer.PhoneNumber) ? "" : $" · {customer.PhoneNumber}")}{(string.IsNullOrWhiteSpace(customer.VehicleNumber) ? "" : $" · {customer.VehicleNumber}")}";

    private void OnCustomerChanged(CustomerDto? customer)
    {
        // A coupon quote is intentionally bound to the exact customer, items and
        // subtotal. Changing any of those facts must block stale finalization.
        if (_couponQuote is not null && _customerId != customer?.Id) ClearDiscount();
        _selectedCustomer = customer;
        _customerId = customer?.Id;
        // Carry the customer's vehicle number onto the bill.
        if (!string.IsNullOrWhiteSpace(customer?.VehicleNumber)) _vehicleNo = customer.VehicleNumber!;
    }

    private Task<IEnumerable<string>> SearchVehicleNumbersAsync(string? value, CancellationToken cancellationToken)
    {
        var term = NormalizeVehicleNumber(value);
        // Matching uses normalized forms, but suggestions are the raw stored numbers,
        // de-duplicated case-insensitively and capped at 20, so "KA 01 AB 1234" and "KA01AB1234"
        // can both appear.
        return Task.FromResult<IEnumerable<string>>(_customers.Select(customer => customer.VehicleNumber)
            .Where(number => !string.IsNullOrWhiteSpace(number) && (string.IsNullOrWhiteSpace(term) || NormalizeVehicleNumber(number)!.Contains(term, StringComparison.OrdinalIgnoreCase)))
            .Select(number => number!).Distinct(StringComparer.OrdinalIgnoreCase).Take(20));
    }

    private void OnVehicleNumberChanged(string? value)
    {
        _vehicleNo = NormalizeVehicleNumber(value) ?? string.Empty;
        // The first customer whose normalized vehicle equals the typed one is selected; with no
        // match the current customer is kept. OnCustomerChanged then overwrites _vehicleNo with
        // that customer's stored, un-normalized number.
        var matchingCustomer = _customers.FirstOrDefault(candidate => !string.IsNullOrWhiteSpace(candidate.VehicleNumber) && NormalizeVehicleNumber(candidate.VehicleNumber)!.Equals(_vehicleNo, StringComparison.OrdinalIgnoreCase));
        if (matchingCustomer is not null) OnCustomerChanged(matchingCustomer);
    }

    private Task<IEnumerable<ProductDto>> SearchProductsAsync(string? value, CancellationToken cancellationToken)
    {
        var term = value?.Trim() ?? string.Empty;
        // Same scheme as customer search but over product codes, barcodes, brand and category,
        // capped at 40.
        return Task.FromResult<IEnumerable<ProductDto>>(_products.Where(product => string.IsNullOrWhiteSpace(term) || ProductSearchText(product).Contains(term, StringComparison.OrdinalIgnoreCase)).Take(40));
    }

    private static string ProductSearchText(ProductDto product) => string.Join(" ", product.Name, product.BarcodeLabelName, product.HsnCode, product.Barcode, product.UniversalBarcode, product.ProductCode, product.BrandName, product.CompanyName, product.CategoryName);
    /// <summary>
    /// TaxRate formats with up to two decimals, so 18.00 shows as "GST 18%" and 12.5 as "GST
    /// 12.5%".
    /// </summary>
    private static string ProductSearchLabel(ProductDto? product) => product is null ? string.Empty : $"{product.Name} · HSN {(string.IsNullOrWhiteSpace(product.HsnCode) ? "not mapped" : product.HsnCode)} · GST {product.TaxRate:0.##}%";

    private void OnProductChanged(ProductDto? product)
    {
        _selectedProduct = product;
        _productToAdd = product?.Id;
    }

    private async Task OpenProductCatalogAsync()
    {
        // Keep the current bill intact: tax-code mapping is done in the product catalog
        // opened in a separate tab.
        await JSRuntime.InvokeVoidAsync("open", "/products", "_blank");
        Snackbar.Add("Product catalog opened in a new tab. Set category, HSN/SAC, GST type and tax rate there, then return and use Refresh products.", Severity.Info);
    }

    private Task OpenFirstHsnMappingAsync() =>
        EditHsnForLineAsync(_lines.FirstOrDefault(item => string.IsNullOrWhiteSpace(item.Product.HsnCode)) ?? _lines.First());

    private static string NormalizeVehicleNumber(string? value) =>
        new((value ?? string.Empty).Trim().ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
    /// <summary>
    /// Inactive products are dropped and the rest sorted by name; a response without data gives an
    /// empty list.
    /// </summary>
    private async Task LoadProductsAsync() => _products = (await ProductsApiClient.GetAllAsync(outletId: _outletId)).Data?.Where(x => x.IsActive).OrderBy(x => x.Name).ToList() ?? [];

    // Loads the outlet's receipt template, print routes, invoice series and tax profile.
    private async Task LoadPrintConfigurationAsync()
    {
        var templateTask = OwnerAdminApiClient.GetReceiptTemplateSettingsAsync(_outletId);
        var routesTask = OwnerAdminApiClient.GetPrintRoutesAsync(_outletId);
        var seriesTask = OwnerAdminApiClient.GetInvoiceSeriesSettingsAsync();
        // If the outlet is not in _outlets the tenant id is null and is passed on as such.
        var tenantId = _outlets.FirstOrDefault(outlet => outlet.Id == _outletId)?.ClientTenantId;
        var taxProfileTask = OwnerAdminApiClient.GetClientTaxProfileAsync(tenantId);
        await Task.WhenAll(templateTask, routesTask, seriesTask, taxProfileTask);
        // The template keeps its previous value when no data comes back, whereas routes, series
        // and tax profile reset to empty defaults.
        if (templateTask.Result.Data is not null) _receiptTemplate = templateTask.Result.Data;
        _printRoutes = routesTask.Result.Data ?? [];
        _invoiceSeries = seriesTask.Result.Data ?? [];
        _taxProfile = taxProfileTask.Result.Data ?? new();
    }

    private async Task LoadCreditPolicyAsync() =>
        _creditPolicy = (await OwnerAdminApiClient.GetCreditPolicySettingsAsync()).Data ?? new();

    // Paper sizes outside the supported list fall back to A4.
    private static bool IsSupportedInvoicePaper(string? value) => value is
        "Thermal58" or "Thermal60" or "Thermal76"
        or "Thermal80" or "Thermal82" or "Thermal112"
        or "A4" or "A5" or "A5Landscape" or "A4Landscape"
        or "HalfA4" or "LegalPortrait" or "Custom210x150" or "LegalLandscape";
    /// <summary>
    /// The match is exact and case-sensitive: "Thermal80" is kept, while "a4", null or "Letter"
    /// become "A4".
    /// </summary>
    private static string NormalizeDocumentPaper(string? value) => IsSupportedInvoicePaper(value) ? value! : "A4";

    private void AddParticular()
    {
        // The selected product wins over a lookup by _productToAdd; with neither resolvable
        // nothing is added.
        var product = _selectedProduct ?? _products.FirstOrDefault(x => x.Id == _productToAdd); if (product is null) return;
        // Adding a product already on the bill increments that line's quantity rather than adding
        // a second line; a new line captures the current SellingPrice as its rate.
        var existing = _lines.FirstOrDefault(x => x.Product.Id == product.Id); if (existing is null) _lines.Add(new(product, 1, product.SellingPrice)); else existing.Quantity++;
        // Clearing both fields means the next add needs a fresh selection.
        _productToAdd = null; _selectedProduct = null;
    }

    private static decimal LineGross(GstLine line) => line.Quantity * line.Rate;
    /// <summary>
    /// Example: quantity 2, rate 100, discount 10% gives gross 200, discount 20, taxable 180; with
    /// 18% tax LineTotal is 212.40. A discount above 100 is clamped, so taxable is never below
    /// zero.
    /// </summary>
    private static decimal LineDiscount(GstLine line) => LineGross(line) * Math.Clamp(line.DiscountPercent, 0, 100) / 100m;
    private static decimal LineTaxable(GstLine line) => LineGross(line) - LineDiscount(line);
    private decimal LineTotal(GstLine line) => LineTaxable(line) * (1 + line.Product.TaxRate / 100m);
    /// <summary>
    /// N2 gives two decimals with group separators in the current culture.
    /// </summary>
    private static string Money(decimal value) => $"₹{value:N2}";

    /// <summary>
    /// Split sums only tenders that IsCollectedTender accepts, credit counts nothing as paid, and
    /// other methods cap the advance at GrandTotal, so 1500 against a 1200 bill counts as 1200.
    /// </summary>
    private decimal EffectivePaidAmount =>
        _paymentMethod switch
        {
            PaymentMethod.Split => _splitPayments.Where(payment => IsCollectedTender(payment.Method)).Sum(payment => payment.Amount),
            PaymentMethod.Credit => 0,
            _ => Math.Min(_advance, GrandTotal)
        };

    private async Task RedeemCouponAsync()
    {
        // No quote without an outlet, a code or bill lines, or while one is already running.
        if (_outletId is null || string.IsNullOrWhiteSpace(_couponCode) || _lines.Count == 0 || _quotingCoupon) return;
        _quotingCoupon = true;
        // The earlier error is cleared before the request; exceptions from the call are not caught
        // here and propagate after finally runs.
        _discountError = string.Empty;
        try
        {
            // This is an exact-bill preview, not a consuming redemption.
            var quote = await OwnerAdminApiClient.QuoteCouponRedemptionAsync(new()
            {
                Code = _couponCode.Trim().ToUpperInvariant(),
                OutletId = _outletId.Value,
                CustomerId = _customerId,
                CustomerPhone = _selectedCustomer?.PhoneNumber ?? string.Empty,
                SubTotal = PreBillTaxable,
                Items = _lines.Select(line => new CouponRedemptionItemDto
                {
                    ProductId = line.Product.Id,
                    CategoryId = line.Product.CategoryId,
                    LineSubTotal = LineTaxable(line)
                }).ToList()
            }, false);
            if (!quote.IsSuccess || quote.Data is null)
            {
                // A failed quote discards any previous quote so it cannot be applied to this bill.
                _couponQuote = null;
                _discountError = quote.ErrorMessage ?? "This coupon is not eligible for the current bill.";
                return;
            }
            _couponQuote = quote.Data;
            // The typed code is replaced with the code returned in the quote.
            _couponCode = quote.Data.Code;
        }
        finally
        {
            _quotingCoupon = false;
        }
    }
}
