/*
 * Runs the billing page's order workflow. Cart edits, discounts, table loads, held bills and
 * counter drafts all end in SaveTableOrderAsync or in direct parked-bill and browser-storage
 * calls. Dine-in orders with a table and outlet are saved to the server as table orders. Counter
 * orders are kept in localStorage as a draft and, through SaveActiveCounterBillAsync, on the
 * server as parked bills with a fixed hold reason. Every switch between orders goes through
 * work-session snapshots keyed by ActiveWorkSessionKey, so code that changes outlet, mode, table
 * or parked-bill id alters which session is current. When the user navigates off the billing pages
 * with items in the cart, the bill is preserved first.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace POS.Shared.Components.Pages;

public partial class BillingPage
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. The same options are used
    /// for writing and reading, so drafts round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions DraftJsonOptions = new(JsonSerializerDefaults.Web);

    // OnParametersSet runs only after OnInitializedAsync has finished; the start-up checks already read the
    // table, outlet, mode and return invoice it copies from the address.
    protected override void OnInitialized() => OnParametersSet();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The alert-sound preference needs browser storage, so it is read only once the first
        // render has happened.
        if (firstRender)
        {
            await RestoreAlertSoundPreferenceAsync();
        }

        // The draft and table check runs once, and only after bootstrapping has finished. The flag
        // is set before any await, so renders that happen during those awaits do not repeat it.
        if (_localDraftChecked || !_billingBootstrapped)
        {
            return;
        }

        _localDraftChecked = true;
        // A stored counter draft is restored only into an empty cart while a shift is open.
        if (IsCounterServiceMode && !_cart.Any() && _hasOpenShift)
        {
            await RestoreActiveBillDraftAsync(quiet: true);
        }

        if (_activeMainWorkspace == PosMainWorkspace.Tables && !IsRetailExperience && !_isLoadingPosTables)
        {
            await LoadPosTablesAsync();
        }

        StateHasChanged();
    }

    // Service modes

    private static string NormalizeServiceMode(string? serviceMode)
    {
        // Spaces, hyphens and underscores are removed before matching. For example, "Dine-in"
        // becomes "dinein" and maps to "Dine In", and " take_away " maps to "Takeaway". Null or
        // blank input gives an empty string, and an unknown mode comes back trimmed but otherwise
        // unchanged.
        var value = (serviceMode ?? string.Empty).Trim();
        var key = value.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("_", string.Empty).ToLowerInvariant();
        return key switch
        {
            "" => string.Empty,
            "dinein" or "table" => DineInMode,
            "takeaway" or "takeout" or "parcel" or "pickup" => TakeawayMode,
            "online" or "delivery" => OnlineMode,
            "countersale" or "counter" or "retail" => RetailCounterMode,
            _ => value
        };
    }

    /// <summary>
    /// Counter Sale and any unknown mode share the point-of-sale icon.
    /// </summary>
    private static string ServiceModeIcon(string? serviceMode) => NormalizeServiceMode(serviceMode) switch
    {
        DineInMode => Icons.Material.Filled.TableRestaurant,
        TakeawayMode => Icons.Material.Filled.TakeoutDining,
        OnlineMode => Icons.Material.Filled.DeliveryDining,
        _ => Icons.Material.Filled.PointOfSale
    };

    /// <summary>
    /// A menu with no mode, or with "All" in any casing, matches every selected mode. Otherwise
    /// both sides are normalized, so "delivery" matches "Online".
    /// </summary>
    private static bool ServiceModeMatches(string? menuServiceMode, string? selectedServiceMode)
    {
        var menuMode = NormalizeServiceMode(menuServiceMode);
        return string.IsNullOrWhiteSpace(menuMode)
            || string.Equals(menuMode, "All", StringComparison.OrdinalIgnoreCase)
            || string.Equals(menuMode, NormalizeServiceMode(selectedServiceMode), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A shift can be used for selling only if it is open, belongs to the current user and is not
    /// blocked by policy.
    /// </summary>
    private static bool IsUsableOpenShift(ShiftSummaryDto? shift) =>
        shift is not null && shift.HasOpenShift && shift.IsOwnedByCurrentUser && !shift.IsSalesBlockedByPolicy;

    // Catalogue and cart

    private HashSet<int> CategoryAndChildIds(int categoryId)
    {
        var ids = new HashSet<int> { categoryId };
        var added = true;
        while (added)
        {
            added = false;
            foreach (var category in _allCategories.Where(category => category.ParentCategoryId is { } parentId && ids.Contains(parentId)))
            {
                added |= ids.Add(category.Id);
            }
        }

        return ids;
    }

    private void ApplyCategoryFilter()
    {
        // A selected category that is no longer in the visible category list is dropped, and all
        // products are shown instead.
        if (_selectedCategoryId is { } categoryId && _categories.All(category => category.Id != categoryId))
        {
            _selectedCategoryId = null;
        }

        var categoryIds = _selectedCategoryId is { } selectedId ? CategoryAndChildIds(selectedId) : null;
        // Inactive products are always excluded, and the rest are sorted by name without regard to
        // case.
        _products = _allProducts
            .Where(product => product.IsActive && (categoryIds is null || categoryIds.Contains(product.CategoryId)))
            .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private void SelectCategory(int? categoryId)
    {
        _selectedCategoryId = categoryId;
        ApplyCategoryFilter();
    }

    private async Task OnSearchKeyDownAsync(KeyboardEventArgs args)
    {
        if (args.Key != "Enter" || string.IsNullOrWhiteSpace(_search))
        {
            return;
        }

        var code = _search.Trim();
        // On Enter, an exact product barcode, universal barcode or product code wins first, then
        // an active variant's barcode, and then the only search result if there is exactly one.
        // Taking two results is enough to tell one match from several.
        var exact = SellableProductLookup.FirstOrDefault(product =>
            string.Equals(product.Barcode, code, StringComparison.OrdinalIgnoreCase)
            || string.Equals(product.UniversalBarcode, code, StringComparison.OrdinalIgnoreCase)
            || string.Equals(product.ProductCode, code, StringComparison.OrdinalIgnoreCase));
        ProductVariantDto? variant = null;
        if (exact is null)
        {
            foreach (var candidate in SellableProductLookup)
            {
                variant = candidate.Variants.FirstOrDefault(item => item.IsActive
                    && (string.Equals(item.Barcode, code, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(item.UniversalBarcode, code, StringComparison.OrdinalIgnoreCase)));
                if (variant is not null)
                {
                    exact = candidate;
                    break;
                }
            }
        }

        var matches = FilteredProducts.Take(2).ToList();
        var product = exact ?? (matches.Count == 1 ? matches[0] : null);
        if (product is null)
        {
            Snackbar.Add(matches.Count == 0 ? $"No product matches {code}." : "Several products match. Pick one from the list.", Severity.Info);
            return;
        }

        await AddProductAsync(product, variant);
        _search = string.Empty;
    }

    private async Task AddProductAsync(ProductDto product, ProductVariantDto? variant = null)
    {
        // Stops when EnsureDineInTableSelectedAsync returns false, so nothing is added before that
        // check passes.
        if (!await EnsureDineInTableSelectedAsync())
        {
            return;
        }

        var activeVariants = product.Variants.Where(item => item.IsActive).ToList();
        // A product with exactly one active variant is added as that variant without asking.
        if (variant is null && activeVariants.Count == 1)
        {
            variant = activeVariants[0];
        }

        // Scanning again increases an existing line only when that line is plain: same product and
        // variant, not from a source order, not a return line, and with the default note.
        // Otherwise a new line is started.
        var line = _cart.FirstOrDefault(item =>
            item.ProductId == product.Id
            && item.ProductVariantId == variant?.Id
            && item.SourceOrderId is null
            && item.ReturnMaxQuantity is null
            && IsDefaultLineNote(item.Note));
        if (line is null)
        {
            // The variant's price is used only when it is above 0; otherwise the product price
            // applies.
            _cart.Add(new CartLine
            {
                ProductId = product.Id,
                ProductVariantId = variant?.Id,
                CategoryId = product.CategoryId,
                ProductName = product.Name,
                VariantName = variant?.Name,
                Quantity = 1,
                UnitPrice = variant is { SellingPrice: > 0 } ? variant.SellingPrice : product.SellingPrice,
                HsnCode = product.HsnCode,
                TrackStock = variant?.TrackStock ?? product.TrackStock,
                AvailableStock = variant?.StockQuantity ?? product.StockQuantity,
                TaxRate = ProductTaxRate(product.Id)
            });
        }
        else
        {
            line.Quantity++;
        }

        // The first item added to an empty order creates its token.
        if (string.IsNullOrWhiteSpace(_currentToken))
        {
            await EnsureCurrentTokenAsync();
        }

        // The discount is recomputed before saving because a percent discount depends on the
        // subtotal that just changed.
        NormalizeActiveDiscount();
        await SaveTableOrderAsync();
    }

    private async Task ChangeQuantityAsync(CartLine line, int delta)
    {
        var quantity = line.Quantity + delta;
        // Return lines cannot go above the quantity still returnable. Increases beyond it are
        // refused with a warning, and the line stays unchanged.
        if (line.ReturnMaxQuantity is { } maxQuantity && quantity > maxQuantity)
        {
            Snackbar.Add($"Only {maxQuantity} unit(s) of {CartLineDisplayName(line)} can be returned.", Severity.Warning);
            return;
        }

        // Reducing a line to 0 or below removes the line.
        if (quantity <= 0)
        {
            await RemoveLineAsync(line);
            return;
        }

        line.Quantity = quantity;
        // Any serial numbers beyond the new quantity are dropped, keeping the earliest ones.
        if (line.SerialNumbers.Count > quantity)
        {
            line.SerialNumbers = line.SerialNumbers.Take(quantity).ToList();
        }

        NormalizeActiveDiscount();
        await SaveTableOrderAsync();
    }

    private async Task RemoveLineAsync(CartLine line)
    {
        _cart.Remove(line);
        NormalizeActiveDiscount();
        await SaveTableOrderAsync();
    }

    /// <summary>
    /// Lines are grouped by product, variant and normalized note, and their quantities are summed.
    /// For product 5 with no variant, lines noted "less spicy" and "Less Spicy " share the key
    /// "5::LESS SPICY". A default note becomes an empty third part.
    /// </summary>
    private Dictionary<string, int> BuildKotQuantitySnapshot() => _cart
        .GroupBy(line => $"{line.ProductId}:{line.ProductVariantId}:{(IsDefaultLineNote(line.Note) ? string.Empty : line.Note.Trim().ToUpperInvariant())}")
        .ToDictionary(group => group.Key, group => group.Sum(line => line.Quantity), StringComparer.OrdinalIgnoreCase);

    // Discount

    private async Task OpenDiscountDialogAsync()
    {
        if (!CanOpenOffers)
        {
            Snackbar.Add("Your role cannot apply offers or discounts.", Severity.Warning);
            return;
        }

        if (!_cart.Any())
        {
            Snackbar.Add("Add items before applying an offer.", Severity.Info);
            return;
        }

        var parameters = new DialogParameters<BillDiscountDialog>
        {
            { dialog => dialog.SubTotal, SubTotal },
            { dialog => dialog.OutletId, _selectedOutletId },
            { dialog => dialog.CustomerId, _selectedCustomerId },
            { dialog => dialog.CustomerPhone, _customers.FirstOrDefault(customer => customer.Id == _selectedCustomerId)?.PhoneNumber ?? _pendingCustomer?.PhoneNumber ?? string.Empty },
            { dialog => dialog.Items, _cart.Select(line => new CouponRedemptionItemDto { ProductId = line.ProductId, CategoryId = line.CategoryId, LineSubTotal = line.TaxableAmount }).ToList() },
            { dialog => dialog.CanApplyManual, CanOpenOffers },
            { dialog => dialog.InitialMode, _activeDiscountMode.ToString() },
            { dialog => dialog.InitialValue, _activeDiscountValue },
            { dialog => dialog.InitialCouponCode, _activeCouponCode ?? string.Empty }
        };

        var dialog = await DialogService.ShowAsync<BillDiscountDialog>("Offer", parameters, new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        var result = await dialog.Result;
        // A cancelled dialog or unexpected result data leaves the current discount untouched.
        if (result is null || result.Canceled || result.Data is not BillDiscountSelectionDto selection)
        {
            return;
        }

        // An unrecognized mode name falls back to a fixed amount.
        _activeDiscountMode = Enum.TryParse<DiscountMode>(selection.Mode, true, out var mode) ? mode : DiscountMode.Amount;
        _activeDiscountValue = selection.Value;
        // A coupon code is kept only in coupon mode, and only when it is not blank.
        _activeCouponCode = _activeDiscountMode == DiscountMode.Coupon && !string.IsNullOrWhiteSpace(selection.CouponCode) ? selection.CouponCode.Trim() : null;
        // The dialog's computed amount is kept as-is only for modes other than Amount and Percent.
        // NormalizeActiveDiscount recomputes those two from _activeDiscountValue.
        _discount = selection.DiscountAmount;
        NormalizeActiveDiscount();
        await SaveTableOrderAsync();
    }

    private void NormalizeActiveDiscount()
    {
        // An empty cart clears every discount field, so an old offer cannot apply to the next
        // bill.
        if (!_cart.Any())
        {
            _discount = 0m;
            _activeDiscountValue = 0m;
            _activeDiscountMode = DiscountMode.Amount;
            _activeCouponCode = null;
            return;
        }

        // Amount uses the value floored at 0. Percent clamps the value to 0–100 and rounds to 2
        // decimals with midpoints away from zero, so 10% of 333.33 gives 33.33. Every result is
        // then capped at SubTotal.
        _discount = _activeDiscountMode switch
        {
            DiscountMode.Amount => Math.Max(0m, _activeDiscountValue),
            DiscountMode.Percent => decimal.Round(SubTotal * Math.Clamp(_activeDiscountValue, 0m, 100m) / 100m, 2, MidpointRounding.AwayFromZero),
            _ => Math.Max(0m, _discount)
        };
        _discount = Math.Min(_discount, SubTotal);
    }

    private bool RequiresCouponApproval(DiscountCouponDto? coupon, decimal discount)
    {
        if (coupon is null || discount <= 0)
        {
            return false;
        }

        // Approval is needed when the discount reaches either threshold. For example, a subtotal
        // of 1000 with a 150 discount is 15%, which meets a 15% threshold. The percent check is
        // skipped when the subtotal is 0.
        if (coupon.ApprovalThresholdAmount is > 0 && discount >= coupon.ApprovalThresholdAmount.Value)
        {
            return true;
        }

        return coupon.ApprovalThresholdPercent is > 0
            && SubTotal > 0
            && discount * 100m / SubTotal >= coupon.ApprovalThresholdPercent.Value;
    }

    // Token and bill lifecycle

    private async Task<bool> EnsureCurrentTokenAsync()
    {
        if (!string.IsNullOrWhiteSpace(_currentToken))
        {
            return true;
        }

        // A token cannot be created without an outlet, so callers stop when this returns false.
        if (_selectedOutletId <= 0)
        {
            Snackbar.Add("Select an outlet before starting an order.", Severity.Warning);
            return false;
        }

        // The token is "KOT-", the local time as HHmmss and a random number from 10 to 99. For
        // example, 14:05:09 with 42 gives "KOT-14050942".
        _currentToken = $"KOT-{DateTime.Now:HHmmss}{RandomNumberGenerator.GetInt32(10, 100)}";
        _orderStartedAt = DateTime.Now;
        await Task.CompletedTask;
        return true;
    }

    private Task ResetCurrentBillAsync()
    {
        // Clears every per-bill field but leaves the outlet, service mode, selected table and the
        // other work sessions in place. Online orders are assigned to Delivery by default, and all
        // other orders to Counter Desk.
        _cart.Clear();
        _selectedCustomerId = null;
        _pendingCustomer = null;
        _discount = 0m;
        _activeDiscountMode = DiscountMode.Amount;
        _activeDiscountValue = 0m;
        _activeCouponCode = null;
        _amountPaid = 0m;
        _paymentMethod = PaymentMethod.Cash;
        _paymentReferenceNumber = string.Empty;
        _creditReason = string.Empty;
        _holdReason = string.Empty;
        _splitPayments.Clear();
        SetAssignment(IsOnlineMode ? BillAssignmentDto.From("Delivery", "Delivery") : BillAssignmentDto.From("Counter Desk", "Counter Desk"));
        _isSalesReturn = false;
        _returnInvoiceId = null;
        _returnInvoiceNumber = string.Empty;
        _currentToken = string.Empty;
        _orderStartedAt = DateTime.Now;
        _activeParkedBillId = null;
        _selectedCounterOrderCardId = null;
        CounterBillId = null;
        _quickBill = true;
        _printLater = false;
        _loyalty = false;
        _approvedActionCodes.Clear();
        return Task.CompletedTask;
    }

    private async Task StartBlankCounterOrderAsync(bool showMessage)
    {
        // The current order is snapshotted before the reset, so it can still be switched back to
        // from the work sessions.
        UpsertCurrentWorkSessionSnapshot();
        await ResetCurrentBillAsync();
        await ClearActiveBillDraftAsync();
        _activeMainWorkspace = PosMainWorkspace.Products;
        if (showMessage)
        {
            Snackbar.Add($"New {NormalizeServiceMode(_selectedServiceMode).ToLowerInvariant()} order started.", Severity.Info);
        }
    }

    private async Task CancelActiveOrderAsync()
    {
        // With nothing open there is nothing to release on the server, so only the local bill is
        // reset.
        if (!_cart.Any() && _activeParkedBillId is null && string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            await ResetCurrentBillAsync();
            return;
        }

        // The key is captured first because releasing the parked bill clears _activeParkedBillId,
        // which ActiveWorkSessionKey depends on.
        var key = ActiveWorkSessionKey;
        if (IsDineInMode && !string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            var closed = await TableOrdersApiClient.CloseAsync(_selectedTableCode, _selectedOutletId > 0 ? _selectedOutletId : null);
            // If the table cannot be closed on the server, the bill is left exactly as it was.
            if (!closed.IsSuccess)
            {
                Snackbar.Add(closed.ErrorMessage ?? "Unable to clear the table order.", Severity.Warning);
                return;
            }
        }

        await ReleaseActiveParkedBillAsync();
        _workSessions.Remove(key);
        _sentKotQuantitiesBySessionKey.Remove(key);
        await ResetCurrentBillAsync();
        await ClearActiveBillDraftAsync();
        Snackbar.Add("Bill cleared.", Severity.Info);
    }

    // Table orders

    private async Task LoadTableOrderAsync()
    {
        if (IsRetailExperience || string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            return;
        }

        // While this flag is set, SaveTableOrderAsync returns straight away, so rebuilding the
        // cart does not write a half-loaded order back to the table.
        _isLoadingTableOrder = true;
        try
        {
            var tableCode = _selectedTableCode;
            await ResetCurrentBillAsync();
            _selectedServiceMode = DineInMode;
            var result = await TableOrdersApiClient.GetAsync(tableCode, _selectedOutletId > 0 ? _selectedOutletId : null);
            // On failure the bill stays reset and empty, and _loadedTableOrderCode is not updated.
            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage ?? $"Unable to load table {tableCode}.", Severity.Warning);
                return;
            }

            _loadedTableOrderCode = tableCode;
            if (result.IsSuccess && result.Data is { } order)
            {
                _currentToken = order.Token;
                // The server start time is shown in local time. A missing time becomes the current
                // time.
                _orderStartedAt = order.StartedAt == default ? DateTime.Now : order.StartedAt.ToLocalTime();
                _selectedCustomerId = order.CustomerId;
                _discount = order.Discount;
                _activeDiscountValue = order.Discount;
                _amountPaid = order.AmountPaid;
                _isSalesReturn = order.IsSalesReturn;
                SetAssignment(BillAssignmentDto.From(order.AssignedTo, order.AssignedRole, order.AssignedStaffUserId, order.AssignedStaffName));
                // Category, name and HSN code missing from the server's lines are filled in from
                // the catalogue. Tax rates are zeroed when GST is off, and a missing rate falls
                // back to the product's rate.
                _cart.AddRange(order.Items.Select(item => new CartLine
                {
                    ProductId = item.ProductId,
                    ProductVariantId = item.ProductVariantId,
                    CategoryId = item.CategoryId > 0 ? item.CategoryId : ProductCategoryId(item.ProductId),
                    ProductName = string.IsNullOrWhiteSpace(item.ProductName)
                        ? SellableProductLookup.FirstOrDefault(product => product.Id == item.ProductId)?.Name ?? $"Item {item.ProductId}"
                        : item.ProductName,
                    VariantName = item.VariantName,
                    Quantity = item.Quantity,
                    UnitPrice = item.UnitPrice,
                    HsnCode = string.IsNullOrWhiteSpace(item.HsnCode) ? ProductHsnCode(item.ProductId) : item.HsnCode,
                    Note = string.IsNullOrWhiteSpace(item.Note) ? "Regular" : item.Note,
                    SourceOrderId = item.SourceOrderId,
                    SourceToken = item.SourceToken,
                    Source = item.Source,
                    TaxRate = GstEnabled ? (item.TaxRate > 0 ? item.TaxRate : ProductTaxRate(item.ProductId)) : 0m
                }));
                EnsureCurrentKotBaselineExists();
            }

            // The snapshot is stored even when the table had no order, so the table's session key
            // exists.
            UpsertCurrentWorkSessionSnapshot();
        }
        finally
        {
            _isLoadingTableOrder = false;
        }
    }

    private async Task SaveTableOrderAsync()
    {
        // Called after almost every bill change. Returns without doing anything while
        // LoadTableOrderAsync is rebuilding the cart.
        if (_isLoadingTableOrder)
        {
            return;
        }

        UpsertCurrentWorkSessionSnapshot();
        // Only dine-in with both a table and an outlet is saved as a server table order.
        // Everything else goes to the browser draft, which PersistActiveBillDraftAsync writes only
        // for counter modes.
        if (!IsDineInMode || string.IsNullOrWhiteSpace(_selectedTableCode) || _selectedOutletId <= 0)
        {
            await PersistActiveBillDraftAsync();
            return;
        }

        if (!await EnsureCurrentTokenAsync())
        {
            return;
        }

        var result = await TableOrdersApiClient.SaveAsync(_selectedTableCode, new UpsertTableOrderDto
        {
            CustomerId = _selectedCustomerId,
            AssignedStaffUserId = _assignedStaffUserId,
            AssignedStaffName = _assignedStaffName,
            ServiceMode = DineInMode,
            AssignedTo = _assignedTo,
            AssignedRole = _assignedRole,
            Discount = _discount,
            Tax = TaxTotal,
            AmountPaid = _amountPaid,
            IsSalesReturn = _isSalesReturn,
            Items = _cart.Select(line => new UpsertTableOrderItemDto
            {
                SourceOrderId = line.SourceOrderId,
                SourceToken = line.SourceToken,
                Source = line.Source,
                ProductId = line.ProductId,
                ProductVariantId = line.ProductVariantId,
                Quantity = line.Quantity,
                UnitPrice = line.UnitPrice,
                Note = line.Note
            }).ToList()
        }, _selectedOutletId);

        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? $"Unable to save table {_selectedTableCode}.", Severity.Warning);
            return;
        }

        _loadedTableOrderCode = _selectedTableCode;
        // The server's token is adopted only when none is set locally.
        if (string.IsNullOrWhiteSpace(_currentToken) && !string.IsNullOrWhiteSpace(result.Data?.Token))
        {
            _currentToken = result.Data.Token;
        }
    }

    // Parked bills and active counter drafts

    private async Task LoadParkedBillsAsync()
    {
        if (_selectedOutletId <= 0)
        {
            _parkedBills = [];
            return;
        }

        var result = await ParkedBillsApiClient.GetAllAsync(_selectedOutletId);
        if (!result.IsSuccess)
        {
            _errorMessage ??= result.ErrorMessage;
            return;
        }

        // Only open bills for the selected outlet are kept. Counter drafts are separated from held
        // bills, so the held list shows bills the user parked.
        var openBills = (result.Data ?? [])
            .Where(bill => bill.OutletId == _selectedOutletId && string.Equals(bill.Status, "Open", StringComparison.OrdinalIgnoreCase))
            .ToList();
        _parkedBills = openBills
            .Where(bill => !IsActiveCounterDraft(bill))
            .OrderByDescending(bill => bill.ParkedAt)
            .ToList();

        foreach (var draft in openBills.Where(IsActiveCounterDraft))
        {
            var key = BuildCounterWorkSessionKey(draft.ServiceMode, draft.OutletId, draft.Id);
            // A counter draft becomes a background work session only if its key is not already
            // known and it is not the bill on screen. Sessions already in memory are never
            // overwritten by the server copy.
            if (!_workSessions.ContainsKey(key) && draft.Id != _activeParkedBillId)
            {
                var session = ToWorkSession(draft);
                session.Key = key;
                _workSessions[key] = session;
            }
        }
    }

    /// <summary>
    /// StartedAt is sent in UTC. ToWorkSession converts it back with ToLocalTime.
    /// </summary>
    private UpsertParkedBillDto BuildParkedBillRequest(string holdReason) => new()
    {
        OutletId = _selectedOutletId,
        Token = _currentToken,
        CustomerName = SelectedCustomerName,
        CustomerId = _selectedCustomerId,
        ServiceMode = NormalizeServiceMode(_selectedServiceMode),
        TableCode = _selectedTableCode ?? string.Empty,
        AssignedTo = _assignedTo,
        AssignedStaffUserId = _assignedStaffUserId,
        AssignedStaffName = _assignedStaffName,
        AssignedRole = _assignedRole,
        HoldReason = holdReason,
        PaymentMethod = _paymentMethod,
        Discount = _discount,
        Tax = TaxTotal,
        AmountPaid = _amountPaid,
        IsSalesReturn = _isSalesReturn,
        StartedAt = _orderStartedAt.ToUniversalTime(),
        Items = _cart.Select(line => new UpsertParkedBillItemDto
        {
            SourceOrderId = line.SourceOrderId,
            SourceToken = line.SourceToken,
            Source = line.Source,
            ProductId = line.ProductId,
            ProductVariantId = line.ProductVariantId,
            CategoryId = line.CategoryId,
            ProductName = line.ProductName,
            VariantName = line.VariantName,
            HsnCode = line.HsnCode,
            TaxRate = line.TaxRate,
            Note = line.Note,
            Quantity = line.Quantity,
            UnitPrice = line.UnitPrice
        }).ToList()
    };

    private async Task SaveActiveCounterBillAsync()
    {
        if (!IsCounterServiceMode || !_cart.Any() || _selectedOutletId <= 0 || !await EnsureCurrentTokenAsync())
        {
            return;
        }

        var request = BuildParkedBillRequest(ActiveCounterDraftReason);
        // The existing parked bill is updated when there is one; otherwise a new one is created.
        var result = _activeParkedBillId is { } parkedBillId
            ? await ParkedBillsApiClient.UpdateAsync(parkedBillId, request)
            : await ParkedBillsApiClient.CreateAsync(request);
        if (!result.IsSuccess || result.Data is null)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to keep this counter order on the server.", Severity.Warning);
            return;
        }

        var previousKey = ActiveWorkSessionKey;
        _activeParkedBillId = result.Data.Id;
        _selectedCounterOrderCardId = result.Data.Id;
        // Creating the parked bill gives it an id, and that id changes the counter session key.
        // The old session entry is dropped, and the sent-KOT quantities are moved to the new key,
        // so kitchen tracking continues.
        if (!string.Equals(previousKey, ActiveWorkSessionKey, StringComparison.OrdinalIgnoreCase))
        {
            _workSessions.Remove(previousKey);
            if (_sentKotQuantitiesBySessionKey.Remove(previousKey, out var sent))
            {
                _sentKotQuantitiesBySessionKey[ActiveWorkSessionKey] = sent;
            }
        }

        UpsertCurrentWorkSessionSnapshot();
        await PersistActiveBillDraftAsync();
    }

    private async Task RestoreActiveCounterBillFromServerAsync()
    {
        // Nothing happens when no counter bill is requested, when it is already the active one, or
        // when no outlet is selected.
        if (CounterBillId is not { } counterBillId || _activeParkedBillId == counterBillId || _selectedOutletId <= 0)
        {
            return;
        }

        var result = await ParkedBillsApiClient.GetAllAsync(_selectedOutletId);
        var bill = (result.Data ?? []).FirstOrDefault(item => item.Id == counterBillId);
        // When the requested bill is not among the outlet's open parked bills, the request is
        // cleared, so it is not retried.
        if (bill is null)
        {
            Snackbar.Add("That counter order is no longer open.", Severity.Info);
            CounterBillId = null;
            return;
        }

        var session = ToWorkSession(bill);
        ApplyWorkSession(session);
        // The key is read after ApplyWorkSession because applying the session changes the fields
        // ActiveWorkSessionKey is built from.
        _workSessions[ActiveWorkSessionKey] = session;
        session.Key = ActiveWorkSessionKey;
        _activeMainWorkspace = PosMainWorkspace.Products;
    }

    private async Task ReleaseActiveParkedBillAsync()
    {
        if (_activeParkedBillId is not { } parkedBillId)
        {
            return;
        }

        var result = await ParkedBillsApiClient.DeleteAsync(parkedBillId);
        // Local state is cleared even if the server delete fails. Only the first error is kept in
        // _errorMessage.
        if (!result.IsSuccess)
        {
            _errorMessage ??= result.ErrorMessage;
        }

        _parkedBills.RemoveAll(bill => bill.Id == parkedBillId);
        _activeParkedBillId = null;
        _selectedCounterOrderCardId = null;
        CounterBillId = null;
    }

    private async Task HoldCurrentBillAsync()
    {
        if (!_cart.Any())
        {
            Snackbar.Add("Add items before holding the bill.", Severity.Info);
            return;
        }

        if (!await EnsureCurrentTokenAsync())
        {
            return;
        }

        var request = BuildParkedBillRequest(string.IsNullOrWhiteSpace(_holdReason) ? "Held at counter" : _holdReason.Trim());
        var result = _activeParkedBillId is { } parkedBillId
            ? await ParkedBillsApiClient.UpdateAsync(parkedBillId, request)
            : await ParkedBillsApiClient.CreateAsync(request);
        if (!result.IsSuccess || result.Data is null)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to hold the bill.", Severity.Warning);
            return;
        }

        // The table order is closed only after the bill has been parked successfully, and the
        // close result is not checked.
        if (IsDineInMode && !string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            await TableOrdersApiClient.CloseAsync(_selectedTableCode, _selectedOutletId > 0 ? _selectedOutletId : null);
        }

        // The key and token label are read before the reset wipes the fields they come from.
        var key = ActiveWorkSessionKey;
        var token = CurrentTokenLabel;
        _workSessions.Remove(key);
        _activeParkedBillId = null;
        await ResetCurrentBillAsync();
        await ClearActiveBillDraftAsync();
        // The reset keeps the service mode, so this still reflects the held order's mode, and the
        // table is freed on screen.
        if (IsDineInMode)
        {
            _selectedTableCode = null;
            _loadedTableOrderCode = null;
        }

        await LoadParkedBillsAsync();
        Snackbar.Add($"Bill {token} held. Recall it from held bills.", Severity.Success);
    }

    private async Task RecallParkedBillAsync(ParkedBillDto parkedBill)
    {
        if (!await CanRestoreParkedBillAsync(parkedBill))
        {
            return;
        }

        // The order on screen is captured first, so recalling a held bill does not lose it.
        await CaptureCurrentWorkSessionAsync();
        var result = await ParkedBillsApiClient.RecallAsync(parkedBill.Id);
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to recall the held bill.", Severity.Warning);
            return;
        }

        var session = ToWorkSession(result.Data ?? parkedBill);
        // The recalled session starts with no parked-bill id. For counter modes,
        // SaveActiveCounterBillAsync below therefore creates a new counter draft rather than
        // updating the held record.
        session.ActiveParkedBillId = null;
        ApplyWorkSession(session);
        CounterBillId = null;
        _selectedCounterOrderCardId = null;
        _parkedBills.RemoveAll(bill => bill.Id == parkedBill.Id);
        _showParkedBills = false;
        _activeMainWorkspace = PosMainWorkspace.Products;
        await SaveTableOrderAsync();
        if (IsCounterServiceMode)
        {
            await SaveActiveCounterBillAsync();
        }

        Snackbar.Add($"Bill {CurrentTokenLabel} recalled.", Severity.Success);
    }

    private async Task DeleteParkedBillAsync(ParkedBillDto parkedBill)
    {
        var result = await ParkedBillsApiClient.DeleteAsync(parkedBill.Id);
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to remove the held bill.", Severity.Warning);
            return;
        }

        _parkedBills.RemoveAll(bill => bill.Id == parkedBill.Id);
        Snackbar.Add("Held bill removed.", Severity.Info);
    }

    private PosWorkSession ToWorkSession(ParkedBillDto bill) => new()
    {
        OutletId = bill.OutletId,
        OutletName = _posTableOutlets.FirstOrDefault(outlet => outlet.Id == bill.OutletId)?.Name ?? _selectedOutletName,
        TableCode = string.IsNullOrWhiteSpace(bill.TableCode) ? null : bill.TableCode,
        ServiceMode = NormalizeServiceMode(bill.ServiceMode),
        Token = bill.Token,
        StartedAt = bill.StartedAt == default ? DateTime.Now : bill.StartedAt.ToLocalTime(),
        ActiveParkedBillId = bill.Id,
        CustomerId = bill.CustomerId,
        PaymentMethod = bill.PaymentMethod,
        HoldReason = IsActiveCounterDraft(bill) ? string.Empty : bill.HoldReason,
        Discount = bill.Discount,
        ActiveDiscountValue = bill.Discount,
        AmountPaid = bill.AmountPaid,
        AssignedTo = bill.AssignedTo,
        AssignedRole = bill.AssignedRole,
        AssignedStaffUserId = bill.AssignedStaffUserId,
        AssignedStaffName = bill.AssignedStaffName,
        IsSalesReturn = bill.IsSalesReturn,
        Items = bill.Items.Select(item => new CartLine
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            CategoryId = item.CategoryId,
            ProductName = item.ProductName,
            VariantName = item.VariantName,
            Quantity = item.Quantity,
            UnitPrice = item.UnitPrice,
            HsnCode = item.HsnCode,
            Note = string.IsNullOrWhiteSpace(item.Note) ? "Regular" : item.Note,
            SourceOrderId = item.SourceOrderId,
            SourceToken = item.SourceToken,
            Source = item.Source,
            TaxRate = GstEnabled ? item.TaxRate : 0m
        }).ToList(),
        UpdatedAt = bill.ParkedAt == default ? DateTime.Now : bill.ParkedAt.ToLocalTime()
    };

    // Local draft in the browser

    private string ActiveBillDraftKey => $"{ActiveBillDraftKeyPrefix}:{_selectedOutletId}:{NormalizeServiceMode(_selectedServiceMode).Replace(" ", string.Empty)}";

    private async Task PersistActiveBillDraftAsync()
    {
        // Only counter modes with a selected outlet keep a browser draft. An empty cart removes
        // the draft instead of saving one.
        if (!IsCounterServiceMode || _selectedOutletId <= 0)
        {
            return;
        }

        if (!_cart.Any())
        {
            await ClearActiveBillDraftAsync();
            return;
        }

        var draft = new ActiveBillDraft
        {
            Token = _currentToken,
            ServiceMode = NormalizeServiceMode(_selectedServiceMode),
            AssignedTo = _assignedTo,
            AssignedRole = _assignedRole,
            OutletId = _selectedOutletId,
            ActiveParkedBillId = _activeParkedBillId,
            SelectedCustomerId = _selectedCustomerId,
            PendingCustomer = ClonePendingCustomer(_pendingCustomer),
            AssignedStaffUserId = _assignedStaffUserId,
            AssignedStaffName = _assignedStaffName,
            StartedAt = _orderStartedAt,
            Discount = _discount,
            ActiveDiscountMode = _activeDiscountMode,
            ActiveDiscountValue = _activeDiscountValue,
            ActiveCouponCode = _activeCouponCode,
            PaymentMethod = _paymentMethod,
            QuickBill = _quickBill,
            AmountPaid = _amountPaid,
            PaymentReferenceNumber = _paymentReferenceNumber,
            CreditReason = _creditReason,
            HoldReason = _holdReason,
            IsSalesReturn = _isSalesReturn,
            ReturnInvoiceId = _returnInvoiceId,
            ReturnInvoiceNumber = _returnInvoiceNumber,
            SplitPayments = _splitPayments.Select(CloneInvoicePayment).ToList(),
            PrintLater = _printLater,
            Loyalty = _loyalty,
            Items = _cart.Select(line => new ActiveBillDraftItem
            {
                ProductId = line.ProductId,
                ProductVariantId = line.ProductVariantId,
                CategoryId = line.CategoryId,
                VariantName = line.VariantName,
                Quantity = line.Quantity,
                ReturnMaxQuantity = line.ReturnMaxQuantity,
                UnitPrice = line.UnitPrice,
                AvailableStock = line.AvailableStock,
                SourceOrderId = line.SourceOrderId,
                TaxRate = line.TaxRate,
                ProductName = line.ProductName,
                HsnCode = line.HsnCode,
                TrackStock = line.TrackStock,
                Note = line.Note,
                SourceToken = line.SourceToken,
                Source = line.Source
            }).ToList()
        };

        // Failures while writing to browser storage are swallowed, so saving the bill never stops
        // on them.
        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", ActiveBillDraftKey, JsonSerializer.Serialize(draft, DraftJsonOptions));
        }
        catch
        {
            // The bill stays in memory when browser storage is unavailable.
        }
    }

    private async Task RestoreActiveBillDraftAsync(bool quiet)
    {
        if (!IsCounterServiceMode || _selectedOutletId <= 0)
        {
            return;
        }

        ActiveBillDraft? draft;
        try
        {
            var json = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", ActiveBillDraftKey);
            draft = string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<ActiveBillDraft>(json, DraftJsonOptions);
        }
        catch
        {
            draft = null;
        }

        // A stored draft is ignored when it is for another outlet, another service mode, or has no
        // items.
        if (draft is null || draft.OutletId != _selectedOutletId || draft.Items.Count == 0
            || !string.Equals(NormalizeServiceMode(draft.ServiceMode), NormalizeServiceMode(_selectedServiceMode), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _cart.Clear();
        _cart.AddRange(draft.Items.Select(item => new CartLine
        {
            ProductId = item.ProductId,
            ProductVariantId = item.ProductVariantId,
            CategoryId = item.CategoryId,
            ProductName = item.ProductName,
            VariantName = item.VariantName,
            Quantity = item.Quantity,
            ReturnMaxQuantity = item.ReturnMaxQuantity,
            UnitPrice = item.UnitPrice,
            HsnCode = item.HsnCode,
            TrackStock = item.TrackStock,
            AvailableStock = item.AvailableStock,
            Note = item.Note,
            SourceOrderId = item.SourceOrderId,
            SourceToken = item.SourceToken,
            Source = item.Source,
            TaxRate = item.TaxRate
        }));
        _currentToken = draft.Token;
        // The draft's start time is used as stored, with no time-zone conversion.
        _orderStartedAt = draft.StartedAt == default ? DateTime.Now : draft.StartedAt;
        _activeParkedBillId = draft.ActiveParkedBillId;
        _selectedCounterOrderCardId = draft.ActiveParkedBillId;
        _selectedCustomerId = draft.SelectedCustomerId;
        _pendingCustomer = ClonePendingCustomer(draft.PendingCustomer);
        SetAssignment(BillAssignmentDto.From(draft.AssignedTo, draft.AssignedRole, draft.AssignedStaffUserId, draft.AssignedStaffName));
        _discount = draft.Discount;
        _activeDiscountMode = draft.ActiveDiscountMode;
        _activeDiscountValue = draft.ActiveDiscountValue;
        _activeCouponCode = draft.ActiveCouponCode;
        _paymentMethod = draft.PaymentMethod;
        _quickBill = draft.QuickBill;
        _amountPaid = draft.AmountPaid;
        _paymentReferenceNumber = draft.PaymentReferenceNumber ?? string.Empty;
        _creditReason = draft.CreditReason ?? string.Empty;
        _holdReason = draft.HoldReason ?? string.Empty;
        _isSalesReturn = draft.IsSalesReturn;
        _returnInvoiceId = draft.ReturnInvoiceId;
        _returnInvoiceNumber = draft.ReturnInvoiceNumber ?? string.Empty;
        _splitPayments.Clear();
        _splitPayments.AddRange(draft.SplitPayments.Select(CloneInvoicePayment));
        _printLater = draft.PrintLater;
        _loyalty = draft.Loyalty;
        // The discount is recomputed against the restored cart, then the restored order is filed
        // as a work session.
        NormalizeActiveDiscount();
        UpsertCurrentWorkSessionSnapshot();
        _activeMainWorkspace = PosMainWorkspace.Products;
        if (!quiet)
        {
            Snackbar.Add($"Unsaved {NormalizeServiceMode(_selectedServiceMode)} bill restored.", Severity.Info);
        }
    }

    private async Task ClearActiveBillDraftAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.removeItem", ActiveBillDraftKey);
        }
        catch
        {
            // Nothing to clear when browser storage is unavailable.
        }
    }

    private async Task PersistActiveCounterServiceModeAsync()
    {
        // Only counter modes are remembered as the last counter mode.
        if (!IsCounterServiceModeName(_selectedServiceMode))
        {
            return;
        }

        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", ActiveCounterServiceModeKey, NormalizeServiceMode(_selectedServiceMode));
        }
        catch
        {
            // The service mode is still kept for this page.
        }
    }

    // Navigation protection

    private async ValueTask OnLocationChangingAsync(LocationChangingContext context)
    {
        // Does nothing while a bill is already being preserved, or when the cart is empty.
        if (_isAutoParkingForNavigation || !_cart.Any())
        {
            return;
        }

        // Moving between billing and retail-pos pages keeps the bill on screen, so nothing is
        // preserved.
        var target = NavigationManager.ToBaseRelativePath(NavigationManager.ToAbsoluteUri(context.TargetLocation).ToString());
        if (target.StartsWith("billing", StringComparison.OrdinalIgnoreCase)
            || target.StartsWith("retail-pos", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // The flag stops this handler and ProtectActiveCounterBillAsync from preserving the bill
        // again while it is already being preserved. The finally block clears the flag even if
        // preserving fails.
        _isAutoParkingForNavigation = true;
        try
        {
            await PreserveCurrentBillBeforeNavigationAsync();
        }
        finally
        {
            _isAutoParkingForNavigation = false;
        }
    }

    /// <summary>
    /// Does nothing while navigation is already preserving the bill. Otherwise it runs the
    /// preservation through InvokeAsync, so it executes on the component's dispatcher.
    /// </summary>
    private async Task ProtectActiveCounterBillAsync()
    {
        if (_isAutoParkingForNavigation)
        {
            return;
        }

        await InvokeAsync(PreserveCurrentBillBeforeNavigationAsync);
    }
}
