/*
 * Manages the billing page's table-outlet picker and loads the product catalogue for the chosen
 * outlet. EnsurePosTableOutletsAsync fetches the active outlets, narrows them to a staff user's
 * assigned outlets, reads a remembered default outlet from browser localStorage, and then selects
 * the default or the only outlet. Choosing an outlet clears the table search and filter, then
 * reloads tables and products together. Opening a table switches the page to dine-in and either
 * restores a cached work session or loads the table's order. Every API failure message goes into
 * _errorMessage, which keeps only the first one.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage : ComponentBase, IDisposable
{
    private async Task EnsurePosTableOutletsAsync()
    {
        // Once the list holds any outlet, later calls return at once, and the loading flag stops
        // an overlapping call from fetching a second time.
        if (_posTableOutlets.Count > 0 || _isLoadingPosTableOutlets)
        {
            return;
        }

        // The flag is reset in the finally block, so an early return or an exception cannot leave
        // it set.
        _isLoadingPosTableOutlets = true;

        try
        {
            var result = await OwnerAdminApiClient.GetOutletsAsync();
            _errorMessage ??= result.ErrorMessage;

            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to load table outlets.", Severity.Warning);
                return;
            }

            // A null payload is treated as an empty list, and inactive outlets are dropped.
            var filteredOutlets = (result.Data ?? []).Where(outlet => outlet.IsActive).ToList();

            // STRICT OUTLET ISOLATION: If staff user has assigned outlets, show ONLY those outlets
            if (_currentUser?.StaffUserId > 0 && _currentUser.OutletIds.Count > 0)
            {
                // This narrowing applies only to a staff user with at least one assigned outlet;
                // for example, assigned ids {2, 5} against active outlets 1, 2 and 3 leave only
                // outlet 2.
                HashSet<int> allowedOutletIds = [.. _currentUser.OutletIds];
                filteredOutlets = [.. filteredOutlets.Where(outlet => allowedOutletIds.Contains(outlet.Id))];
            }

            // Outlets are sorted by name, ignoring case, and mapped to the lighter option type the
            // picker cards use.
            _posTableOutlets = filteredOutlets
                .OrderBy(outlet => outlet.Name, StringComparer.OrdinalIgnoreCase)
                .Select(outlet => new PosTableOutletOption
                {
                    Id = outlet.Id,
                    Name = outlet.Name,
                    Code = outlet.Code,
                    TableCount = outlet.TableCount
                })
                .ToList();
            // The default is read after the list is built, so the checks below can compare it with
            // the outlets the user may actually see.
            await LoadDefaultPosTableOutletAsync();

            // A selection that is no longer in the filtered list is cleared, so the auto-selection
            // below can replace it.
            if (_selectedOutletId > 0 && _posTableOutlets.All(outlet => outlet.Id != _selectedOutletId))
            {
                _selectedOutletId = 0;
                _selectedOutletName = string.Empty;
            }

            // The remembered default wins if it is still visible; otherwise a lone outlet is
            // picked. With two or more outlets and no usable default, nothing is selected. Neither
            // path loads tables or products.
            if (_selectedOutletId <= 0 && _defaultPosTableOutletId is int defaultOutletId && _posTableOutlets.Any(outlet => outlet.Id == defaultOutletId))
            {
                SelectPosTableOutletInMemory(defaultOutletId);
            }
            else if (_selectedOutletId <= 0 && _posTableOutlets.Count == 1)
            {
                SelectPosTableOutletInMemory(_posTableOutlets[0].Id);
            }
        }
        finally
        {
            _isLoadingPosTableOutlets = false;
        }
    }

    private async Task LoadDefaultPosTableOutletAsync()
    {
        // The value is read from storage only while no default is known, so a missing or invalid
        // stored value causes a fresh read on the next call.
        if (_defaultPosTableOutletId is not null)
        {
            return;
        }

        try
        {
            var value = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", PosTableDefaultOutletKey);
            // TryParse rejects null and non-numeric text, and zero or negative ids are ignored.
            if (int.TryParse(value, out var outletId) && outletId > 0)
            {
                _defaultPosTableOutletId = outletId;
            }
        }
        catch
        {
            // Any interop failure is treated the same as having no stored default.
            _defaultPosTableOutletId = null;
        }
    }

    private void SelectPosTableOutletInMemory(int outletId)
    {
        // An id that is not in the loaded list changes nothing.
        var outlet = _posTableOutlets.FirstOrDefault(item => item.Id == outletId);
        if (outlet is null)
        {
            return;
        }

        _selectedOutletId = outlet.Id;
        _selectedOutletName = outlet.Name;
        WorkspaceIdentity.SetOutlet(outlet.Name);
    }

    private async Task SelectPosTableOutletAsync(int outletId)
    {
        if (outletId <= 0)
        {
            return;
        }

        // This id makes PosTableOutletCardClass add "is-loading" to that card, and the finally
        // block clears it even if a load throws.
        _selectingPosTableOutletId = outletId;

        try
        {
            SelectPosTableOutletInMemory(outletId);

            _posTableSearch = string.Empty;
            _posTableStatusFilter = null;

            // Tables and products load at the same time, and the method waits for both.
            await Task.WhenAll(LoadPosTablesAsync(), LoadProductsAsync());
        }
        finally
        {
            _selectingPosTableOutletId = null;
        }
    }

    private async Task SetDefaultPosTableOutletAsync(int outletId)
    {
        if (outletId <= 0)
        {
            return;
        }

        // The in-memory default is set before the storage write, so it still holds for this
        // session if the write fails.
        _defaultPosTableOutletId = outletId;

        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", PosTableDefaultOutletKey, outletId.ToString());
        }
        catch
        {
            Snackbar.Add("Default outlet saved for this session. Browser storage is unavailable.", Severity.Info);
        }

        if (_selectedOutletId != outletId)
        {
            // The outlet is reloaded only when it differs from the current selection.
            await SelectPosTableOutletAsync(outletId);
        }

        Snackbar.Add("Default table outlet saved.", Severity.Success);
    }

    private string PosTableOutletCardClass(PosTableOutletOption outlet)
    {
        var classes = new List<string>();

        if (outlet.Id == _selectedOutletId)
        {
            classes.Add("selected");
        }

        if (outlet.Id == _defaultPosTableOutletId)
        {
            classes.Add("is-default");
        }

        if (outlet.Id == _selectingPosTableOutletId)
        {
            classes.Add("is-loading");
        }

        // For example, an outlet that is both selected and default gives "pos-table-outlet-card
        // selected is-default".
        return "pos-table-outlet-card" + (classes.Count == 0 ? string.Empty : " " + string.Join(" ", classes));
    }

    private async Task OpenEmbeddedTableAsync(DiningTableDto table)
    {
        // Clicks are ignored while a table order is still loading.
        if (_isLoadingTableOrder)
        {
            return;
        }

        // The current work is captured before any mode or table state changes, so the snapshot
        // belongs to the previous bill and not to this table.
        await CaptureCurrentWorkSessionAsync();
        ServiceMode = DineInMode;
        CounterBillId = null;
        _selectedServiceMode = DineInMode;
        _selectedTableCode = table.Code;
        // The table's own outlet replaces the current selection, and a zero OutletId keeps the
        // current one.
        if (table.OutletId > 0)
        {
            _selectedOutletId = table.OutletId;
        }

        await ReplaceBillingModeInAddressAsync(DineInMode);
        // The key combines mode, table code and outlet, so tables with the same code in different
        // outlets keep separate sessions.
        var cachedSessionKey = BuildWorkSessionKey(DineInMode, table.Code, _selectedOutletId);
        if (RestoreWorkSession(cachedSessionKey))
        {
            // Mode and counter bill are set again after the restore, then products load and the
            // snapshot is refreshed.
            ServiceMode = DineInMode;
            CounterBillId = null;
            await LoadProductsAsync();
            UpsertCurrentWorkSessionSnapshot();
        }
        else
        {
            await LoadTableOrderAsync();
        }
        _activeMainWorkspace = PosMainWorkspace.Products;
        Snackbar.Add($"Table {table.Code} opened in POS.", Severity.Success);
    }

    private void SetPosTableStatusFilter(DiningTableStatus? status)
    {
        _posTableStatusFilter = status;
        // The page index goes back to the first page because the filtered list may have fewer
        // pages.
        _posTablePage = 0;
    }

    private void GoToPosTablePage(int delta)
    {
        // The page is clamped to the valid range; for example, with 3 pages, page 2 plus 1 stays
        // 2, and page 0 minus 1 stays 0.
        var nextPage = _posTablePage + delta;
        if (nextPage < 0)
        {
            nextPage = 0;
        }

        var lastPageIndex = PosTableTotalPages - 1;
        if (nextPage > lastPageIndex)
        {
            nextPage = lastPageIndex;
        }

        _posTablePage = nextPage;
    }

    private int PosTableCount(DiningTableStatus? status)
    {
        // A null status counts every table, which is the count for the "all" filter.
        return status is null
            ? _posTables.Count
            : _posTables.Count(table => table.Status == status.Value);
    }

    private string PosTableFilterClass(DiningTableStatus? status)
    {
        return "pos-table-filter " + (_posTableStatusFilter == status ? "active" : string.Empty);
    }

    private static string EmbeddedTableStatusText(DiningTableStatus status)
    {
        // Any status not listed here falls back to its enum name.
        return status switch
        {
            DiningTableStatus.Blank => "Available",
            DiningTableStatus.Running => "Running",
            DiningTableStatus.RunningKot => "KOT",
            DiningTableStatus.Printed => "Printed",
            DiningTableStatus.Paid => "Paid",
            _ => status.ToString()
        };
    }

    private string EmbeddedTableClass(DiningTableDto table)
    {
        var selected = string.Equals(_selectedTableCode, table.Code, StringComparison.OrdinalIgnoreCase) ? " selected" : string.Empty;
        var qrOrder = table.HasQrOrder ? " qr-order" : string.Empty;
        // The status becomes a lowercase class, so RunningKot gives "runningkot". Selection is
        // matched on table code, ignoring case.
        return $"pos-table-card {table.Status.ToString().ToLowerInvariant()}{selected}{qrOrder}";
    }

    private void OpenKitchenDisplay()
    {
        NavigationManager.NavigateTo("/kitchen-display");
    }

    private async Task LoadApprovalRulesAsync()
    {
        var result = await OwnerAdminApiClient.GetApprovalRulesAsync();
        _errorMessage ??= result.ErrorMessage;
        // Missing data becomes an empty rule list, so callers can still iterate it.
        _approvalRules = result.Data ?? [];
    }

    private async Task LoadCreditPolicyAsync()
    {
        var result = await OwnerAdminApiClient.GetCreditPolicySettingsAsync();
        _errorMessage ??= result.ErrorMessage;
        // Missing data falls back to a default settings object rather than null.
        _creditPolicy = result.Data ?? new CreditPolicySettingsDto();
    }

    private async Task LoadDiscountCouponsAsync()
    {
        // With no outlet selected, both coupon lists are cleared and no API call is made.
        if (_selectedOutletId <= 0)
        {
            _discountCoupons = [];
            _knownDiscountCoupons = [];
            return;
        }

        var result = await OwnerAdminApiClient.GetDiscountCouponsAsync(true, _selectedOutletId);
        _errorMessage ??= result.ErrorMessage;
        _discountCoupons = result.Data ?? [];
        // A second request without an outlet fills the known-coupon list. If it returns no data,
        // the outlet's own coupons are used instead.
        var allKnownResult = await OwnerAdminApiClient.GetDiscountCouponsAsync(true);
        _errorMessage ??= allKnownResult.ErrorMessage;
        _knownDiscountCoupons = allKnownResult.Data ?? _discountCoupons;
    }

    private async Task LoadProductsAsync()
    {
        _isLoadingProducts = true;

        try
        {
            // Parked bills load whenever an outlet is selected, even if the operation context
            // later blocks POS use.
            var canUsePos = await LoadOperationContextAsync();
            if (_selectedOutletId > 0)
            {
                await LoadParkedBillsAsync();
            }

            if (!canUsePos)
            {
                _allProducts = [];
                _quickProducts = [];
                _products = [];
                _categories = [];
                return;
            }

            // An outlet id of zero or less is sent as null, so the product query is not limited to
            // an outlet.
            var result = await ProductsApiClient.GetAllAsync(outletId: _selectedOutletId <= 0 ? null : _selectedOutletId);
            _errorMessage ??= result.ErrorMessage;
            var products = result.Data ?? [];
            // Quick items are built before the retail/menu split, so they survive a menu with no
            // assignments. Products with the same name are ordered by barcode.
            _quickProducts = products
                .Where(product => product.IsActive && product.IsQuickItem)
                .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                .ThenBy(product => product.Barcode, StringComparer.OrdinalIgnoreCase)
                .ToList();
            await LoadDiscountCouponsAsync();

            if (IsRetailExperience)
            {
                _setupMessage = null;
                // In retail mode every active product is shown, with no menu filtering.
                _allProducts = products.Where(product => product.IsActive).ToList();
                var retailCategoryIds = _allProducts.Select(product => product.CategoryId).ToHashSet();

                // The loop walks a copy of the set, because AddCategoryAndParents adds to the set
                // during the loop.
                foreach (var categoryId in retailCategoryIds.ToList())
                {
                    AddCategoryAndParents(categoryId, retailCategoryIds);
                }

                _categories = _allCategories
                    .Where(category => retailCategoryIds.Contains(category.Id))
                    .ToList();

                ApplyCategoryFilter();
                await RestoreActiveCounterBillFromServerAsync();
                return;
            }

            HashSet<int> productIds = [];
            HashSet<int> categoryIds = [];
            // The menu list is used when it has entries; otherwise the single active menu id is
            // used if it is positive, else there are no menus. Each distinct menu is fetched one
            // after another.
            List<int> activeMenuIds = _activeMenuIds.Count > 0
                ? _activeMenuIds
                : _activeMenuId > 0 ? [_activeMenuId] : [];

            foreach (var menuId in activeMenuIds.Distinct())
            {
                var assignmentsResult = await OwnerAdminApiClient.GetMenuAssignmentsAsync(menuId);
                _errorMessage ??= assignmentsResult.ErrorMessage;
                var assignments = assignmentsResult.Data ?? new MenuAssignmentsDto();

                foreach (var product in assignments.Products.Select(product => product.ProductId))
                {
                    productIds.Add(product);
                }

                foreach (var category in assignments.Categories.Select(category => category.CategoryId))
                {
                    categoryIds.Add(category);
                }
            }

            if (productIds.Count == 0 && categoryIds.Count == 0)
            {
                // The setup hint appears only when there are also no quick items to sell.
                _setupMessage = _quickProducts.Count == 0
                    ? $"The active {_selectedServiceMode} menu has no categories or products assigned. Open Owner Admin > Menus and save menu assignments."
                    : null;
                _allProducts = [];
                _products = [];
                _categories = [];
                return;
            }

            _setupMessage = null;
            // A product is included if it is assigned directly or its category is assigned.
            _allProducts = products
                .Where(product => productIds.Contains(product.Id) || categoryIds.Contains(product.CategoryId))
                .ToList();

            HashSet<int> visibleCategoryIds = new(categoryIds);
            foreach (var product in _allProducts)
            {
                AddCategoryAndParents(product.CategoryId, visibleCategoryIds);
            }

            // Assigned categories that have no products are still shown, together with their
            // ancestors.
            foreach (var categoryId in categoryIds.ToList())
            {
                AddCategoryAndParents(categoryId, visibleCategoryIds);
            }

            _categories = _allCategories
                .Where(category => visibleCategoryIds.Contains(category.Id))
                .ToList();

            ApplyCategoryFilter();
            await RestoreActiveCounterBillFromServerAsync();
        }
        finally
        {
            _isLoadingProducts = false;
        }
    }

    private void AddCategoryAndParents(int categoryId, HashSet<int> target)
    {
        // The loop walks up the parent chain. For example, category 7 with parent 3, whose parent
        // is null, adds 7 and then 3. An id missing from _allCategories adds nothing.
        var category = _allCategories.FirstOrDefault(item => item.Id == categoryId);
        while (category is not null)
        {
            target.Add(category.Id);
            category = category.ParentCategoryId is null
                ? null
                : _allCategories.FirstOrDefault(item => item.Id == category.ParentCategoryId.Value);
        }
    }
}
