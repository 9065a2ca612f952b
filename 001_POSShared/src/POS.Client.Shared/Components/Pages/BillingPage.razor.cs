/*
 * Runs the billing page's save path. SaveInvoiceAsync checks the shift, the cart, GST mapping,
 * discount and return approvals and payment permission, in that order. It then shows a
 * confirmation dialog that returns a settlement and works out how much was collected and how much
 * stays on credit. Any credit balance goes through the customer, mobile, reason and OTP gates.
 * Required serial numbers are captured, the invoice is posted, and the page state is reset. The
 * credit gates share page fields: _creditReason, _selectedCustomerId and _pendingCustomer.
 */
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Gates run in a fixed order: credit limit, customer present, mobile, reason, then OTP
    /// approval; the first failure stops the rest. A MaxCreditAmount of zero or less turns the
    /// limit off. For example, with a limit of 5000 and a creditAmount of 6000, the method warns
    /// and returns false before any dialog opens.
    /// </summary>
    private async Task<bool> EnsureCreditAuthorizationAsync(decimal creditAmount)
    {
        if (creditAmount <= 0)
        {
            return true;
        }

        if (_creditPolicy.MaxCreditAmount > 0 && creditAmount > _creditPolicy.MaxCreditAmount)
        {
            Snackbar.Add($"Credit limit is {CurrencyDisplay.Format(_creditPolicy.MaxCreditAmount)}. Choose another payment mode or split the balance.", Severity.Warning);
            return false;
        }

        // Opens the customer dialog once and checks again, because the user may close it without
        // choosing anyone.
        if (!HasBillCustomer)
        {
            Snackbar.Add("Select or create a customer before saving a credit sale.", Severity.Info);
            await OpenCustomerDialogAsync();
            if (!HasBillCustomer)
            {
                Snackbar.Add("A customer account is required for credit sales.", Severity.Warning);
                return false;
            }
        }

        // EnsureCreditCustomerAsync runs only when the policy needs a mobile and the current
        // customer's mobile fails the 10-digit check.
        if (_creditPolicy.RequireCustomerMobile && !HasValidCustomerMobile() &&
            !await EnsureCreditCustomerAsync())
        {
            return false;
        }

        // _creditReason stays on the page, so a reason entered earlier is reused without a prompt.
        // A cancelled prompt gives an empty string, which fails here.
        if (_creditPolicy.RequireReason && string.IsNullOrWhiteSpace(_creditReason))
        {
            _creditReason = (await PromptCreditReasonAsync(creditAmount)).Trim();
            if (string.IsNullOrWhiteSpace(_creditReason))
            {
                Snackbar.Add("Enter a credit reason before continuing.", Severity.Warning);
                return false;
            }
        }

        if (!_creditPolicy.RequireApproval)
        {
            return true;
        }

        // The reason text has the form "Credit sale <amount> | <customer>", plus " | <reason>"
        // when a credit reason exists. The amount is formatted by CurrencyDisplay.Format.
        var approvalReason = $"Credit sale {CurrencyDisplay.Format(creditAmount)} | {SelectedCustomerName}{(string.IsNullOrWhiteSpace(_creditReason) ? string.Empty : $" | {_creditReason}")}";
        return await EnsureCreditOtpApprovalAsync(creditAmount, approvalReason);
    }

    /// <summary>
    /// Works in two steps. It creates an OTP request under action code "payment.credit" for this
    /// bill, then sends the code from the dialog back for validation with the same bill context. An
    /// API failure or a rejection returns false and shows a snackbar.
    /// </summary>
    private async Task<bool> EnsureCreditOtpApprovalAsync(decimal creditAmount, string approvalReason)
    {
        var requestResult = await OwnerAdminApiClient.CreateApprovalOtpAsync(new ApprovalOtpCreateDto
        {
            ActionCode = "payment.credit",
            OutletId = _selectedOutletId,
            BillToken = _currentToken,
            TableCode = _selectedTableCode ?? string.Empty,
            Reason = approvalReason,
            Amount = creditAmount,
            CustomerName = SelectedCustomerName
        });

        if (!requestResult.IsSuccess || requestResult.Data is null)
        {
            Snackbar.Add(requestResult.ErrorMessage ?? "Unable to send credit approval OTP.", Severity.Warning);
            return false;
        }

        Snackbar.Add($"Credit approval requested from {requestResult.Data.ApproverRoleName}.", Severity.Info);

        var dialogParameters = new DialogParameters<CreditOtpApprovalDialog>
        {
            { dialog => dialog.Request, requestResult.Data }
        };

        var dialog = await DialogService.ShowAsync<CreditOtpApprovalDialog>("Credit Approval", dialogParameters);
        var result = await dialog.Result;
        // Only a non-blank string counts as an entered code. A closed dialog, a cancel, or data of
        // another type is treated as a cancellation.
        if (result is null || result.Canceled || result.Data is not string otpCode || string.IsNullOrWhiteSpace(otpCode))
        {
            Snackbar.Add("Credit approval cancelled.", Severity.Info);
            return false;
        }

        var validationResult = await OwnerAdminApiClient.ValidateApprovalOtpAsync(new ApprovalOtpValidateDto
        {
            RequestId = requestResult.Data.Id,
            Amount = creditAmount,
            CustomerName = SelectedCustomerName,
            ActionCode = "payment.credit",
            OtpCode = otpCode,
            OutletId = _selectedOutletId,
            BillToken = _currentToken,
            TableCode = _selectedTableCode ?? string.Empty,
            Reason = approvalReason
        });

        if (!validationResult.IsSuccess || validationResult.Data is null)
        {
            Snackbar.Add(validationResult.ErrorMessage ?? "Approval OTP could not be checked.", Severity.Warning);
            return false;
        }

        // A successful call can still carry a rejection. IsApproved decides the outcome, and the
        // server's Message is shown in both cases.
        if (!validationResult.Data.IsApproved)
        {
            Snackbar.Add(validationResult.Data.Message, Severity.Warning);
            return false;
        }

        Snackbar.Add(validationResult.Data.Message, Severity.Success);
        return true;
    }

    /// <summary>
    /// Gate used when credit is picked as the payment mode. The bill must have a positive
    /// GrandTotal, and a customer with a valid mobile when the policy asks for one.
    /// </summary>
    private async Task<bool> PrepareCreditPaymentAsync()
    {
        if (GrandTotal <= 0)
        {
            Snackbar.Add("Add items before selecting credit payment.", Severity.Info);
            return false;
        }

        if (_creditPolicy.RequireCustomerMobile && !await EnsureCreditCustomerAsync())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Passes at once when a customer is set and the mobile is either not required or valid.
    /// Otherwise it opens the customer dialog, and afterwards only a valid 10-digit mobile lets it
    /// return true, whatever the policy says.
    /// </summary>
    private async Task<bool> EnsureCreditCustomerAsync()
    {
        if (HasBillCustomer && (!_creditPolicy.RequireCustomerMobile || HasValidCustomerMobile()))
        {
            return true;
        }

        Snackbar.Add(_creditPolicy.RequireCustomerMobile
                ? "Credit sales require a customer with a valid mobile number."
                : "Credit sales require a customer account.",
                Severity.Info);
        await OpenCustomerDialogAsync();
        if (HasValidCustomerMobile())
        {
            return true;
        }

        Snackbar.Add("Add a valid customer mobile number before using credit.", Severity.Warning);
        return false;
    }

    /// <summary>
    /// Reads the pending customer's phone when none is selected, otherwise the matching entry in
    /// _customers. Non-digits are stripped before counting. "98765 43210" becomes 10 digits and
    /// passes; "+91 98765 43210" becomes 12 and fails. A missing customer gives zero digits.
    /// </summary>
    private bool HasValidCustomerMobile() =>
        DigitsOnly(_selectedCustomerId is null
            ? _pendingCustomer?.PhoneNumber
            : _customers.FirstOrDefault(customer => customer.Id == _selectedCustomerId)?.PhoneNumber).Length == 10;

    private static string DigitsOnly(string? value) =>
        new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>
    /// Returns an empty string, not null, on cancel or on non-string data, so callers can call Trim
    /// on the result directly.
    /// </summary>
    private async Task<string> PromptCreditReasonAsync(decimal creditAmount)
    {
        var parameters = new DialogParameters<CreditApprovalReasonDialog>
        {
            { dialog => dialog.Amount, creditAmount },
            { dialog => dialog.CustomerName, SelectedCustomerName }
        };

        var dialog = await DialogService.ShowAsync<CreditApprovalReasonDialog>("Credit Approval", parameters);
        var result = await dialog.Result;
        return result is not null && !result.Canceled && result.Data is string reason
                   ? reason
                   : string.Empty;
    }

    private async Task FocusSearchAsync()
    {
        if (_searchField is null)
        {
            return;
        }

        // Yields once before focusing, so the focus call runs after the current synchronous work
        // has finished.
        await Task.Yield();
        await _searchField.FocusAsync();
    }

    /// <summary>
    /// Enabling return mode needs the role and then an approval. Disabling is blocked while the
    /// bill is tied to a specific return invoice, and otherwise needs no approval. The new mode is
    /// saved to the table order.
    /// </summary>
    private async Task SetSalesReturnAsync(bool value)
    {
        if (value && !CanProcessSalesReturn)
        {
            Snackbar.Add("Your role cannot process sales returns.", Severity.Warning);
            return;
        }

        if (_returnInvoiceId.HasValue && !value)
        {
            Snackbar.Add($"Return mode is locked for invoice {_returnInvoiceNumber}. Clear the bill to exit return.", Severity.Info);
            return;
        }

        if (value && !await EnsureApprovalAsync("billing.sales_return"))
        {
            return;
        }

        _isSalesReturn = value;
        Snackbar.Add(_isSalesReturn
            ? "Sales return mode enabled."
            : "Sales return mode disabled.", Severity.Info);
        await SaveTableOrderAsync();
    }

    private async Task SetQuickNote(CartLine line, string note)
    {
        line.Note = note;
        await SaveTableOrderAsync();
    }

    /// <summary>
    /// "Regular" is the stored default note. The input shows it as blank, and SetLineNoteAsync
    /// turns a blank entry back into "Regular".
    /// </summary>
    private static string LineNoteInputValue(CartLine line) =>
        IsDefaultLineNote(line.Note) ? string.Empty : line.Note;

    private static bool IsDefaultLineNote(string? note) =>
        string.IsNullOrWhiteSpace(note) || string.Equals(note.Trim(), "Regular", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null value is encoded as an empty string.
    /// </summary>
    private static string Html(string? value) =>
        WebUtility.HtmlEncode(value ?? string.Empty);

    private async Task SetLineNoteAsync(CartLine line, string? note)
    {
        line.Note = string.IsNullOrWhiteSpace(note) ? "Regular" : note.Trim();
        await SaveTableOrderAsync();
    }

    /// <summary>
    /// _isSavingInvoice is checked at entry but set only once all dialogs and approvals have
    /// passed, and the finally block clears it. It therefore covers the customer save and invoice
    /// posting phase.
    /// </summary>
    private async Task SaveInvoiceAsync(InvoiceCompletionMode completionMode)
    {
        if (_isSavingInvoice)
        {
            return;
        }

        if (!EnsureShiftOpen())
        {
            return;
        }

        if (!_cart.Any())
        {
            Snackbar.Add("Add items before saving the bill.", Severity.Info);
            return;
        }

        // Blocks the save only when GST is on, some lines lack a mapping, and the policy requires
        // HSN at billing time.
        if (GstEnabled && UnmappedGstLines.Any() && RequireHsnForGstBilling)
        {
            Snackbar.Add("HSN/GST mapping is required before saving this GST bill. Map the missing items from Inventory, or switch the client GST billing policy to map later.", Severity.Error);
            return;
        }

        // Any positive discount that is not from a coupon needs approval. A coupon discount needs
        // it only when RequiresCouponApproval says so for that coupon and amount.
        if (_discount > 0 && _activeDiscountMode != DiscountMode.Coupon
            && !await EnsureApprovalAsync("billing.discount"))
        {
            return;
        }

        if (_discount > 0 && _activeDiscountMode == DiscountMode.Coupon
            && RequiresCouponApproval(SelectedCoupon, _discount)
            && !await EnsureApprovalAsync("billing.discount"))
        {
            return;
        }

        if (_isSalesReturn
            && !await EnsureApprovalAsync("billing.sales_return"))
        {
            return;
        }

        // Save mode records the bill as credit, so it is the one mode allowed without payment
        // permission.
        if (completionMode != InvoiceCompletionMode.Save && !CanCollectPayment)
        {
            Snackbar.Add("Your role cannot charge or collect payments.", Severity.Warning);
            return;
        }

        var settlement = await ConfirmInvoiceAsync(completionMode);
        if (settlement is null)
        {
            return;
        }

        // A bargain reduction entered in the confirmation dialog needs discount approval. The 0.01
        // tolerance ignores rounding residue.
        if (settlement.BargainAmount > 0.01m
            && !await EnsureApprovalAsync("billing.discount"))
        {
            return;
        }

        // Save and Credit collect nothing. Split counts only tenders that IsCollectedTender
        // accepts, capped by the dialog's paid amount. Other modes take the dialog amount as it
        // is. Example: total 1000, cash 300 and card 400 collected, dialog paid 700, so 700 is
        // allocated.
        var allocatedCollected = completionMode == InvoiceCompletionMode.Save || _paymentMethod == PaymentMethod.Credit
            ? 0m
            : _paymentMethod == PaymentMethod.Split
                ? Math.Min(settlement.AmountPaid, _splitPayments.Where(payment => IsCollectedTender(payment.Method)).Sum(payment => payment.Amount))
                : settlement.AmountPaid;
        // Continuing the example with a bargain of 50: 1000 - 50 - 700 leaves 250 on credit, which
        // must pass credit authorization. Overpayment is clamped to 0, so change never becomes
        // credit.
        var creditBalance = Math.Max(0, GrandTotal - settlement.BargainAmount - allocatedCollected);
        if (creditBalance > 0.01m && !await EnsureCreditAuthorizationAsync(creditBalance))
        {
            return;
        }

        if (!await CaptureRequiredSerialsAsync())
        {
            return;
        }

        // The session key is captured before the awaits, so the session removed after a successful
        // save is the one this bill belongs to.
        var completedSessionKey = ActiveWorkSessionKey;
        _isSavingInvoice = true;
        try
        {
            var customerId = await EnsureFinalCustomerAsync();
            // -1 means the pending customer could not be saved. Null means no customer and lets
            // the invoice proceed.
            if (customerId == -1)
            {
                return;
            }

            var allocatedAmountPaid = allocatedCollected;
            // Payment lines are built from the same allocated amount sent as AmountPaid, so the
            // two figures match.
            var invoicePayments = BuildInvoicePayments(completionMode, allocatedAmountPaid);

            var result = await InvoicesApiClient.CreateAsync(new CreateInvoiceDto
            {
                OutletId = _selectedOutletId,
                CustomerId = customerId,
                InvoiceDate = DateTime.UtcNow,
                Discount = _discount,
                BargainDiscount = settlement.BargainAmount,
                Tax = TaxTotal,
                AmountPaid = allocatedAmountPaid,
                PaymentMethod = _paymentMethod,
                CouponCode = _activeCouponCode,
                IsSalesReturn = _isSalesReturn,
                OriginalInvoiceId = _isSalesReturn ? _returnInvoiceId : null,
                RefundMethod = _isSalesReturn ? _paymentMethod : null,
                RefundAmount = _isSalesReturn ? allocatedAmountPaid : 0m,
                RefundReferenceNumber = _isSalesReturn && !string.IsNullOrWhiteSpace(_paymentReferenceNumber)
                    ? _paymentReferenceNumber.Trim()
                    : null,
                Payments = invoicePayments,
                ServiceMode = _selectedServiceMode,
                AssignedTo = _assignedTo,
                AssignedRole = _assignedRole,
                AssignedStaffUserId = _assignedStaffUserId,
                AssignedStaffName = _assignedStaffName,
                Items = _cart.Select(line => new CreateInvoiceItemDto
                {
                    ProductId = line.ProductId,
                    ProductVariantId = line.ProductVariantId,
                    Quantity = line.Quantity,
                    UnitPrice = line.UnitPrice,
                    Discount = 0,
                    SerialNumbers = line.SerialNumbers.ToList()
                }).ToList()
            });

            // On failure the bill, session and table stay as they are, so the user can retry.
            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to create invoice. Keep this bill open and retry when the API is reachable.", Severity.Warning);
                return;
            }

            // After success the invoice is shown first, because the later steps clear the bill.
            // Then the table order is closed, the session is dropped, any parked bill is released,
            // the draft is cleared, and products are reloaded.
            var invoice = result.Data!;
            await LoadRecentInvoicesAsync();
            await OpenInvoiceSuccessDialogAsync(invoice, completionMode);
            if (!string.IsNullOrWhiteSpace(_selectedTableCode))
            {
                await TableOrdersApiClient.CloseAsync(_selectedTableCode!, _selectedOutletId > 0 ? _selectedOutletId : null);
                _selectedTableCode = null;
            }
            _workSessions.Remove(completedSessionKey);
            await ReleaseActiveParkedBillAsync();
            await ResetCurrentBillAsync();
            await ClearActiveBillDraftAsync();
            await LoadProductsAsync();
        }
        finally
        {
            _isSavingInvoice = false;
        }
    }

    /// <summary>
    /// Returns the selected id, or null when there is neither a selected nor a pending customer. A
    /// pending customer is saved and becomes the selected one, and pending is cleared so a retry
    /// does not save it twice. Returns -1 on failure.
    /// </summary>
    private async Task<int?> EnsureFinalCustomerAsync()
    {
        if (_selectedCustomerId is not null || _pendingCustomer is null)
        {
            return _selectedCustomerId;
        }

        var customerResult = await CustomersApiClient.SaveAndReturnAsync(_pendingCustomer);
        if (!customerResult.IsSuccess || customerResult.Data is null)
        {
            Snackbar.Add(customerResult.ErrorMessage ?? "Unable to save customer details.", Severity.Warning);
            return -1;
        }

        UpsertLocalCustomer(customerResult.Data);
        _selectedCustomerId = customerResult.Data.Id;
        _pendingCustomer = null;
        return customerResult.Data.Id;
    }

    /// <summary>
    /// A BillingSettlementChoice from the dialog is used as it is. A plain true builds a default
    /// settlement: Save gives paid 0 with GrandTotal outstanding, and other modes give GrandTotal
    /// paid. Any other result returns null, which the caller treats as a cancel.
    /// </summary>
    private async Task<BillingSettlementChoice?> ConfirmInvoiceAsync(InvoiceCompletionMode completionMode)
    {
        var confirmTitle = completionMode switch
        {
            InvoiceCompletionMode.Save => "Save as credit",
            InvoiceCompletionMode.SaveAndPrint => "Save & print",
            _ => "Charge bill"
        };
        // A negative BalanceDue means change is due, so its absolute value is shown. A zero
        // balance is shown as change.
        var balanceText = BalanceDue > 0
            ? $"Balance {CurrencyDisplay.Format(BalanceDue)}"
            : $"Change {CurrencyDisplay.Format(Math.Abs(BalanceDue))}";
        var confirmationMessage = completionMode == InvoiceCompletionMode.Save
            ? $"{_cart.Count} lines | {TotalUnits} items | Outstanding {CurrencyDisplay.Format(GrandTotal)} | Customer {SelectedCustomerName} | Stock and sale revenue post now; the balance remains in customer receivables until collected."
            : $"{_cart.Count} lines | {TotalUnits} items | Total {CurrencyDisplay.Format(GrandTotal)} | Payment {PaymentMethodLabel(_paymentMethod)} | {balanceText}";
        // Icon markup for the dialog, chosen by whether the bill will be printed.
        var confirmIconPath = completionMode == InvoiceCompletionMode.SaveAndPrint
            ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>"
            : "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";
        // Custom settlement is offered only for non-return charges. DefaultPaidAmount follows the
        // caller's allocation, capped at GrandTotal. With no amount entered the full total is
        // suggested, so _amountPaid 0 on an 800 bill gives 800, and _amountPaid 1000 also gives
        // 800.
        var parameters = new DialogParameters<ConfirmActionDialog>
        {
            { dialog => dialog.Title, confirmTitle },
            { dialog => dialog.Message, confirmationMessage },
            { dialog => dialog.ConfirmText, completionMode == InvoiceCompletionMode.Save ? "Save as credit" : completionMode == InvoiceCompletionMode.Charge ? "Charge" : "Confirm" },
            { dialog => dialog.Icon, confirmIconPath },
            { dialog => dialog.IconColor, Color.Primary },
            { dialog => dialog.ConfirmColor, completionMode == InvoiceCompletionMode.Charge ? Color.Success : Color.Primary },
            { dialog => dialog.IsBillingConfirmation, true },
            { dialog => dialog.LineCount, _cart.Count },
            { dialog => dialog.TotalUnits, TotalUnits },
            { dialog => dialog.GrandTotal, GrandTotal },
            { dialog => dialog.PaymentMethod, completionMode == InvoiceCompletionMode.Save ? "Credit sale" : PaymentMethodLabel(_paymentMethod) },
            { dialog => dialog.BalanceCaption, completionMode == InvoiceCompletionMode.Save ? "Credit balance" : BalanceDue > 0 ? "Balance due" : "Change" },
            { dialog => dialog.BalanceAmount, completionMode == InvoiceCompletionMode.Save ? GrandTotal : Math.Abs(BalanceDue) },
            { dialog => dialog.AllowCustomSettlement, !_isSalesReturn && completionMode != InvoiceCompletionMode.Save },
            {
                dialog => dialog.DefaultPaidAmount,
                completionMode == InvoiceCompletionMode.Save || _paymentMethod == PaymentMethod.Credit
                    ? 0m
                    : _paymentMethod == PaymentMethod.Split
                        ? Math.Min(GrandTotal, _splitPayments.Where(payment => IsCollectedTender(payment.Method)).Sum(payment => payment.Amount))
                        : _amountPaid == 0 ? GrandTotal : Math.Min(_amountPaid, GrandTotal)
            },
            { dialog => dialog.DefaultRemainderDisposition, completionMode == InvoiceCompletionMode.Save ? "Outstanding" : string.Empty }
        };

        var options = new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true };
        var result = await DialogService.ShowAsync<ConfirmActionDialog>(string.Empty, parameters, options);
        var dialogResult = await result.Result;

        if (dialogResult is null || dialogResult.Canceled)
        {
            return null;
        }

        if (dialogResult.Data is BillingSettlementChoice settlement)
        {
            return settlement;
        }

        return dialogResult.Data is true
            ? new BillingSettlementChoice
            {
                AmountPaid = completionMode == InvoiceCompletionMode.Save ? 0 : GrandTotal,
                OutstandingAmount = completionMode == InvoiceCompletionMode.Save ? GrandTotal : 0,
                RemainderDisposition = completionMode == InvoiceCompletionMode.Save ? "Outstanding" : "Paid"
            }
            : null;
    }

    /// <summary>
    /// Tells two cases apart: the outlet shift is open under someone else (the summary shows it
    /// open while _hasOpenShift is false), or no shift is open at all.
    /// </summary>
    private bool EnsureShiftOpen()
    {
        if (_hasOpenShift)
        {
            return true;
        }

        if (_shiftSummary.HasOpenShift)
        {
            var owner = string.IsNullOrWhiteSpace(_shiftSummary.OpenedByName) ? "another employee" : _shiftSummary.OpenedByName;
            Snackbar.Add($"This outlet shift is open under {owner}. Use your own shift before billing.", Severity.Warning);
            return false;
        }

        Snackbar.Add("Open your shift for this outlet before billing.", Severity.Warning);
        return false;
    }

}
