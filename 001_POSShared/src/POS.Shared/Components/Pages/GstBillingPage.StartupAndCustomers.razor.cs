/*
 * Runs the GST billing page's startup, its bill-total arithmetic and its customer selection.
 * Startup checks the workspace profile and the user's permissions and redirects if either check
 * fails. It then loads active outlets and customers and, in parallel, products, print
 * configuration and credit policy. Computed properties rebuild every total from the current lines,
 * discount mode, discount value and coupon quote: a capped bill discount, tax scaled to the
 * discounted base, a CGST/SGST or IGST split, and a grand total rounded to a whole unit. The add,
 * edit and credit-pick dialogs each merge the returned customer into the name-sorted list and
 * apply it to the bill.
 */
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class GstBillingPage : ComponentBase
{
    private int? _productToAdd;
    private CustomerDto? _selectedCustomer;
    private ProductDto? _selectedProduct;
    private decimal _discountValue;
    private DiscountCouponDto? _couponQuote;
    /// <summary>
    /// Set while a customer dialog is open, so that a second edit request is ignored until the
    /// first one finishes.
    /// </summary>
    private bool _addingCustomer;
    private bool _resizingSummary;
    /// <summary>
    /// Pointer position and panel width captured at pointer-down, so each move is measured from the
    /// start of the drag.
    /// </summary>
    private double _resizeStartX;
    private double _resizeStartWidth;

    /// <summary>
    /// Keeps active Invoice or Receipt routes with supported paper that belong to this outlet or to
    /// no outlet. Invoice routes rank above Receipt, outlet-specific above shared, and defaults
    /// above others; the lowest Id breaks ties, so the choice stays stable.
    /// </summary>
    private PrintRouteDto? DocumentPrintRoute => _printRoutes
        .Where(route => route.IsActive && IsInvoicePrintType(route.PrintType) && (route.OutletId == _outletId || route.OutletId is null) && IsSupportedInvoicePaper(route.PaperProfile))
        .OrderByDescending(route => route.PrintType.Equals("Invoice", StringComparison.OrdinalIgnoreCase))
        .ThenByDescending(route => route.OutletId == _outletId)
        .ThenByDescending(route => route.IsDefault)
        .ThenBy(route => route.Id)
        .FirstOrDefault();

    private static bool IsInvoicePrintType(string printType) =>
        printType.Equals("Invoice", StringComparison.OrdinalIgnoreCase) ||
        printType.Equals("Receipt", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the receipt template's default paper when no route qualifies.
    /// </summary>
    private string EffectivePaper => NormalizeDocumentPaper(DocumentPrintRoute?.PaperProfile ?? _receiptTemplate.DefaultPaperProfile);
    /// <summary>
    /// Shows the first active series for the current outlet, or placeholder text when none exists.
    /// </summary>
    private string NextInvoicePreview => _invoiceSeries.FirstOrDefault(series => series.OutletId == _outletId && series.IsActive)?.InvoicePreview ?? "Series not configured";

    private decimal PreBillTaxable => _lines.Sum(LineTaxable);

    private decimal GrossItemsValue => _lines.Sum(LineGross);

    /// <summary>
    /// The amount removed by line-level discounts, found as gross value minus per-line taxable
    /// value.
    /// </summary>
    private decimal LineDiscountTotal => GrossItemsValue - PreBillTaxable;

    /// <summary>
    /// A positive coupon quote overrides the manual discount. Percent mode clamps the value to
    /// 0–100 and Amount mode floors it at 0; any other mode gives 0. The result is capped at
    /// PreBillTaxable and rounded to 2 places. For example, with a taxable value of 1000, 15
    /// percent gives 150, and an amount of 1200 becomes 1000.
    /// </summary>
    private decimal BillDiscount => Math.Round(Math.Min(PreBillTaxable, _couponQuote?.QuotedDiscount is > 0 ? _couponQuote.QuotedDiscount :
        _discountMode == "Percent" ? PreBillTaxable * Math.Clamp(_discountValue, 0, 100) / 100 :
        _discountMode == "Amount" ? Math.Max(0, _discountValue) : 0), 2);

    private decimal Taxable => Math.Max(0, PreBillTaxable - BillDiscount);

    /// <summary>
    /// Returns zero when nothing is taxable, which avoids dividing by zero.
    /// </summary>
    private decimal BillDiscountPercent => PreBillTaxable > 0 ? BillDiscount * 100 / PreBillTaxable : 0;

    /// <summary>
    /// Tax at each line's own rate, worked out before the bill discount.
    /// </summary>
    private decimal PreBillTax => _lines.Sum(x => LineTaxable(x) * x.Product.TaxRate / 100);

    /// <summary>
    /// Scales the pre-discount tax by Taxable/PreBillTaxable, spreading the bill discount in
    /// proportion across mixed rates. For example, a pre-discount tax of 120 on 1000 with a
    /// discount of 100 gives 120 × 900/1000 = 108.
    /// </summary>
    private decimal Tax => PreBillTaxable > 0 ? Math.Round(PreBillTax * Taxable / PreBillTaxable, 2) : 0;

    private string DiscountSummaryLabel => _couponQuote is null ? "Bill discount" : $"Coupon · {_couponQuote.Code}";

    private OutletDto? SelectedOutlet => _outlets.FirstOrDefault(outlet => outlet.Id == _outletId);

    /// <summary>
    /// Supply counts as inter-state for SEZ customers, or when the trimmed place of supply and the
    /// outlet state are both present and differ (case ignored). If either one is blank, supply is
    /// treated as intra-state.
    /// </summary>
    private bool IsInterstateSupply =>
        string.Equals(_selectedCustomer?.GstRegistrationType, "SEZ", StringComparison.OrdinalIgnoreCase) ||
        (!string.IsNullOrWhiteSpace(_selectedCustomer?.PlaceOfSupply?.Trim()) &&
         !string.IsNullOrWhiteSpace(SelectedOutlet?.State?.Trim()) &&
         !string.Equals(_selectedCustomer.PlaceOfSupply.Trim(), SelectedOutlet.State.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The label switches to UTGST if any line's GST type mentions UTGST or UGST.
    /// </summary>
    private string SecondLocalTaxLabel => _lines.Any(line => line.Product.GstType.Contains("UTGST", StringComparison.OrdinalIgnoreCase) || line.Product.GstType.Contains("UGST", StringComparison.OrdinalIgnoreCase))
        ? "UTGST" : "SGST";

    private decimal IgstAmount => IsInterstateSupply ? Tax : 0;

    private decimal CgstAmount => IsInterstateSupply ? 0 : Tax / 2;

    /// <summary>
    /// Taken as Tax minus CGST, so the two local shares always add up to Tax exactly.
    /// </summary>
    private decimal SecondLocalTaxAmount => IsInterstateSupply ? 0 : Tax - CgstAmount;

    private string SupplyPreviewLabel => IsInterstateSupply ? "Inter-State · IGST" : $"Intra-State · CGST + {SecondLocalTaxLabel}";

    /// <summary>
    /// Estimates show DRAFT where an invoice would show the next series number.
    /// </summary>
    private string LivePreviewDocument => BuildDocumentHtml(
        _documentType == "Estimate" ? "Estimate / Quotation" : "Tax Invoice",
        _documentType == "Estimate" ? "DRAFT" : NextInvoicePreview,
        SelectedOutlet,
        _selectedCustomer);

    private decimal RawTotal => Taxable + Tax;
    /// <summary>
    /// Rounds to the nearest whole unit, with halves away from zero. RoundOff is the signed
    /// difference: 1008.50 becomes 1009 (+0.50), and 1008.49 becomes 1008 (−0.49).
    /// </summary>
    private decimal GrandTotal => Math.Round(RawTotal, 0, MidpointRounding.AwayFromZero);
    private decimal RoundOff => GrandTotal - RawTotal;

    private void BeginSummaryResize(PointerEventArgs args) { _resizingSummary = true; _resizeStartX = args.ClientX; _resizeStartWidth = _summaryWidth; }
    /// <summary>
    /// Moving the pointer left widens the panel. Starting at width 500 with the pointer at 800, a
    /// move to 750 gives 550. The width is clamped to 400–650.
    /// </summary>
    private void ResizeSummary(PointerEventArgs args) { _summaryWidth = (int)Math.Clamp(_resizeStartWidth + (_resizeStartX - args.ClientX), 400d, 650d); }
    private void EndSummaryResize(PointerEventArgs args) { _resizingSummary = false; }

    protected override async Task OnInitializedAsync()
    {
        var experience = await WorkspaceApiClient.GetExperienceAsync();
        // Only the GST_BILLING profile may stay; missing data also fails this check. The forced
        // navigation reloads the app at /pos.
        if (!string.Equals(experience.Data?.BusinessProfileCode, "GST_BILLING", StringComparison.OrdinalIgnoreCase))
        {
            Navigation.NavigateTo("/pos", true);
            return;
        }
        _workspace = experience.Data ?? new WorkspaceExperienceDto();

        var user = await AuthService.GetCurrentUserAsync();
        // Access is granted to SuperAdmin users, OWNER roles, the wildcard permission, or either
        // open permission; a null user is redirected too.
        if (user is null || !(user.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) ||
            user.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase) ||
            user.PermissionCodes.Contains("*") ||
            user.PermissionCodes.Contains("gst.billing.open") ||
            user.PermissionCodes.Contains("pos.open")))
        {
            Navigation.NavigateTo("/dashboard", true);
            return;
        }

        var outlets = await OwnerAdminApiClient.GetOutletsAsync();
        var customers = await CustomersApiClient.GetAllAsync();
        _outlets = outlets.Data?.Where(x => x.IsActive).ToList() ?? new List<OutletDto>();
        _customers = customers.Data?.Where(x => x.IsActive).ToList() ?? new List<CustomerDto>();
        // The first active outlet becomes the default, or null when there are no active outlets.
        _outletId = _outlets.FirstOrDefault()?.Id;
        // These loads run after _outletId is assigned, and they run concurrently.
        await Task.WhenAll(LoadProductsAsync(), LoadPrintConfigurationAsync(), LoadCreditPolicyAsync());
        // Only the outlet response sets the error text; a failed customer load just leaves the
        // list empty.
        _error = outlets.IsSuccess ? "" : outlets.ErrorMessage ?? "Unable to load GST workspace.";
        _loading = false;
    }

    /// <summary>
    /// Empties the current bill and its discount before reloading products and print configuration
    /// for the new outlet. The credit policy is not reloaded.
    /// </summary>
    private async Task OnOutletChanged(int? value)
    {
        _outletId = value;
        _lines.Clear();
        _selectedProduct = null;
        _productToAdd = null;
        ClearDiscount();
        await Task.WhenAll(LoadProductsAsync(), LoadPrintConfigurationAsync());
    }

    private async Task AddCustomerAsync()
    {
        _addingCustomer = true;
        var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true, CloseButton = true, BackdropClick = false };
        var dialog = await DialogService.ShowAsync<GstBillingCustomerDialog>("Add billing customer", options);
        var result = await dialog.Result;
        // Evaluates true when the result is null, when the dialog was canceled, or when the data
        // is not a customer.
        if (result?.Canceled != false || result.Data is not CustomerDto customer)
        {
            _addingCustomer = false;
            return;
        }

        _addingCustomer = false;
        _customers.Add(customer);
        _customers = _customers.OrderBy(customer => customer.Name).ToList();
        _customerId = customer.Id;
        _selectedCustomer = customer;
        // Keeps the vehicle number already entered unless the new customer carries one.
        _vehicleNo = customer.VehicleNumber ?? _vehicleNo;
        Snackbar.Add("Customer saved and selected for this bill.", Severity.Success);
    }

    private async Task EditSelectedCustomerAsync()
    {
        if (_selectedCustomer is null || _addingCustomer) return;
        _addingCustomer = true;
        try
        {
            // Pre-fills the dialog with an upsert copy of the selected customer.
            var parameters = new DialogParameters<GstBillingCustomerDialog> { { dialog => dialog.Model, ToCustomerUpsert(_selectedCustomer) } };
            var options = new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true, CloseButton = true, BackdropClick = false };
            var dialog = await DialogService.ShowAsync<GstBillingCustomerDialog>(string.Empty, parameters, options);
            var result = await dialog.Result;
            if (result?.Canceled != false || result.Data is not CustomerDto customer)
                return;

            // Replaces the entry by Id so the edited customer is not listed twice, then re-sorts
            // by name.
            _customers.RemoveAll(item => item.Id == customer.Id);
            _customers.Add(customer);
            _customers = _customers.OrderBy(item => item.Name).ToList();
            OnCustomerChanged(customer);
            Snackbar.Add("Customer details updated for this bill.", Severity.Success);
        }
        finally
        {
            // Clears the flag on every exit path, including a cancel or an exception.
            _addingCustomer = false;
        }
    }

    /// <summary>
    /// Copies the customer's details field by field into the model the edit dialog expects.
    /// </summary>
    private static CustomerUpsertDto ToCustomerUpsert(CustomerDto customer) => new()
    {
        Id = customer.Id, Name = customer.Name, PhoneNumber = customer.PhoneNumber, Email = customer.Email,
        Address = customer.Address, Gstin = customer.Gstin, LegalName = customer.LegalName, PlaceOfSupply = customer.PlaceOfSupply,
        CustomerCode = customer.CustomerCode, CustomerType = customer.CustomerType, ContactPerson = customer.ContactPerson, AlternatePhoneNumber = customer.AlternatePhoneNumber,
        VehicleNumber = customer.VehicleNumber, Pan = customer.Pan, GstRegistrationType = customer.GstRegistrationType,
        BillingAddressLine2 = customer.BillingAddressLine2, BillingCity = customer.BillingCity, BillingState = customer.BillingState,
        BillingPostalCode = customer.BillingPostalCode, BillingCountry = customer.BillingCountry, ShippingAddress = customer.ShippingAddress,
        ShippingCity = customer.ShippingCity, ShippingState = customer.ShippingState, ShippingPostalCode = customer.ShippingPostalCode,
        ShippingCountry = customer.ShippingCountry, CreditDays = customer.CreditDays, CreditLimit = customer.CreditLimit,
        BankAccountHolderName = customer.BankAccountHolderName, BankName = customer.BankName, BankBranch = customer.BankBranch,
        BankAccountNumber = customer.BankAccountNumber, BankAccountType = customer.BankAccountType, BankIfscCode = customer.BankIfscCode,
        UpiId = customer.UpiId, Notes = customer.Notes, DateOfBirth = customer.DateOfBirth, AnniversaryDate = customer.AnniversaryDate,
        IsActive = customer.IsActive
    };

    /// <summary>
    /// Returns true only when a customer was picked. The dialog receives the current list, the
    /// current selection and whether the credit policy requires a mobile number.
    /// </summary>
    private async Task<bool> OpenCreditCustomerAsync()
    {
        var parameters = new DialogParameters<CreditCustomerPickerDialog>
        {
            { dialog => dialog.Customers, _customers },
            { dialog => dialog.SelectedCustomer, _selectedCustomer },
            { dialog => dialog.RequireMobile, _creditPolicy.RequireCustomerMobile }
        };
        var options = new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true, CloseButton = true, BackdropClick = false };
        var dialog = await DialogService.ShowAsync<CreditCustomerPickerDialog>(string.Empty, parameters, options);
        var result = await dialog.Result;
        if (result?.Canceled != false || result.Data is not CustomerDto customer)
            return false;
        // Same replace-then-sort merge as in the edit path, so the picked customer appears once.
        _customers.RemoveAll(item => item.Id == customer.Id);
        _customers.Add(customer);
        _customers = _customers.OrderBy(item => item.Name).ToList();
        OnCustomerChanged(customer);
        return true;
    }
}
