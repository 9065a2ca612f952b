/*
 * Gates billing actions on the billing page behind checks and dialogs: serial capture for
 * serial-tracked cart lines, table choice for dine-in, permission tests and PIN or OTP approval
 * checked by the owner-admin API. It also builds the bill preview and receipt dialogs, loads up to
 * six recent invoices, and releases registrations and the digital-order timer on disposal. The
 * dialog-driven checks return false when the user cancels or validation fails, and true when
 * nothing is needed. Approvals that succeed are remembered in _approvedActionCodes, so later
 * checks for the same action skip the dialog. ActiveBillDraft and ActiveBillDraftItem hold a
 * bill's state as plain properties.
 */
using System.Text.Json;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Models;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage
{
    /// <summary>
    /// Case-insensitive set of the four service mode names, so "dine in" matches "Dine In".
    /// </summary>
    private static readonly HashSet<string> _serviceModeSet = new(["Dine In", "Takeaway", "Counter Sale", "Online"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Walks the cart in order and opens SerialCaptureDialog for each serial-tracked line whose
    /// serial count differs from its quantity. It returns false at the first cancelled dialog, and
    /// serials already captured for earlier lines stay in place. It returns true when every such
    /// line is complete, including for an empty cart.
    /// </summary>
    private async Task<bool> CaptureRequiredSerialsAsync()
    {
        foreach (var line in _cart)
        {
            // A product missing from SellableProductLookup yields null, so the TrackingMode
            // comparison fails and the line is skipped.
            var product = SellableProductLookup.FirstOrDefault(item => item.Id == line.ProductId);
            if (!string.Equals(product?.TrackingMode, "Serial", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // A complete line is left alone; quantity 3 with 2 serials still opens the dialog,
            // pre-filled with the existing 2.
            if (line.SerialNumbers.Count == line.Quantity)
            {
                continue;
            }

            // The variant is appended only when present, giving names like "Shirt - Large".
            var itemName = string.IsNullOrWhiteSpace(line.VariantName)
                ? line.ProductName
                : $"{line.ProductName} - {line.VariantName}";
            var parameters = new DialogParameters<SerialCaptureDialog>
            {
                { dialog => dialog.ItemName, itemName },
                { dialog => dialog.Quantity, line.Quantity },
                { dialog => dialog.Existing, line.SerialNumbers }
            };
            var options = new DialogOptions
            {
                MaxWidth = MaxWidth.Large,
                FullWidth = true,
                CloseButton = true
            };
            var dialogRef = await DialogService.ShowAsync<SerialCaptureDialog>("Traceable item", parameters, options);
            var result = await dialogRef.Result;

            // A result whose Data is not a List<string> counts as a cancel and stops the whole
            // loop.
            if (result is null || result.Canceled || result.Data is not List<string> serialNumbers)
            {
                return false;
            }

            // The dialog's list replaces the line's list rather than being merged with it.
            line.SerialNumbers = serialNumbers;
        }

        return true;
    }

    /// <summary>
    /// Returns true when items may be added. In the retail experience it forces counter mode,
    /// clears table state and shows Products. When dine-in still needs a table, it warns, switches
    /// to the Tables workspace, starts a table load and returns false.
    /// </summary>
    private async Task<bool> EnsureDineInTableSelectedAsync()
    {
        if (IsRetailExperience)
        {
            _selectedTableCode = null;
            _loadedTableOrderCode = null;
            _selectedServiceMode = RetailCounterMode;
            ServiceMode = RetailCounterMode;
            _activeMainWorkspace = PosMainWorkspace.Products;
            return true;
        }

        if (!RequiresDineInTableSelection)
        {
            return true;
        }

        Snackbar.Add("Choose a table before adding dine-in items.", Severity.Warning);
        _activeMainWorkspace = PosMainWorkspace.Tables;

        // The loading flag keeps a second table load from starting while one runs; in that case
        // only a re-render is requested.
        if (!_isLoadingPosTables)
        {
            _isLoadingPosTables = true;
            // Rendering and yielding before the load lets the Tables view show its loading state
            // first.
            StateHasChanged();
            await Task.Yield();
            await LoadPosTablesAsync();
        }
        else
        {
            StateHasChanged();
        }

        return false;
    }

    /// <summary>
    /// With no user there is no permission. A wildcard "*" code, the exact code (case-insensitive),
    /// role OWNER or user type OwnerAdmin each grant it.
    /// </summary>
    private bool HasPermission(string permissionCode)
    {
        if (_currentUser is null)
        {
            return false;
        }

        return _currentUser.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase) ||
               _currentUser.PermissionCodes.Contains(permissionCode, StringComparer.OrdinalIgnoreCase) ||
               string.Equals(_currentUser.RoleCode, "OWNER", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(_currentUser.UserType, "OwnerAdmin", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Finds an active rule that requires approval for the action. With no rule, or an approval
    /// already cached while cacheApproval is true, it returns true without a dialog. Otherwise it
    /// asks for a PIN, sends it with the outlet, bill token, table and reason to
    /// ValidateApprovalAsync, and returns true only for a successful, approved reply. With
    /// cacheApproval false the prompt appears every time and nothing is stored.
    /// </summary>
    private async Task<bool> EnsureApprovalAsync(string actionCode, string? reason = null, bool cacheApproval = true)
    {
        var rule = _approvalRules.FirstOrDefault(a =>
            a.IsActive &&
            a.RequiresApproval &&
            string.Equals(a.ActionCode, actionCode, StringComparison.OrdinalIgnoreCase));
        if (rule is null || (cacheApproval && _approvedActionCodes.Contains(actionCode)))
        {
            return true;
        }

        // "payment.credit" gets OTP wording, an info notice naming the approver role and a
        // different icon; other actions use Manager PIN wording.
        var isCreditOtpApproval = string.Equals(actionCode, "payment.credit", StringComparison.OrdinalIgnoreCase);
        if (isCreditOtpApproval)
        {
            Snackbar.Add($"Credit approval request sent to {rule.ApproverRoleName}.", Severity.Info);
        }

        var parameters = new DialogParameters<ApprovalPinDialog>
        {
            { dialog => dialog.ActionName, isCreditOtpApproval ? "Credit OTP Approval" : rule.ActionName },
            {
                dialog => dialog.Message,
                isCreditOtpApproval
                    ? "Owner/manager approval notification sent. Enter the approval OTP or authorized PIN to continue."
                    : $"Requires {rule.ApproverRoleName} approval for {rule.GroupName}."
            },
            { dialog => dialog.CodeLabel, isCreditOtpApproval ? "Approval OTP / PIN" : "Manager PIN" },
            {
                dialog => dialog.Icon,
                isCreditOtpApproval
                    ? "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M22,8.98V18c0,1.1-0.9,2-2,2H4c-1.1,0-2-0.9-2-2V6c0-1.1,0.9-2,2-2h10.1C14.04,4.32,14,4.66,14,5 c0,1.48,0.65,2.79,1.67,3.71L12,11L4,6v2l8,5l5.3-3.32C17.84,9.88,18.4,10,19,10C20.13,10,21.16,9.61,22,8.98z M16,5 c0,1.66,1.34,3,3,3s3-1.34,3-3s-1.34-3-3-3S16,3.34,16,5z\"/></g>"
                    : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm-2 16l-4-4 1.41-1.41L10 14.17l6.59-6.59L18 9l-8 8z\"/>"
            }
        };

        var dialog = await DialogService.ShowAsync<ApprovalPinDialog>("Approval Required", parameters);
        var dialogResult = await dialog.Result;
        // A cancel, a non-string result or a blank PIN ends with an info message and false,
        // without calling the API.
        if (dialogResult is null || dialogResult.Canceled || dialogResult.Data is not string pin || string.IsNullOrWhiteSpace(pin))
        {
            Snackbar.Add($"{rule.ActionName} cancelled. Approval is required.", Severity.Info);
            return false;
        }

        // A null table code is sent as an empty string, and a blank reason falls back to the
        // rule's action name.
        var validation = await OwnerAdminApiClient.ValidateApprovalAsync(new ApprovalValidationRequestDto
        {
            ActionCode = actionCode,
            Pin = pin,
            OutletId = _selectedOutletId,
            BillToken = _currentToken,
            TableCode = _selectedTableCode ?? string.Empty,
            Reason = string.IsNullOrWhiteSpace(reason) ? rule.ActionName : reason
        });

        // A failed call or missing data is reported separately from an explicit denial below,
        // which shows the server's message.
        if (!validation.IsSuccess || validation.Data is null)
        {
            Snackbar.Add(validation.ErrorMessage ?? "Approval could not be checked.", Severity.Warning);
            return false;
        }

        if (!validation.Data.IsApproved)
        {
            Snackbar.Add(validation.Data.Message, Severity.Warning);
            return false;
        }

        // Approval is cached by action code, so one PIN covers repeated uses of that action.
        if (cacheApproval)
        {
            _approvedActionCodes.Add(actionCode);
        }

        // The success notice appears only when the reply names the approver.
        if (!string.IsNullOrWhiteSpace(validation.Data.ApprovedByName))
        {
            Snackbar.Add($"{rule.ActionName} approved by {validation.Data.ApprovedByName}.", Severity.Success);
        }

        return true;
    }

    /// <summary>
    /// Copies the current cart and totals into a preview model and shows it in a dialog, waiting
    /// until it closes. An empty cart shows an info message and opens no dialog.
    /// </summary>
    private async Task OpenCurrentBillPreviewAsync()
    {
        if (!_cart.Any())
        {
            Snackbar.Add("Add items before opening bill preview.", Severity.Info);
            return;
        }

        // Counter name falls back from display name to user name to "Counter".
        var bill = new CurrentBillPreviewModel
        {
            OutletName = _selectedOutletName,
            CustomerName = SelectedCustomerName,
            ServiceMode = _selectedServiceMode,
            TableCode = _selectedTableCode ?? string.Empty,
            Token = CurrentTokenLabel,
            CounterName = _currentUser?.DisplayName ?? _currentUser?.UserName ?? "Counter",
            PaymentMethod = PaymentMethodLabel(_paymentMethod),
            PreviewedAt = DateTime.Now,
            ItemCount = TotalUnits,
            LineCount = _cart.Count,
            SubTotal = SubTotal,
            Discount = _discount,
            Tax = TaxTotal,
            GrandTotal = GrandTotal,
            AmountPaid = _amountPaid,
            BalanceDue = BalanceDue,
            GstEnabled = GstEnabled,
            Items = _cart.Select(line => new CurrentBillPreviewItemModel
            {
                Name = CartLineDisplayName(line),
                Note = line.Note,
                Source = line.Source,
                Quantity = line.Quantity,
                UnitPrice = line.UnitPrice,
                TaxRate = GstEnabled ? line.TaxRate : 0m,
                TaxAmount = GstEnabled ? line.TaxAmount : 0m,
                LineTotal = GstEnabled ? line.LineTotal : line.TaxableAmount
            }).ToList()
        };

        var parameters = new DialogParameters<CurrentBillPreviewDialog>
        {
            { dialog => dialog.Bill, bill }
        };
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraSmall,
            FullWidth = true,
            CloseButton = true
        };
        var dialogRef = await DialogService.ShowAsync<CurrentBillPreviewDialog>("Preview", parameters, options);
        await dialogRef.Result;
    }

    /// <summary>
    /// Fetches all invoices and keeps those for the selected outlet, or all of them when the outlet
    /// id is zero or less, newest first, at most six. A failure with a message warns but still
    /// applies any data returned, or an empty list when Data is null. The loading flag is reset in
    /// finally even if the call throws.
    /// </summary>
    private async Task LoadRecentInvoicesAsync()
    {
        _isLoadingRecentInvoices = true;

        try
        {
            var result = await InvoicesApiClient.GetAllAsync();
            var invoices = result.Data ?? [];

            if (!result.IsSuccess && !string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                Snackbar.Add(result.ErrorMessage, Severity.Warning);
            }

            _recentInvoices = invoices
                .Where(invoice => _selectedOutletId <= 0 || invoice.OutletId == _selectedOutletId)
                .OrderByDescending(invoice => invoice.InvoiceDate)
                .Take(6)
                .ToList();
        }
        finally
        {
            _isLoadingRecentInvoices = false;
        }
    }

    /// <summary>
    /// Opening the panel loads only when the list is empty and no load is running; later opens
    /// reuse the cached list.
    /// </summary>
    private async Task ToggleRecentInvoicesAsync()
    {
        _showRecentInvoices = !_showRecentInvoices;

        if (_showRecentInvoices && _recentInvoices.Count == 0 && !_isLoadingRecentInvoices)
        {
            await LoadRecentInvoicesAsync();
        }
    }

    /// <summary>
    /// Loads the full invoice by Id and shows it in InvoiceReceiptDialog with auto-print off.
    /// isReprint picks the title and is passed on to the dialog. A failed load shows the API
    /// message or the invoice number and opens nothing.
    /// </summary>
    private async Task OpenReceiptFromListAsync(InvoiceListDto invoice, bool isReprint = false)
    {
        var result = await InvoicesApiClient.GetByIdAsync(invoice.Id);
        if (!result.IsSuccess || result.Data is null)
        {
            Snackbar.Add(result.ErrorMessage ?? $"Unable to load {invoice.InvoiceNumber}.", Severity.Warning);
            return;
        }

        var parameters = new DialogParameters<InvoiceReceiptDialog>
        {
            { receipt => receipt.Invoice, result.Data },
            { receipt => receipt.AutoPrint, false },
            { receipt => receipt.IsReprint, isReprint }
        };
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true
        };
        var dialog = await DialogService.ShowAsync<InvoiceReceiptDialog>(isReprint ? "Reprint Receipt" : "Invoice Receipt", parameters, options);
        await dialog.Result;
    }

    /// <summary>
    /// Save maps to the credit-sale message, and any mode other than Save or SaveAndPrint gets the
    /// payment message.
    /// </summary>
    private static string InvoiceCompletionMessage(InvoiceCompletionMode completionMode)
    {
        return completionMode switch
        {
            InvoiceCompletionMode.Save => "Credit sale saved to the customer receivable account.",
            InvoiceCompletionMode.SaveAndPrint => "Invoice saved and ready to print.",
            _ => "Payment captured and invoice saved."
        };
    }

    /// <summary>
    /// Any status other than PartiallyPaid or Paid shows the Info colour.
    /// </summary>
    private static Color StatusColor(PaymentStatus status)
    {
        return status switch
        {
            PaymentStatus.PartiallyPaid => Color.Warning,
            PaymentStatus.Paid => Color.Success,
            _ => Color.Info
        };
    }

    /// <summary>
    /// Null-conditional calls skip registrations or a timer that were never created. The alert stop
    /// runs without being awaited because Dispose is synchronous, and its task is discarded.
    /// </summary>
    public void Dispose()
    {
        _locationChangingRegistration?.Dispose();
        _activeBillProtectionRegistration?.Dispose();
        _digitalOrderTimer?.Dispose();
        _ = StopDigitalOrderAlertAsync();
    }

    /// <summary>
    /// Holds a bill's state as settable properties. New drafts default to dine-in, Counter Desk
    /// assignment, cash, quick bill on and empty payment and item lists.
    /// </summary>
    private sealed class ActiveBillDraft
    {
        public string Token { get; set; } = string.Empty;
        public string ServiceMode { get; set; } = "Dine In";
        public string AssignedTo { get; set; } = "Counter Desk";
        public string AssignedRole { get; set; } = "Counter Desk";
        public int OutletId { get; set; }
        public Guid? ActiveParkedBillId { get; set; }
        public int? SelectedCustomerId { get; set; }
        public CustomerUpsertDto? PendingCustomer { get; set; }
        public int? AssignedStaffUserId { get; set; }
        public string? AssignedStaffName { get; set; }
        public DateTime StartedAt { get; set; }
        public decimal Discount { get; set; }
        public DiscountMode ActiveDiscountMode { get; set; }
        public decimal ActiveDiscountValue { get; set; }
        public string? ActiveCouponCode { get; set; }
        public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
        public bool QuickBill { get; set; } = true;
        public decimal AmountPaid { get; set; }
        public string? PaymentReferenceNumber { get; set; }
        public string? CreditReason { get; set; }
        public string? HoldReason { get; set; }
        public bool IsSalesReturn { get; set; }
        public int? ReturnInvoiceId { get; set; }
        public string? ReturnInvoiceNumber { get; set; }
        /// <summary>
        /// Split payments are kept as a list of payment entries, empty by default.
        /// </summary>
        public List<CreateInvoicePaymentDto> SplitPayments { get; set; } = [];
        public bool PrintLater { get; set; }
        public bool Loyalty { get; set; }
        public List<ActiveBillDraftItem> Items { get; set; } = [];
    }

    private sealed partial class ActiveBillDraftItem
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public int CategoryId { get; set; }
        public string? VariantName { get; set; }
        public int Quantity { get; set; }
        public int? ReturnMaxQuantity { get; set; }
        public decimal UnitPrice { get; set; }
        public int AvailableStock { get; set; }
        public int? SourceOrderId { get; set; }
        public decimal TaxRate { get; set; }
    }
}
