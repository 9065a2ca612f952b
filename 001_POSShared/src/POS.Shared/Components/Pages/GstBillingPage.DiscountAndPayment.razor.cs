/*
 * Discount, tender and invoice-completion logic for the GST billing page. The offer dialog fills
 * the discount and coupon fields. The payment methods keep `_paymentMethod`, `_advance` and
 * `_splitPayments` in step. `CompleteAsync` then validates the bill, redeems any coupon,
 * authorizes the credit part, builds the payment rows from that shared state and posts the
 * invoice. After a successful save it resets the bill. Credit authorization runs in a fixed order:
 * policy cap, customer confirmation, mobile check, customer limit, reason, then OTP approval.
 */
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using MudBlazor;
using Microsoft.AspNetCore.Components;

namespace POS.Shared.Components.Pages;

public partial class GstBillingPage : ComponentBase
{
    /// <summary>
    /// Re-entry guard for CompleteAsync; while true, further completion clicks return at once.
    /// </summary>
    private bool _saving;

    /// <summary>
    /// Opens the professional discount picker.
    /// </summary>
    private async Task OpenOfferDialogAsync()
    {
        // An offer needs both billed lines and an outlet, because the dialog is given the outlet
        // id and the per-line taxable amounts.
        if (_lines.Count == 0 || _outletId is null)
        {
            Snackbar.Add("Add at least one particular before applying an offer.", Severity.Info);
            return;
        }

        // The dialog gets the pre-discount taxable subtotal and one item per line with product,
        // category and taxable amount. It also gets the current mode, value and coupon code so it
        // reopens with the offer already applied.
        DialogParameters<BillDiscountDialog> parameters = new()
        {
            { dialog => dialog.SubTotal, PreBillTaxable },
            { dialog => dialog.OutletId, _outletId.Value },
            { dialog => dialog.CustomerId, _customerId },
            { dialog => dialog.CustomerPhone, _selectedCustomer?.PhoneNumber ?? string.Empty },
            { dialog => dialog.Items, _lines.Select(line => new CouponRedemptionItemDto
            {
                ProductId = line.Product.Id,
                CategoryId = line.Product.CategoryId,
                LineSubTotal = LineTaxable(line)
            }).ToList() },
            { dialog => dialog.InitialMode, _discountMode },
            { dialog => dialog.InitialValue, _discountValue },
            { dialog => dialog.InitialCouponCode, _couponCode }
        };

        DialogOptions options = new()
        {
            MaxWidth = MaxWidth.Large,
            FullWidth = true,
            CloseButton = true,
            BackdropClick = false
        };

        DialogResult? result = await (await DialogService.ShowAsync<BillDiscountDialog>(string.Empty, parameters, options)).Result;
        // A null result counts as cancelled because `null != false` is true, and so does data that
        // is not a selection; both leave the current discount untouched.
        if (result?.Canceled != false || result.Data is not BillDiscountSelectionDto selection)
        {
            return;
        }

        _discountMode = selection.Mode; _discountValue = selection.Value; _couponCode = selection.CouponCode; _discountError = string.Empty;
        // A coupon quote is kept only in Coupon mode and carries the discount amount the dialog
        // quoted; any other mode drops a previous quote.
        _couponQuote = selection.Mode == "Coupon" ? new() { Code = selection.CouponCode, Name = selection.CouponName, Value = selection.Value, QuotedDiscount = selection.DiscountAmount } : null;
        Snackbar.Add($"Offer applied: {Money(selection.DiscountAmount)}", Severity.Success);
    }

    /// <summary>
    /// Resets value, coupon and error but leaves `_discountMode` as it is.
    /// </summary>
    private void ClearDiscount() { _discountValue = 0; _couponCode = string.Empty; _couponQuote = null; _discountError = string.Empty; }

    private string PaymentReferenceLabel => _paymentMethod == PaymentMethod.Card
        ? "Card payment reference"
        : "UPI transaction reference";

    private string PaymentReferencePlaceholder => _paymentMethod == PaymentMethod.Card
        ? "Approval code or last 4 digits"
        : "UPI transaction ID";

    /// <summary>
    /// Split is not listed here; it is entered through SetPaymentMethodAsync, which opens the split
    /// dialog.
    /// </summary>
    private static IReadOnlyList<PaymentMethod> DirectPaymentMethods { get; } =
    [
        PaymentMethod.Cash,
        PaymentMethod.Card,
        PaymentMethod.Upi,
        PaymentMethod.Credit
    ];

    /// <summary>
    /// Only UPI gets a custom label; every other method shows its enum name.
    /// </summary>
    private static string PaymentMethodLabel(PaymentMethod method) => method switch
    {
        PaymentMethod.Upi => "UPI",
        _ => method.ToString()
    };

    private static string PaymentMethodCaption(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "Cash drawer",
        PaymentMethod.Card => "Debit or credit card",
        PaymentMethod.Upi => "QR or UPI transfer",
        PaymentMethod.Credit => "Customer receivable",
        _ => string.Empty
    };

    /// <summary>
    /// Returns inline SVG path markup per method; an unlisted method gets the same markup as Cash.
    /// </summary>
    private static string PaymentMethodIcon(PaymentMethod method) => method switch
    {
        PaymentMethod.Cash => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>",
        PaymentMethod.Card => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>",
        PaymentMethod.Upi => "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>",
        PaymentMethod.Credit => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 18v1c0 1.1-.9 2-2 2H5c-1.11 0-2-.9-2-2V5c0-1.1.89-2 2-2h14c1.1 0 2 .9 2 2v1h-9c-1.11 0-2 .9-2 2v8c0 1.1.89 2 2 2h9zm-9-2h10V8H12v8zm4-2.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5z\"/>",
        PaymentMethod.Split => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 4l2.29 2.29-2.88 2.88 1.42 1.42 2.88-2.88L20 10V4zm-4 0H4v6l2.29-2.29 4.71 4.7V20h2v-8.41l-5.29-5.3z\"/>",
        _ => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>"
    };

    /// <summary>
    /// Credit and Split are not collected tender, so they never add to `_advance` or produce
    /// payment rows directly.
    /// </summary>
    private static bool IsCollectedTender(PaymentMethod method) => method is PaymentMethod.Cash or PaymentMethod.Card or PaymentMethod.Upi;

    private void OnPaidAmountChanged(decimal amount)
    {
        // Clamps the entered amount to between 0 and GrandTotal, e.g. with a total of 500,
        // entering 650 stores 500 and entering -20 stores 0.
        _advance = Math.Min(Math.Max(0m, amount), GrandTotal);
    }

    private async Task SetPaymentMethodAsync(PaymentMethod method)
    {
        if (method == PaymentMethod.Split)
        {
            await OpenSplitPaymentDialogAsync();
            return;
        }

        // Credit on an empty bill is refused before any state changes.
        if (method == PaymentMethod.Credit && GrandTotal <= 0)
        {
            Snackbar.Add("Add particulars before selecting credit payment.", Severity.Info);
            return;
        }

        _paymentMethod = method;
        _splitPayments.Clear();
        _paymentReference = "";
        // A collected tender starts as fully paid, while credit starts with nothing collected; any
        // earlier split rows and reference are discarded.
        _advance = method == PaymentMethod.Credit ? 0 : GrandTotal;

        // The method is still switched to Credit; the customer is enforced later by
        // EnsureCreditAuthorizationAsync during completion.
        if (method == PaymentMethod.Credit && _customerId is null)
        {
            Snackbar.Add("Select a saved customer before creating a credit invoice.", Severity.Warning);
        }
    }

    private async Task OpenSplitPaymentDialogAsync()
    {
        if (GrandTotal <= 0)
        {
            Snackbar.Add("Add particulars before splitting payment.", Severity.Info);
            return;
        }

        DialogParameters<SplitPaymentDialog> parameters = new()
        {
            { dialog => dialog.TotalAmount, decimal.Round(GrandTotal, 2, MidpointRounding.AwayFromZero) },
            { dialog => dialog.Payments, _splitPayments.ToList() }
        };

        DialogResult? result = await (await DialogService.ShowAsync<SplitPaymentDialog>(string.Empty, parameters)).Result;
        if (result?.Canceled != false || result.Data is not List<CreateInvoicePaymentDto> payments)
            return;

        _splitPayments.Clear();
        // Rows with zero or negative amounts are dropped.
        _splitPayments.AddRange(payments.Where(payment => payment.Amount > 0));
        // Only collected parts count as paid, e.g. total 1000 split as cash 600 and credit 400
        // gives `_advance` 600, and CreditAmount later reads 400.
        _advance = _splitPayments.Where(payment => IsCollectedTender(payment.Method)).Sum(payment => payment.Amount);
        _paymentMethod = PaymentMethod.Split;
    }

    /// <summary>
    /// Builds the payment rows sent with the invoice. Credit portions are never included, so
    /// AmountPaid reflects collected money only.
    /// </summary>
    private List<CreateInvoicePaymentDto> BuildInvoicePayments()
    {
        if (_paymentMethod == PaymentMethod.Split)
        {
            return _splitPayments
                .Where(payment => payment.Amount > 0 && IsCollectedTender(payment.Method))
                .Select(payment => new CreateInvoicePaymentDto
                {
                    Amount = payment.Amount,
                    Method = payment.Method,
                    ReferenceNumber = payment.ReferenceNumber
                })
                .ToList();
        }

        // Plain Credit, or a collected tender with nothing entered, yields no payment rows.
        if (!IsCollectedTender(_paymentMethod) || _advance <= 0)
            return [];

        return
        [
            new()
            {
                // Capped at GrandTotal in case the total dropped after `_advance` was set; a blank
                // reference becomes null and others are trimmed.
                Amount = Math.Min(_advance, GrandTotal),
                Method = _paymentMethod,
                ReferenceNumber = string.IsNullOrWhiteSpace(_paymentReference) ? null : _paymentReference.Trim()
            }
        ];
    }

    /// <summary>
    /// Amount to be carried as receivable: the whole total for Credit, the credit rows capped at
    /// the total for Split, otherwise zero.
    /// </summary>
    private decimal CreditAmount => _paymentMethod switch
    {
        PaymentMethod.Credit => GrandTotal,
        PaymentMethod.Split => Math.Min(
            GrandTotal,
            _splitPayments.Where(payment => payment.Method == PaymentMethod.Credit).Sum(payment => payment.Amount)),
        _ => 0
    };

    private async Task<bool> EnsureCreditAuthorizationAsync(decimal creditAmount)
    {
        // A cap of 0 disables this check; the same zero-means-unlimited rule applies to the
        // customer's CreditLimit below.
        if (_creditPolicy.MaxCreditAmount > 0 && creditAmount > _creditPolicy.MaxCreditAmount)
        {
            Snackbar.Add($"Credit policy permits up to {Money(_creditPolicy.MaxCreditAmount)}. Reduce the credit portion or use another tender.", Severity.Warning);
            return false;
        }

        // The customer must be confirmed through OpenCreditCustomerAsync before limits can be
        // checked against `_selectedCustomer`.
        if (!await OpenCreditCustomerAsync())
        {
            Snackbar.Add("A confirmed customer account is required for a credit sale.", Severity.Warning);
            return false;
        }

        if (_selectedCustomer is null)
            return false;

        // Counts digits after stripping everything else, so "98765 43210" passes but a number that
        // keeps a country prefix, giving 12 digits, fails.
        if (_creditPolicy.RequireCustomerMobile && DigitsOnly(_selectedCustomer.PhoneNumber).Length != 10)
        {
            Snackbar.Add("Credit sales require a valid 10-digit customer mobile number.", Severity.Warning);
            return false;
        }

        if (_selectedCustomer.CreditLimit > 0 && creditAmount > _selectedCustomer.CreditLimit)
        {
            Snackbar.Add($"This customer's credit limit is {Money(_selectedCustomer.CreditLimit)}; this bill requires {Money(creditAmount)}.", Severity.Warning);
            return false;
        }

        // The reason is asked for only when none is already held, so a reason entered on an
        // earlier attempt is reused until the bill completes.
        if (_creditPolicy.RequireReason && string.IsNullOrWhiteSpace(_creditReason))
        {
            DialogParameters<CreditApprovalReasonDialog> reasonParameters = new()
            {
                { dialog => dialog.Amount, creditAmount },
                { dialog => dialog.CustomerName, _selectedCustomer.Name }
            };

            DialogResult? reasonResult = await (await DialogService.ShowAsync<CreditApprovalReasonDialog>("Credit Approval", reasonParameters)).Result;
            _creditReason = reasonResult is { Canceled: false, Data: string reason } ? reason.Trim() : string.Empty;

            if (string.IsNullOrWhiteSpace(_creditReason))
                return false;
        }

        if (!_creditPolicy.RequireApproval)
            return true;

        // Builds "GST credit sale {amount} | {customer}", appending " | {reason}" only when a
        // reason exists. The same string is sent when requesting and when validating the OTP.
        string approvalReason = $"GST credit sale {Money(creditAmount)} | {_selectedCustomer.Name}{(string.IsNullOrWhiteSpace(_creditReason) ? "" : $" | {_creditReason}")}";

        // `_outletId` is assumed set here; OpenOfferDialogAsync and other callers check it, but
        // this method does not.
        ApiResult<ApprovalOtpRequestDto> request = await OwnerAdminApiClient.CreateApprovalOtpAsync(new ApprovalOtpCreateDto
        {
            ActionCode = "payment.credit",
            OutletId = _outletId!.Value,
            BillToken = _creditBillToken,
            TableCode = string.Empty,
            Reason = approvalReason,
            Amount = creditAmount,
            CustomerName = _selectedCustomer.Name
        });

        if (!request.IsSuccess || request.Data is null)
        {
            Snackbar.Add(request.ErrorMessage ?? "Unable to send credit approval OTP.", Severity.Warning);
            return false;
        }

        Snackbar.Add($"Credit approval requested from {request.Data.ApproverRoleName}.", Severity.Info);

        DialogParameters<CreditOtpApprovalDialog> otpParameters = new()
        {
            { dialog => dialog.Request, request.Data }
        };

        DialogResult? otpResult = await (await DialogService.ShowAsync<CreditOtpApprovalDialog>("Credit Approval", otpParameters)).Result;
        // A cancelled dialog, a null result, or a blank code all abort without calling validation.
        if (otpResult?.Canceled != false || otpResult.Data is not string otpCode || string.IsNullOrWhiteSpace(otpCode))
            return false;

        // Validation repeats the request's action code, amount, customer, bill token and reason
        // together with the request id, so the approval is tied to this exact credit.
        ApiResult<ApprovalValidationResultDto> validation = await OwnerAdminApiClient.ValidateApprovalOtpAsync(new ApprovalOtpValidateDto
        {
            RequestId = request.Data.Id,
            ActionCode = "payment.credit",
            OtpCode = otpCode,
            OutletId = _outletId!.Value,
            Amount = creditAmount,
            CustomerName = _selectedCustomer.Name,
            BillToken = _creditBillToken,
            TableCode = string.Empty,
            Reason = approvalReason
        });

        // Approval counts only when the call succeeds and the server explicitly reports IsApproved
        // true.
        if (!validation.IsSuccess || validation.Data?.IsApproved != true)
        {
            Snackbar.Add(validation.Data?.Message ?? validation.ErrorMessage ?? "Credit approval failed.", Severity.Warning);
            return false;
        }

        Snackbar.Add(validation.Data.Message, Severity.Success);
        return true;
    }

    private static string DigitsOnly(string? value)
        => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>
    /// Order matters: the coupon is redeemed and accounting checked before credit approval, so an
    /// OTP is not requested for a bill that would fail those steps.
    /// </summary>
    private async Task CompleteAsync()
    {
        if (_saving) return;
        _saving = true;
        // Renders the busy state and yields once so the UI can update before the long-running work
        // starts.
        await InvokeAsync(StateHasChanged);
        await Task.Yield();
        try
        {
            // Estimates are printed only; no invoice is created and the bill is kept.
            if (_documentType == "Estimate") { await PrintAsync("Estimate / Quotation"); return; }
            if (!ValidateBeforeAuthorization()) return;
            // If redemption leaves no coupon quote, the bill stops here instead of saving without
            // the offer.
            if (_couponQuote is not null) { await RedeemCouponAsync(); if (_couponQuote is null) return; }
            if (!await EnsureAccountingReadyAsync()) return;

            decimal creditAmount = CreditAmount;
            // Credit below about one paisa is treated as none and needs no authorization.
            if (creditAmount > 0.01m && !await EnsureCreditAuthorizationAsync(creditAmount)) return;

            List<CreateInvoicePaymentDto> payments = BuildInvoicePayments();

            CreateInvoiceDto request = new()
            {
                OutletId = _outletId,
                CustomerId = _customerId,
                InvoiceDate = (_documentDate ?? DateTime.Today).ToUniversalTime(),
                Discount = BillDiscount,
                CouponCode = _couponQuote?.Code,
                CouponName = _couponQuote?.Name,
                Tax = Tax,
                AmountPaid = payments.Sum(payment => payment.Amount),
                PaymentMethod = _paymentMethod,
                Payments = payments,
                ServiceMode = "GST Billing",
                AssignedTo = "Billing Desk",
                AssignedRole = "Billing Executive",
                Items = _lines.Select(x => new CreateInvoiceItemDto { ProductId = x.Product.Id, Quantity = x.Quantity, UnitPrice = x.Rate, Discount = LineDiscount(x) }).ToList()
            };

            ApiResult<InvoiceDetailDto> result = await InvoicesApiClient.CreateAsync(request);
            if (!result.IsSuccess || result.Data is null) { Snackbar.Add(result.ErrorMessage ?? "Unable to create invoice.", Severity.Error); return; }
            await PrintAsync("Tax Invoice", result.Data.InvoiceNumber);
            await LoadPrintConfigurationAsync();
            Snackbar.Add($"Invoice {result.Data.InvoiceNumber} created.", Severity.Success);
            // The bill is reset only after a successful create and print; a failed create keeps
            // every entry for retry.
            _lines.Clear(); _advance = 0;
            _splitPayments.Clear(); _paymentMethod = PaymentMethod.Cash; _paymentReference = "";
            ClearDiscount(); _creditReason = string.Empty;
        }
        finally { _saving = false; }
    }

    /// <summary>
    /// Gathers every problem before reporting, so the user sees all invalid lines at once.
    /// </summary>
    private bool ValidateBeforeAuthorization()
    {
        List<string> errors = [];
        if (_lines.Count == 0) errors.Add("Add at least one particular.");
        foreach (GstLine line in _lines)
        {
            if (line.Quantity <= 0) errors.Add($"Enter a valid quantity for {line.Product.Name}.");
            if (line.Rate <= 0) errors.Add($"Enter a valid rate for {line.Product.Name}.");
            if (line.DiscountPercent < 0 || line.DiscountPercent > 100) errors.Add($"Discount for {line.Product.Name} must be between 0% and 100%.");
            // The HSN/SAC check applies only when the outlet is GST-registered and its profile
            // demands codes.
            if (_taxProfile.IsGstRegistered && _taxProfile.RequireHsnForGstBilling && string.IsNullOrWhiteSpace(line.Product.HsnCode))
                errors.Add($"Map HSN/SAC for {line.Product.Name} before creating this GST invoice.");
        }
        if (errors.Count == 0) return true;
        // Distinct removes repeated messages, e.g. two lines of the same product both at zero
        // quantity report once.
        Snackbar.Add(string.Join(" ", errors.Distinct()), Severity.Error); return false;
    }
}
