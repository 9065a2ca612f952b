/*
 * Keeps a dictionary of bill snapshots in `_workSessions`, keyed by outlet, service mode and table
 * or parked bill, so a cashier can move between open bills without losing them. Capture writes the
 * live bill fields into a snapshot and, when needed, saves the table order or counter bill.
 * Restore copies a snapshot back into the live fields, using fresh copies of lines, payments and
 * the pending customer. `SelectServiceMode` runs a mode change in order: capture, switch mode,
 * restore or reset, fix the assignment, then reload products and tables. The rest handles the
 * customer, assignment, ticket and bill-option dialogs and how category names and counts are
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Models;
using POS.Shared.Services;
using QRCoder;

namespace POS.Shared.Components.Pages;

public partial class BillingPage
{
    /// <summary>
    /// Normalizes the mode before matching, so any mode outside the three listed, a retail counter
    /// mode included, gets 9 and sorts after Dine In (0), Takeaway (1) and Online (2).
    /// </summary>
    private static int ServiceModeSort(string mode)
    {
        return NormalizeServiceMode(mode) switch
        {
            DineInMode => 0,
            TakeawayMode => 1,
            OnlineMode => 2,
            _ => 9
        };
    }

    /// <summary>
    /// A session is active when its parked bill is the selected counter card, or when its key
    /// matches `ActiveWorkSessionKey` ignoring case.
    /// </summary>
    private bool IsActiveWorkSession(PosWorkSession session)
    {
        return IsSelectedCounterServiceSession(session) ||
            string.Equals(session.Key, ActiveWorkSessionKey, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The first non-null value wins: the active parked bill, then `CounterBillId`, then the card
    /// picked in the counter list.
    /// </summary>
    private Guid? ActiveCounterOrderCardId => _activeParkedBillId ?? CounterBillId ?? _selectedCounterOrderCardId;

    /// <summary>
    /// Both sides must have a value, so a session with no parked bill never matches this way.
    /// </summary>
    private bool IsSelectedCounterServiceSession(PosWorkSession session)
    {
        return session.ActiveParkedBillId.HasValue &&
            ActiveCounterOrderCardId.HasValue &&
            session.ActiveParkedBillId.Value == ActiveCounterOrderCardId.Value;
    }

    /// <summary>
    /// A session with a table code gets the fixed inline SVG fragment below. Any other session
    /// falls back to the icon for its service mode.
    /// </summary>
    private static string WorkSessionIcon(PosWorkSession session)
    {
        if (!string.IsNullOrWhiteSpace(session.TableCode))
        {
            return """<g><rect fill="none" height="24" width="24"/></g><g><g><path d="M21.96,9.73l-1.43-5C20.41,4.3,20.02,4,19.57,4H4.43C3.98,4,3.59,4.3,3.47,4.73l-1.43,5C1.86,10.36,2.34,11,3,11h2.2L4,20 h2l0.67-5h10.67L18,20h2l-1.2-9H21C21.66,11,22.14,10.36,21.96,9.73z M6.93,13l0.27-2h9.6l0.27,2H6.93z"/></g></g>""";
        }

        return ServiceModeIcon(session.ServiceMode);
    }

    /// <summary>
    /// Shows the order token when there is one, else the normalized service mode name.
    /// </summary>
    private static string ServiceOrderCardTitle(PosWorkSession session)
    {
        if (!string.IsNullOrWhiteSpace(session.Token))
        {
            return session.Token;
        }

        return NormalizeServiceMode(session.ServiceMode);
    }

    /// <summary>
    /// Takeaway and Online get a fixed label and every other mode uses the session title. For
    /// example, a takeaway session with 3 items gives "Takeaway order | 3 item(s) | " followed by
    /// the formatted total.
    /// </summary>
    private string CounterServiceCardSubtitle(PosWorkSession session)
    {
        var label = NormalizeServiceMode(session.ServiceMode) switch
        {
            TakeawayMode => "Takeaway order",
            OnlineMode => "Online order",
            _ => session.Title
        };

        return $"{label} | {session.ItemCount} item(s) | {CurrencyDisplay.Format(session.Total)}";
    }

    /// <summary>
    /// Elapsed minutes since `UpdatedAt` are rounded and clamped at 0, so a future timestamp reads
    /// "Just now". For example, 0.4 min rounds to 0 and gives "Just now", while 1.6 min rounds to 2
    /// and gives "2 min ago".
    /// </summary>
    private static string SessionAgeLabel(PosWorkSession session)
    {
        var minutes = Math.Max(0, (int)Math.Round((DateTime.Now - session.UpdatedAt).TotalMinutes));
        if (minutes < 1)
        {
            return "Just now";
        }

        return minutes == 1 ? "1 min ago" : $"{minutes} min ago";
    }

    /// <summary>
    /// Only dine-in bills with a table get a per-table key. For example, outlet 3 with table " t1 "
    /// gives "3:table:T1". Every other case uses one key per mode, with spaces removed and letters
    /// uppercased, so "Retail Counter" at outlet 3 gives "3:service:RETAILCOUNTER". A negative
    /// outlet id becomes 0.
    /// </summary>
    private static string BuildWorkSessionKey(string serviceMode, string? tableCode, int outletId)
    {
        var mode = NormalizeServiceMode(serviceMode);
        var safeOutletId = Math.Max(0, outletId);
        if (string.Equals(mode, DineInMode, StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrWhiteSpace(tableCode))
        {
            return $"{safeOutletId}:table:{tableCode.Trim().ToUpperInvariant()}";
        }

        return $"{safeOutletId}:service:{mode.Replace(" ", string.Empty).ToUpperInvariant()}";
    }

    /// <summary>
    /// With no parked bill, this yields the same service key as `BuildWorkSessionKey`. With one, it
    /// appends the bill Guid in "N" format (32 hex digits, no hyphens), so each parked counter bill
    /// gets its own key.
    /// </summary>
    private static string BuildCounterWorkSessionKey(string serviceMode, int outletId, Guid? parkedBillId)
    {
        var mode = NormalizeServiceMode(serviceMode).Replace(" ", string.Empty).ToUpperInvariant();
        var safeOutletId = Math.Max(0, outletId);
        if (!parkedBillId.HasValue)
        {
            return $"{safeOutletId}:service:{mode}";
        }

        return $"{safeOutletId}:counter:{mode}:{parkedBillId.Value:N}";
    }

    /// <summary>
    /// These three modes are the counter-style services. `ApplyWorkSession` uses this to decide
    /// whether to restore `CounterBillId` and the selected counter card.
    /// </summary>
    private static bool IsCounterServiceModeName(string serviceMode)
    {
        var mode = NormalizeServiceMode(serviceMode);
        return string.Equals(mode, TakeawayMode, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(mode, RetailCounterMode, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(mode, OnlineMode, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Dine-in bills count only once a table is picked. Beyond that, any cart line, a selected
    /// table, a paid amount or a discount makes the bill worth keeping as a session.
    /// </summary>
    private bool HasActiveWorkSessionPayload =>
        (!IsDineInMode || !string.IsNullOrWhiteSpace(_selectedTableCode)) &&
        (_cart.Any() || !string.IsNullOrWhiteSpace(_selectedTableCode) || _amountPaid > 0 || _discount > 0);

    /// <summary>
    /// With no outlet selected there is nothing to key a session on, so the method does nothing.
    /// </summary>
    private async Task CaptureCurrentWorkSessionAsync()
    {
        if (_selectedOutletId <= 0)
        {
            return;
        }

        var key = ActiveWorkSessionKey;
        // A bill with content is snapshotted first, then persisted: a table order when a table has
        // cart lines, otherwise the active counter bill for counter modes with lines. An empty
        // bill has its snapshot removed, so no blank card is left behind.
        if (HasActiveWorkSessionPayload)
        {
            UpsertCurrentWorkSessionSnapshot();
            if (!string.IsNullOrWhiteSpace(_selectedTableCode) && _cart.Any())
            {
                await SaveTableOrderAsync();
            }
            else if (_cart.Any() && IsCounterServiceMode)
            {
                await SaveActiveCounterBillAsync();
            }
        }
        else
        {
            _workSessions.Remove(key);
        }
    }

    /// <summary>
    /// Replaces any existing snapshot under the active key. Items and split payments are copied
    /// line by line, so later edits to `_cart` or `_splitPayments` leave the stored snapshot
    /// unchanged.
    /// </summary>
    private void UpsertCurrentWorkSessionSnapshot()
    {
        if (_selectedOutletId <= 0)
        {
            return;
        }

        var key = ActiveWorkSessionKey;
        if (!HasActiveWorkSessionPayload)
        {
            _workSessions.Remove(key);
            return;
        }

        _workSessions[key] = new PosWorkSession
        {
            Key = key,
            OutletId = _selectedOutletId,
            OutletName = _selectedOutletName,
            ServiceMode = NormalizeServiceMode(_selectedServiceMode),
            TableCode = string.IsNullOrWhiteSpace(_selectedTableCode) ? null : _selectedTableCode,
            ActiveParkedBillId = _activeParkedBillId,
            Token = _currentToken,
            StartedAt = _orderStartedAt,
            CustomerId = _selectedCustomerId,
            PendingCustomer = ClonePendingCustomer(_pendingCustomer),
            Discount = _discount,
            ActiveDiscountMode = _activeDiscountMode,
            ActiveDiscountValue = _activeDiscountValue,
            ActiveCouponCode = _activeCouponCode,
            AmountPaid = _amountPaid,
            PaymentMethod = _paymentMethod,
            PaymentReferenceNumber = _paymentReferenceNumber,
            CreditReason = _creditReason,
            HoldReason = _holdReason,
            AssignedTo = _assignedTo,
            AssignedRole = _assignedRole,
            AssignedStaffUserId = _assignedStaffUserId,
            AssignedStaffName = _assignedStaffName,
            IsSalesReturn = _isSalesReturn,
            ReturnInvoiceId = _returnInvoiceId,
            ReturnInvoiceNumber = _returnInvoiceNumber,
            QuickBill = _quickBill,
            PrintLater = _printLater,
            Loyalty = _loyalty,
            Items = _cart.Select(CloneCartLine).ToList(),
            SplitPayments = _splitPayments.Select(CloneInvoicePayment).ToList(),
            UpdatedAt = DateTime.Now
        };
    }

    /// <summary>
    /// Selecting the bill that is already active does nothing. Otherwise the current bill is
    /// captured first so it is not lost.
    /// </summary>
    private async Task SwitchWorkSessionAsync(string key)
    {
        if (string.Equals(key, ActiveWorkSessionKey, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        await CaptureCurrentWorkSessionAsync();
        // The address, products and workspace change only when a snapshot exists for the key. An
        // unknown key leaves the current bill in place, already captured.
        if (RestoreWorkSession(key))
        {
            await ReplaceBillingModeInAddressAsync(_selectedServiceMode);
            await LoadProductsAsync();
            _activeMainWorkspace = PosMainWorkspace.Products;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns false, and changes nothing, when no snapshot exists for the key.
    /// </summary>
    private bool RestoreWorkSession(string key)
    {
        if (!_workSessions.TryGetValue(key, out var session))
        {
            return false;
        }

        ApplyWorkSession(session);
        return true;
    }

    private void ApplyWorkSession(PosWorkSession session)
    {
        _selectedOutletId = session.OutletId;
        _selectedOutletName = session.OutletName;
        _selectedServiceMode = NormalizeServiceMode(session.ServiceMode);
        ServiceMode = _selectedServiceMode;
        // The counter bill id and selected card are restored only for counter-mode sessions. For
        // dine-in they are cleared, while `_activeParkedBillId` is restored in every case.
        CounterBillId = IsCounterServiceModeName(session.ServiceMode) ? session.ActiveParkedBillId : null;
        _selectedCounterOrderCardId = IsCounterServiceModeName(session.ServiceMode) ? session.ActiveParkedBillId : null;
        _selectedTableCode = session.TableCode;
        _loadedTableOrderCode = session.TableCode;
        _activeParkedBillId = session.ActiveParkedBillId;
        // The cart is cleared and refilled with copies, so editing the live bill does not alter
        // the snapshot it came from.
        _cart.Clear();
        _cart.AddRange(session.Items.Select(CloneCartLine));
        _selectedCustomerId = session.CustomerId;
        _pendingCustomer = ClonePendingCustomer(session.PendingCustomer);
        _discount = session.Discount;
        _activeDiscountMode = session.ActiveDiscountMode;
        _activeDiscountValue = session.ActiveDiscountValue;
        _activeCouponCode = session.ActiveCouponCode;
        _amountPaid = session.AmountPaid;
        _paymentMethod = session.PaymentMethod;
        _paymentReferenceNumber = session.PaymentReferenceNumber;
        _creditReason = session.CreditReason;
        _holdReason = session.HoldReason;
        SetAssignment(BillAssignmentDto.From(
            session.AssignedTo,
            session.AssignedRole,
            session.AssignedStaffUserId,
            session.AssignedStaffName));
        _currentToken = session.Token;
        _orderStartedAt = session.StartedAt;
        _isSalesReturn = session.IsSalesReturn;
        _returnInvoiceId = session.ReturnInvoiceId;
        _returnInvoiceNumber = session.ReturnInvoiceNumber;
        _quickBill = session.QuickBill;
        _printLater = session.PrintLater;
        _loyalty = session.Loyalty;
        _splitPayments.Clear();
        _splitPayments.AddRange(session.SplitPayments.Select(CloneInvoicePayment));
        // Runs after all discount fields are set, so it works on the restored values.
        NormalizeActiveDiscount();
        // The KOT baseline is ensured for dine-in bills and for counter bills tied to a parked
        // bill. Counter bills with no parked bill skip it.
        if (IsDineInMode)
        {
            EnsureCurrentKotBaselineExists();
        }
        else if (IsCounterServiceMode && session.ActiveParkedBillId.HasValue)
        {
            EnsureCurrentKotBaselineExists();
        }
    }

    /// <summary>
    /// Field-by-field copy, so the snapshot and the live cart never share a `CartLine` instance.
    /// </summary>
    private static CartLine CloneCartLine(CartLine line)
    {
        return new CartLine
        {
            ProductId = line.ProductId,
            ProductVariantId = line.ProductVariantId,
            CategoryId = line.CategoryId,
            ProductName = line.ProductName,
            VariantName = line.VariantName,
            Quantity = line.Quantity,
            ReturnMaxQuantity = line.ReturnMaxQuantity,
            UnitPrice = line.UnitPrice,
            HsnCode = line.HsnCode,
            TrackStock = line.TrackStock,
            AvailableStock = line.AvailableStock,
            Note = line.Note,
            SourceOrderId = line.SourceOrderId,
            SourceToken = line.SourceToken,
            Source = line.Source,
            TaxRate = line.TaxRate
        };
    }

    private static CreateInvoicePaymentDto CloneInvoicePayment(CreateInvoicePaymentDto payment)
    {
        return new CreateInvoicePaymentDto
        {
            Amount = payment.Amount,
            Method = payment.Method,
            ReferenceNumber = payment.ReferenceNumber
        };
    }

    /// <summary>
    /// A null customer stays null. Otherwise every listed field is copied into a new instance.
    /// </summary>
    private static CustomerUpsertDto? ClonePendingCustomer(CustomerUpsertDto? customer)
    {
        return customer is null
            ? null
            : new CustomerUpsertDto
            {
                Id = customer.Id,
                Name = customer.Name,
                PhoneNumber = customer.PhoneNumber,
                Email = customer.Email,
                Address = customer.Address,
                Gstin = customer.Gstin,
                LegalName = customer.LegalName,
                PlaceOfSupply = customer.PlaceOfSupply,
                DateOfBirth = customer.DateOfBirth,
                AnniversaryDate = customer.AnniversaryDate,
                IsActive = customer.IsActive
            };
    }

    /// <summary>
    /// Clears the table fields after the reset, so the new mode starts with no table selected.
    /// </summary>
    private async Task ResetBillStateForServiceAsync(string serviceMode)
    {
        await ResetCurrentBillAsync();
        _selectedServiceMode = NormalizeServiceMode(serviceMode);
        _selectedTableCode = null;
        _loadedTableOrderCode = null;
    }

    private async Task SelectServiceMode(string mode)
    {
        var normalizedMode = NormalizeServiceMode(mode);
        // Ignores a request while another switch is running, or when the mode is already selected.
        if (_isSwitchingServiceMode || string.Equals(_selectedServiceMode, normalizedMode, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Sets the switching flag and target, re-renders and yields, so the switching state is
        // drawn before the slow capture and loads start.
        _isSwitchingServiceMode = true;
        _switchingServiceModeTarget = normalizedMode;
        StateHasChanged();
        await Task.Yield();

        try
        {
        await CaptureCurrentWorkSessionAsync();
        ServiceMode = normalizedMode;
        CounterBillId = null;
        await ReplaceBillingModeInAddressAsync(normalizedMode);
        _selectedServiceMode = normalizedMode;
        _selectedTableCode = null;
        _loadedTableOrderCode = null;
        await PersistActiveCounterServiceModeAsync();

        // Dine-in snapshots are keyed per table, so no table-less dine-in snapshot is looked up
        // here. Other modes try their service key for the current outlet.
        var restored = false;
        if (!string.Equals(normalizedMode, DineInMode, StringComparison.OrdinalIgnoreCase))
        {
            var sessionKey = BuildWorkSessionKey(normalizedMode, null, _selectedOutletId);
            restored = RestoreWorkSession(sessionKey);
        }

        // With no snapshot, the bill is reset. Non-dine-in modes then try to restore a saved bill
        // draft.
        if (!restored)
        {
            await ResetBillStateForServiceAsync(normalizedMode);
            if (!IsDineInMode)
            {
                await RestoreActiveBillDraftAsync(quiet: false);
            }
        }

        // Online mode forces a Delivery assignment. Leaving it while the bill still has the
        // generic Delivery role and no staff user puts the bill back on Counter Desk.
        if (IsOnlineMode)
        {
            SetAssignment(BillAssignmentDto.From("Delivery", "Delivery"));
        }
        else if (_assignedRole == "Delivery" && _assignedStaffUserId == null)
        {
            SetAssignment(BillAssignmentDto.From("Counter Desk", "Counter Desk"));
        }

        await LoadProductsAsync();
        // A restored bill is snapshotted again, so its timestamp and assignment reflect the
        // switch. An unrestored bill that needs a table gets a prompt instead.
        if (restored)
        {
            UpsertCurrentWorkSessionSnapshot();
        }
        else if (RequiresDineInTableSelection)
        {
            Snackbar.Add("Dine In selected. Choose a table to start or restore the table bill.", Severity.Normal);
        }

        // The Tables workspace is shown with its loading flag set, and the method yields, so the
        // spinner renders before the tables load.
        _activeMainWorkspace = PosMainWorkspace.Tables;
        _isLoadingPosTables = true;
        StateHasChanged();
        await Task.Yield();
        await LoadPosTablesAsync();
        }
        finally
        {
            _isSwitchingServiceMode = false;
            _switchingServiceModeTarget = null;
        }
    }

    private async Task OpenCustomerDialogAsync()
    {
        var parameters = new DialogParameters<CustomerSelectDialog>
        {
            { dialog => dialog.SelectedCustomerId, _selectedCustomerId },
            { dialog => dialog.Customers, _customers },
            { dialog => dialog.PendingCustomer, _pendingCustomer }
        };

        var dialog = await DialogService.ShowAsync<CustomerSelectDialog>("Select Customer", parameters);
        var result = await dialog.Result;
        // A canceled or null result changes nothing. The type of the returned data decides the
        // outcome: a saved `CustomerDto`, an unsaved `CustomerUpsertDto` held as pending, or
        // anything else clearing both. The table order is then saved.
        if (result is not null && !result.Canceled)
        {
            if (result.Data is CustomerDto customer)
            {
                UpsertLocalCustomer(customer);
                _selectedCustomerId = customer.Id;
                _pendingCustomer = null;
            }
            else if (result.Data is CustomerUpsertDto pendingCustomer)
            {
                _selectedCustomerId = null;
                _pendingCustomer = pendingCustomer;
            }
            else
            {
                _selectedCustomerId = null;
                _pendingCustomer = null;
            }
            await SaveTableOrderAsync();
        }
    }

    /// <summary>
    /// Replaces the entry with the same Id in place, or inserts a new customer at the front of the
    /// list.
    /// </summary>
    private void UpsertLocalCustomer(CustomerDto customer)
    {
        var existingIndex = _customers.FindIndex(item => item.Id == customer.Id);
        if (existingIndex >= 0)
        {
            _customers[existingIndex] = customer;
            return;
        }

        _customers.Insert(0, customer);
    }

    private async Task OpenAssignToDialogAsync()
    {
        var parameters = new DialogParameters<AssignToDialog>
        {
            { dialog => dialog.SelectedAssignee, _assignedTo },
            { dialog => dialog.SelectedRole, _assignedRole },
            { dialog => dialog.SelectedStaffUserId, _assignedStaffUserId },
            { dialog => dialog.Options, _assignToOptions },
            { dialog => dialog.StaffUsers, _staffUsers }
        };

        var dialog = await DialogService.ShowAsync<AssignToDialog>("Assign Bill", parameters);
        var result = await dialog.Result;
        // The dialog may return either a full `BillAssignmentDto` or just an assignee name. Both
        // are applied and the table order is saved; any other result is ignored.
        if (result is not null && !result.Canceled && result.Data is BillAssignmentDto assignment)
        {
            SetAssignment(assignment);
            await SaveTableOrderAsync();
        }
        else if (result is not null && !result.Canceled && result.Data is string selectedAssignee)
        {
            SetAssignment(BillAssignmentDto.From(selectedAssignee));
            await SaveTableOrderAsync();
        }
    }

    /// <summary>
    /// A blank assignee or role falls back to "Counter Desk", and a blank staff name is stored as
    /// null.
    /// </summary>
    private void SetAssignment(BillAssignmentDto assignment)
    {
        _assignedTo = string.IsNullOrWhiteSpace(assignment.AssignedTo) ? "Counter Desk" : assignment.AssignedTo;
        _assignedRole = string.IsNullOrWhiteSpace(assignment.AssignedRole) ? "Counter Desk" : assignment.AssignedRole;
        _assignedStaffUserId = assignment.AssignedStaffUserId;
        _assignedStaffName = string.IsNullOrWhiteSpace(assignment.AssignedStaffName) ? null : assignment.AssignedStaffName;
    }

    /// <summary>
    /// Display only: the dialog result is never read, so nothing on the bill changes.
    /// </summary>
    private async Task OpenTicketDialogAsync()
    {
        var parameters = new DialogParameters<TicketInfoDialog>
        {
            { dialog => dialog.ServiceMode, _selectedServiceMode },
            { dialog => dialog.Token, CurrentTokenLabel },
            { dialog => dialog.AssignedTo, _assignedTo },
            { dialog => dialog.AssignedRole, _assignedRole },
            { dialog => dialog.AssignedStaffName, _assignedStaffName },
            { dialog => dialog.CustomerName, SelectedCustomerName },
            { dialog => dialog.StartedAt, _orderStartedAt },
            { dialog => dialog.ItemLines, _cart.Count },
            { dialog => dialog.ItemUnits, TotalUnits },
            { dialog => dialog.GrandTotal, GrandTotal }
        };

        await DialogService.ShowAsync<TicketInfoDialog>("Ticket Details", parameters);
    }

    private async Task OpenBillOptionsDialogAsync()
    {
        var parameters = new DialogParameters<BillOptionsDialog>
        {
            { dialog => dialog.QuickBill, _quickBill },
            { dialog => dialog.PrintLater, _printLater },
            { dialog => dialog.Loyalty, _loyalty },
            { dialog => dialog.HasItems, _cart.Any() },
            { dialog => dialog.IsSalesReturn, _isSalesReturn },
            { dialog => dialog.ParkedCount, _parkedBills.Count },
            { dialog => dialog.CanUseOffers, CanOpenOffers }
        };

        var dialog = await DialogService.ShowAsync<BillOptionsDialog>("Bill Options", parameters);
        var result = await dialog.Result;
        // The flags are applied before the chosen action runs, so the action sees the updated
        // quick-bill, print-later and loyalty settings.
        if (result?.Canceled == false && result.Data is BillOptionsDialog.BillOptionsResult options)
        {
            _quickBill = options.QuickBill;
            _printLater = options.PrintLater;
            _loyalty = options.Loyalty;
            await HandleBillOptionActionAsync(options.Action);
        }
    }

    private async Task HandleBillOptionActionAsync(BillOptionsDialog.BillOptionAction action)
    {
        switch (action)
        {
            case BillOptionsDialog.BillOptionAction.Offer:
                await OpenDiscountDialogAsync();
                break;
            case BillOptionsDialog.BillOptionAction.Hold:
                await HoldCurrentBillAsync();
                break;
            case BillOptionsDialog.BillOptionAction.SalesReturn:
                await SetSalesReturnAsync(!_isSalesReturn);
                break;
            case BillOptionsDialog.BillOptionAction.Clear:
                await CancelActiveOrderAsync();
                break;
            case BillOptionsDialog.BillOptionAction.Recall:
                // The parked-bill list opens only when there are parked bills. Otherwise a notice
                // is shown.
                _showParkedBills = _parkedBills.Any();
                if (!_showParkedBills)
                {
                    Snackbar.Add("No parked bills to recall.", Severity.Normal);
                }
                break;
        }
    }

    private string CategoryRowClass(int? categoryId)
    {
        // Returns the CSS class "active" for the selected category, or an empty string.
        return Equals(_selectedCategoryId, categoryId) ? "active" : string.Empty;
    }

    private string ParentCategoryRowClass(int categoryId)
    {
        // A parent row is also marked active when one of its child categories is selected.
        return Equals(_selectedCategoryId, categoryId) || Equals(ActiveParentCategoryId, categoryId)
            ? "active"
            : string.Empty;
    }

    /// <summary>
    /// Drops control characters and Unicode format characters (for example, zero-width characters)
    /// before trimming. A null name becomes an empty string.
    /// </summary>
    private static string DisplayCategoryName(string? value)
    {
        return new string((value ?? string.Empty)
            .Where(character => !char.IsControl(character) &&
                char.GetUnicodeCategory(character) != System.Globalization.UnicodeCategory.Format)
            .ToArray()).Trim();
    }

    private static bool HasVisibleCategoryName(string? value)
    {
        var normalized = DisplayCategoryName(value);
        // A name made only of punctuation or symbols counts as not visible, so at least one letter
        // or digit is required.
        return !string.IsNullOrWhiteSpace(normalized) && normalized.Any(char.IsLetterOrDigit);
    }

    private int CategoryProductCount(int categoryId)
    {
        // Counts products in the category and in every id returned by `CategoryAndChildIds`, not
        // just the category itself.
        var categoryIds = CategoryAndChildIds(categoryId);
        return _allProducts.Count(product => categoryIds.Contains(product.CategoryId));
    }
}
