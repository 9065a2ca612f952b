/*
 * Backs the authorized GST billing page at /gst-billing. It holds the injected API clients and the
 * page state: bill lines, split payments, outlets, products, customers, document fields, discount
 * and credit settings, and tax and print configuration. NumberWords spells out whole amounts using
 * Indian crore, lakh and thousand groupings. EditHsnForLineAsync opens the HSN/SAC mapping dialog
 * for one line, using the tax rules of the selected outlet. After a confirmed edit it reloads
 * products and copies the refreshed tax fields onto that line's product.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(Components.Layout.PosMainLayout))]
[Route("/gst-billing")]
public partial class GstBillingPage : ComponentBase
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IOutletConnectivityService OutletConnectivity { get; set; } = default!;
    [Inject] private IClientAuthService AuthService { get; set; } = default!;
    [Inject] private InvoicesApiClient InvoicesApiClient { get; set; } = default!;
    [Inject] private CustomersApiClient CustomersApiClient { get; set; } = default!;
    [Inject] private CategoriesApiClient CategoriesApiClient { get; set; } = default!;
    [Inject] private ProductsApiClient ProductsApiClient { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private WorkspaceApiClient WorkspaceApiClient { get; set; } = default!;

    private readonly List<GstLine> _lines = [];
    private readonly List<CreateInvoicePaymentDto> _splitPayments = [];
    private List<OutletDto> _outlets = [];
    private List<ProductDto> _products = [];
    private List<CustomerDto> _customers = [];
    private string _documentType = "Invoice";
    private DateTime? _documentDate = DateTime.Today;
    private string _reference = "";
    private string _vehicleNo = "";
    private PaymentMethod _paymentMethod = PaymentMethod.Cash;
    private string _paymentReference = "";
    private string _error = "";
    private string _discountMode = "Amount";
    private string _couponCode = "";
    private string _discountError = "";
    private bool _loading = true;
    private ReceiptTemplateSettingsDto _receiptTemplate = new();
    private CreditPolicySettingsDto _creditPolicy = new();
    private ClientTaxProfileDto _taxProfile = new();
    private string _creditReason = string.Empty;
    /// <summary>
    /// A 36-character string ("GST-" plus 32 hex digits) cut to 32 characters, so the token is
    /// "GST-" followed by 28 hex digits, fixed for the life of this page instance.
    /// </summary>
    private readonly string _creditBillToken = $"GST-{Guid.NewGuid():N}"[..32];
    private List<PrintRouteDto> _printRoutes = [];
    private List<InvoiceSeriesSettingsDto> _invoiceSeries = [];
    private bool _showLivePreview = true;
    private int _summaryWidth = 440;
    private WorkspaceExperienceDto _workspace = new();

    /// <summary>
    /// Returns an empty string for zero or negative input, since no scale or remainder branch
    /// matches.
    /// </summary>
    private static string NumberWords(long number)
    {
        string[] ones = ["", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"];
        string[] tens = ["", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety"];

        string BelowThousand(long value)
        {
            // Returning empty lets the callers' Trim drop the space that would follow "Hundred"
            // for exact hundreds, e.g. 300 gives "Three Hundred".
            if (value == 0) return "";
            if (value < 20) return ones[value];
            // Trim removes the trailing space left by ones[0], so 40 gives "Forty".
            if (value < 100) return $"{tens[value / 10]} {ones[value % 10]}".Trim();
            return $"{ones[value / 100]} Hundred {BelowThousand(value % 100)}".Trim();
        }

        var parts = new List<string>();
        // Worked example: 1234567 skips Crore, takes 12 as "Twelve Lakh", then 34 as "Thirty Four
        // Thousand", then 567 as "Five Hundred Sixty Seven".
        foreach (var (scale, label) in new[] { (10000000L, "Crore"), (100000L, "Lakh"), (1000L, "Thousand") })
        {
            if (number < scale) continue;
            // The quotient goes back through NumberWords, so counts of 100 crore or more are
            // themselves grouped, e.g. 150 crore gives "One Hundred Fifty Crore".
            parts.Add($"{NumberWords(number / scale)} {label}");
            number %= scale;
        }
        if (number > 0) parts.Add(BelowThousand(number));
        return string.Join(" ", parts);
    }

    internal static string EncodeHtml(string value) => WebUtility.HtmlEncode(value ?? "");

    /// <summary>
    /// Uses the same HtmlEncode call as EncodeHtml; null becomes an empty string in both.
    /// </summary>
    internal static string EncodeAttribute(string value) => WebUtility.HtmlEncode(value ?? "");

    /// <summary>
    /// Product cannot be reassigned, but the ProductDto it refers to is mutable and is updated in
    /// place by EditHsnForLineAsync.
    /// </summary>
    private sealed class GstLine
    {
        public GstLine(ProductDto product, int quantity, decimal rate)
        {
            Product = product;
            Quantity = quantity;
            Rate = rate;
        }

        public ProductDto Product { get; }
        public int Quantity { get; set; }
        public decimal Rate { get; set; }
        public decimal DiscountPercent { get; set; }
    }

    private async Task EditHsnForLineAsync(GstLine line)
    {
        var outlet = SelectedOutlet;
        // With no selected outlet the method does nothing, since the tax rules are looked up by
        // the outlet's client tenant.
        if (outlet is null) return;
        var rulesResult = await OwnerAdminApiClient.GetTaxRulesAsync(outlet.ClientTenantId);
        var parameters = new DialogParameters<Components.Dialogs.GstHsnSacMappingDialog>();
        parameters.Add(x => x.Product, line.Product);
        // A null rules payload is passed as an empty list.
        parameters.Add(x => x.TaxRules, rulesResult.Data ?? []);
        var dialog = await DialogService.ShowAsync<Components.Dialogs.GstHsnSacMappingDialog>(string.Empty, parameters, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, CloseButton = true, BackdropClick = false });
        var result = await dialog.Result;
        // The comparison is true both for a null result and for a cancelled dialog, so only a
        // confirmed close continues.
        if (result?.Canceled != false) return;
        await LoadProductsAsync();
        // The line keeps its own product reference, so the refreshed fields are copied onto it
        // rather than swapping the object.
        var updatedProduct = _products.FirstOrDefault(product => product.Id == line.Product.Id);
        if (updatedProduct is not null)
        {
            line.Product.HsnCode = updatedProduct.HsnCode;
            line.Product.GstType = updatedProduct.GstType;
            line.Product.TaxRate = updatedProduct.TaxRate;
            line.Product.CessRate = updatedProduct.CessRate;
        }
        // This message is shown even if the product is no longer found after the reload.
        Snackbar.Add($"HSN/SAC and GST mapping updated for {line.Product.Name}.", Severity.Success);
    }
}
