/*
 * Drives the billing screen that serves both the food POS and the retail POS routes.
 * Initialization registers navigation and active-bill protection hooks, then loads the workspace
 * experience, tax profile and user. It redirects when the current experience is disabled or the
 * role lacks "pos.open". Otherwise it loads reference data, products, any restored counter bill,
 * recent invoices, return prefill, parked bills and the table order in that order. In food mode a
 * ten-second timer polls digital orders, compares them against the previous poll's keys and drives
 * a browser alert loop. Opening table views first preserves the current cart as a table order or
 * counter bill.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/billing")]
[Route("/retail-pos")]
public partial class BillingPage : IDisposable
{
    /// <summary>
    /// Re-evaluated on every access. A blank search returns every product. Otherwise a product
    /// matches if the text appears, ignoring case, in its name, either barcode or product code, or
    /// in either barcode of an active variant; inactive variants never make a product match.
    /// </summary>
    private IEnumerable<ProductDto> FilteredProducts => ProductSearchSource
        .Where(product => string.IsNullOrWhiteSpace(_search)
            || product.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || product.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || product.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || product.ProductCode.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || product.Variants.Any(variant => variant.IsActive
                && (variant.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase)
                    || variant.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase))));

    /// <summary>
    /// Top-level categories are those with no parent, sorted by name.
    /// </summary>
    private IEnumerable<CategoryDto> ParentCategories => _categories
        .Where(category => category.ParentCategoryId == null)
        .OrderBy(category => category.Name);

    private IEnumerable<CategoryDto> SubCategories(int parentId) => _categories
        .Where(category => category.ParentCategoryId == parentId)
        .OrderBy(category => category.Name);

    /// <summary>
    /// Resolves the parent to highlight: the selected id itself when it is a parent, otherwise the
    /// selected category's parent id. For example, selecting subcategory 7 under parent 3 yields 3.
    /// It yields null when nothing is selected or the id is not in the loaded categories.
    /// </summary>
    private int? ActiveParentCategoryId
    {
        get
        {
            if (_selectedCategoryId == null)
            {
                return null;
            }

            var isParent = ParentCategories.Any(category => category.Id == _selectedCategoryId.Value);
            if (isParent)
            {
                return _selectedCategoryId.Value;
            }

            var selected = _categories.FirstOrDefault(category => category.Id == _selectedCategoryId.Value);
            return selected?.ParentCategoryId;
        }
    }

    /// <summary>
    /// Empty when no parent is active, so the subcategory strip renders nothing.
    /// </summary>
    private List<CategoryDto> ActiveParentSubCategories => ActiveParentCategoryId is { } parentId
        ? SubCategories(parentId).ToList()
        : [];

    /// <summary>
    /// Subcategories of the active parent, keeping only those whose names pass
    /// HasVisibleCategoryName.
    /// </summary>
    private List<CategoryDto> VisibleActiveSubCategories => ActiveParentSubCategories
        .Where(category => HasVisibleCategoryName(category.Name))
        .ToList();

    [Parameter]
    [SupplyParameterFromQuery(Name = "table")]
    public string? TableCode { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "mode")]
    public string? ServiceMode { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "outletId")]
    public int? OutletId { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "returnInvoiceId")]
    public int? ReturnInvoiceId { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "counterBillId")]
    public Guid? CounterBillId { get; set; }

    /// <summary>
    /// Query values only overwrite the selection when present and valid. A missing table code, a
    /// non-positive outlet or return id, or a mode that normalizes to blank leaves the earlier
    /// selection in place rather than clearing it.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!string.IsNullOrWhiteSpace(TableCode))
        {
            _selectedTableCode = TableCode.Trim();
        }

        if (OutletId is > 0)
        {
            _selectedOutletId = OutletId.Value;
        }

        var normalizedServiceMode = NormalizeServiceMode(ServiceMode);
        if (!string.IsNullOrWhiteSpace(normalizedServiceMode))
        {
            _selectedServiceMode = normalizedServiceMode;
        }

        if (ReturnInvoiceId is > 0)
        {
            _returnInvoiceId = ReturnInvoiceId.Value;
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Both hooks are registered before the first await, so they are active while the rest of
        // the page is still loading.
        _locationChangingRegistration = NavigationManager.RegisterLocationChangingHandler(OnLocationChangingAsync);
        _activeBillProtectionRegistration = ActiveBillProtectionService.Register(ProtectActiveCounterBillAsync);
        await CurrencyDisplay.LoadAsync();

        var workspaceExperience = await WorkspaceApiClient.GetExperienceAsync();
        // When the experience call returns no data, both food and retail POS are treated as
        // enabled.
        _workspaceExperience = workspaceExperience.Data ?? new WorkspaceExperienceDto
        {
            CanUseFoodPos = true,
            CanUseRetailPos = true
        };
        // Retail always runs in counter mode on the products workspace, overriding any mode from
        // the query string.
        if (IsRetailExperience)
        {
            _selectedServiceMode = RetailCounterMode;
            ServiceMode = RetailCounterMode;
            _activeMainWorkspace = PosMainWorkspace.Products;
        }

        var taxProfileResult = await OwnerAdminApiClient.GetClientTaxProfileAsync();
        _taxProfile = taxProfileResult.Data ?? new ClientTaxProfileDto();
        WorkspaceIdentity.SetClient(_taxProfile);
        _currentUser = await AuthService.GetCurrentUserAsync();
        // Gate on the experience this page is currently showing; the permission check below runs
        // only after this passes.
        if (!(IsRetailExperience ? _workspaceExperience.CanUseRetailPos : _workspaceExperience.CanUseFoodPos))
        {
            // Example: on the retail page with only food enabled the fallback is "/billing"; with
            // neither enabled it is null and the user goes to the dashboard.
            var fallbackRoute = IsRetailExperience && _workspaceExperience.CanUseFoodPos
                ? "/billing"
                : !IsRetailExperience && _workspaceExperience.CanUseRetailPos
                    ? "/retail-pos"
                    : null;
            if (fallbackRoute != null)
            {
                Snackbar.Add($"Opening the {(_workspaceExperience.CanUseRetailPos && fallbackRoute == "/retail-pos" ? "Retail" : "Food")} POS enabled for this business.", Severity.Info);
                // Replaces the history entry so Back does not return to a page the user cannot
                // use.
                NavigationManager.NavigateTo(fallbackRoute, false, true);
                return;
            }

            Snackbar.Add("No POS experience is enabled for this business. Ask the Owner Admin to review the business profile and modules.", Severity.Warning);
            NavigationManager.NavigateTo("/dashboard", false, true);
            return;
        }

        if (!HasPermission("pos.open"))
        {
            Snackbar.Add("Your role cannot open POS.", Severity.Warning);
            NavigationManager.NavigateTo("/dashboard", false, true);
            return;
        }
        // Recent invoices are neither shown nor loaded on phones.
        _showRecentInvoices = !AppShellProfile.IsPhone;

        // The three requests start before any await so they run concurrently; the awaits after
        // WhenAll only read completed results.
        var categoriesTask = CategoriesApiClient.GetAllAsync();
        var customersTask = CustomersApiClient.GetAllAsync();
        var staffUsersTask = OwnerAdminApiClient.GetStaffUsersAsync();
        await Task.WhenAll(categoriesTask, customersTask, staffUsersTask);

        var categoriesResult = await categoriesTask;
        var customersResult = await customersTask;
        var staffUsersResult = await staffUsersTask;
        // Only one error is surfaced, with the categories error taking priority over customers,
        // then staff.
        _errorMessage = categoriesResult.ErrorMessage ?? customersResult.ErrorMessage ?? staffUsersResult.ErrorMessage;
        _allCategories = categoriesResult.Data ?? [];
        _categories = _allCategories.ToList();
        _customers = customersResult.Data ?? [];
        // Inactive staff are dropped, and the rest are ordered by role name, then full name.
        _staffUsers = (staffUsersResult.Data ?? [])
            .Where(staff => staff.IsActive)
            .OrderBy(staff => staff.RoleName)
            .ThenBy(staff => staff.FullName)
            .ToList();
        await Task.WhenAll(
            LoadApprovalRulesAsync(),
            LoadCreditPolicyAsync());
        // Products load after approval rules and credit policy have both finished.
        await LoadProductsAsync();
        if (CounterBillId is not null)
        {
            await RestoreActiveCounterBillFromServerAsync();
        }
        if (_showRecentInvoices)
        {
            await LoadRecentInvoicesAsync();
        }
        if (_returnInvoiceId is { } requestedReturnInvoiceId)
        {
            await ApplyReturnPrefillAsync(requestedReturnInvoiceId);
        }
        // Parked bills and the table order load only with a selected outlet and an open shift;
        // table orders are skipped in retail.
        if (_selectedOutletId > 0 && _hasOpenShift)
        {
            await LoadParkedBillsAsync();
            if (!IsRetailExperience)
            {
                await LoadTableOrderAsync();
            }
        }
        // Lets OnParametersSetAsync react to later table changes without racing the initial load.
        _billingBootstrapped = true;

        // Retail returns here, so it never polls digital orders or creates the timer.
        if (IsRetailExperience)
        {
            return;
        }

        // The first poll passes false, seeding the known keys without announcing orders that
        // already existed.
        await PollDigitalOrdersAsync(false);
        // The timer thread marshals each poll onto the renderer through InvokeAsync; the first
        // tick comes ten seconds after start.
        _digitalOrderTimer = new Timer(async _ =>
        {
            await InvokeAsync(() => PollDigitalOrdersAsync(true));
        }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reloads only after bootstrap and only when the selected table differs, ignoring case,
        // from the one already loaded, so repeated parameter sets do not refetch the same table.
        if (!IsRetailExperience
            && _billingBootstrapped
            && !string.IsNullOrWhiteSpace(_selectedTableCode)
            && !string.Equals(_loadedTableOrderCode, _selectedTableCode, StringComparison.OrdinalIgnoreCase))
        {
            await LoadTableOrderAsync();
        }
    }

    /// <summary>
    /// The flag skips a poll while another is still running. It is cleared in finally, so a failed
    /// request does not block later polls.
    /// </summary>
    private async Task PollDigitalOrdersAsync(bool notifyNewOrders)
    {
        if (_isPollingDigitalOrders)
        {
            return;
        }

        try
        {
            _isPollingDigitalOrders = true;
            // Fetches up to 300 orders of every status, then keeps only those that resolve to
            // "New".
            var result = await TableOrdersApiClient.GetExternalOrdersAsync("All", 300);
            var pendingOrders = (result.Data ?? [])
                .Where(order => string.Equals(ResolveDigitalOrderStatus(order), "New", StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Each key joins id, token, item count and total to two decimals, such as
            // "12:A:3:45.50". A pending order whose items or total change gets a new key and is
            // counted as new again.
            var pendingKeys = pendingOrders
                .Select(order => $"{order.Id}:{order.Token}:{order.ItemCount}:{order.Total:0.00}")
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            if (notifyNewOrders)
            {
                // New means pending now but absent from the previous poll's keys.
                var newCount = pendingKeys.Count(key => !_knownPendingDigitalOrderKeys.Contains(key));
                if (newCount > 0)
                {
                    Snackbar.Add($"{newCount} new digital/online order(s). Open Order Hub to review.", Severity.Warning);
                    await StartDigitalOrderAlertAsync();
                }
            }

            _pendingDigitalOrderCount = pendingOrders.Count;
            // Replacing the whole set drops orders that left the New state, so they no longer
            // suppress future counts.
            _knownPendingDigitalOrderKeys = pendingKeys;
            if (_pendingDigitalOrderCount > 0)
            {
                await StartDigitalOrderAlertAsync();
            }
            else
            {
                await StopDigitalOrderAlertAsync();
            }
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            _isPollingDigitalOrders = false;
        }
    }

    /// <summary>
    /// Closed with no external status is "Completed". Open with no external status is "New". Any
    /// external status is returned as given.
    /// </summary>
    private static string ResolveDigitalOrderStatus(DigitalOrderQueueItemDto order)
        => order.ClosedAt != null && string.IsNullOrWhiteSpace(order.ExternalOrderStatus)
            ? "Completed"
            : string.IsNullOrWhiteSpace(order.ExternalOrderStatus)
                ? "New"
                : order.ExternalOrderStatus;

    private async Task StartDigitalOrderAlertAsync()
    {
        // Script errors are swallowed so a missing audio bridge never breaks polling.
        try
        {
            await JSRuntime.InvokeVoidAsync("posPrint.startAlertLoop", _selectedAlertSound);
        }
        catch
        {
        }
    }

    private async Task StopDigitalOrderAlertAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("posPrint.stopAlertLoop");
        }
        catch
        {
        }
    }

    private async Task RestoreAlertSoundPreferenceAsync()
    {
        try
        {
            var saved = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", AlertSoundPreferenceKey);
            // A stored key is used only if it names one of the offered sounds; otherwise the
            // current choice stays.
            if (!string.IsNullOrWhiteSpace(saved) && _alertSounds.Any(sound => sound.Key == saved))
            {
                _selectedAlertSound = saved;
            }

            await JSRuntime.InvokeVoidAsync("posPrint.setAlertSound", _selectedAlertSound);
        }
        catch
        {
            // Any browser failure falls back to the "classic" sound.
            _selectedAlertSound = "classic";
        }
    }

    private async Task OnAlertSoundChangedAsync(string soundKey)
    {
        // Unknown keys fall back to "classic" before anything is persisted.
        _selectedAlertSound = _alertSounds.Any(sound => sound.Key == soundKey)
            ? soundKey
            : "classic";

        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", AlertSoundPreferenceKey, _selectedAlertSound);
            await JSRuntime.InvokeVoidAsync("posPrint.setAlertSound", _selectedAlertSound);
            // Restarting the loop makes a change of sound audible immediately while orders are
            // pending.
            if (_pendingDigitalOrderCount > 0)
            {
                await StopDigitalOrderAlertAsync();
                await StartDigitalOrderAlertAsync();
            }
        }
        catch
        {
            Snackbar.Add("Alarm sound preference could not be saved in this browser.", Severity.Warning);
        }
    }

    private async Task TestAlertSoundAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("posPrint.playAlert", _selectedAlertSound);
        }
        catch
        {
            // A playback failure is reported as a hint to interact with the page before testing
            // again.
            Snackbar.Add("Click anywhere on the page once, then test the alarm again.", Severity.Info);
        }
    }

    private void OpenOrderHub()
    {
        NavigationManager.NavigateTo("/digital-orders");
    }

    private void OpenTableView()
    {
        NavigationManager.NavigateTo("/tables");
    }

    private async Task ShowTableWorkspaceAsync()
    {
        // Retail has no table workspace, so the request just shows products.
        if (IsRetailExperience)
        {
            _activeMainWorkspace = PosMainWorkspace.Products;
            return;
        }

        await CaptureCurrentWorkSessionAsync();
        _activeMainWorkspace = PosMainWorkspace.Tables;
        _isLoadingPosTables = true;
        StateHasChanged();
        // Yielding after StateHasChanged lets the loading state render before the table fetch
        // begins.
        await Task.Yield();
        await LoadPosTablesAsync();
    }

    private void ShowProductWorkspace()
    {
        _activeMainWorkspace = PosMainWorkspace.Products;
    }

    private async Task OpenFullTableView()
    {
        // Guards against repeated clicks while navigation is being prepared.
        if (_isOpeningFullTableView)
        {
            return;
        }

        _isOpeningFullTableView = true;
        _isAutoParkingForNavigation = true;
        await ShowSoftRouteLoaderAsync("Opening Table View", "Keeping the current order ready...");
        StateHasChanged();
        // The short delay gives the loader and updated state a chance to paint before the save
        // work starts.
        await Task.Delay(80);
        var navigationStarted = false;
        try
        {
            await PreserveCurrentBillBeforeNavigationAsync();
            navigationStarted = true;
            NavigationManager.NavigateTo("/tables?fromBilling=1", forceLoad: true);
        }
        catch (Exception ex)
        {
            Snackbar.Add($"Unable to open full table view: {ex.Message}", Severity.Warning);
        }
        finally
        {
            _isAutoParkingForNavigation = false;
            // After a successful forced load the page is replaced, so the guard is reset only when
            // navigation never started.
            if (!navigationStarted)
            {
                _isOpeningFullTableView = false;
            }
        }
    }

    private async Task ShowSoftRouteLoaderAsync(string title, string message)
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("posRouteLoader.show", title, message);
        }
        catch
        {
            // Navigation can proceed even if the browser bridge is temporarily unavailable.
        }
    }

    /// <summary>
    /// Rewrites the address with the normalized mode and without counterBillId through
    /// history.replaceState, which changes the URL without a Blazor navigation.
    /// </summary>
    private async Task ReplaceBillingModeInAddressAsync(string serviceMode)
    {
        try
        {
            var uri = NavigationManager.GetUriWithQueryParameters(new Dictionary<string, object?>
            {
                ["mode"] = NormalizeServiceMode(serviceMode),
                ["counterBillId"] = null
            });

            await JSRuntime.InvokeVoidAsync("history.replaceState", null, string.Empty, uri);
        }
        catch
        {
            // The visible workflow remains usable even if browser history cleanup is unavailable.
        }
    }

    private async Task PreserveCurrentBillBeforeNavigationAsync()
    {
        // An empty cart has nothing to preserve.
        if (!_cart.Any())
        {
            return;
        }

        UpsertCurrentWorkSessionSnapshot();

        // A bill tied to a table is saved as that table's order and never as a counter bill.
        if (!string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            await SaveTableOrderAsync();
            return;
        }

        if (IsCounterServiceMode)
        {
            await SaveActiveCounterBillAsync();
            // The snapshot is taken again after the save so it reflects the saved counter bill.
            UpsertCurrentWorkSessionSnapshot();
        }
    }

    private async Task LoadPosTablesAsync()
    {
        if (IsRetailExperience)
        {
            _activeMainWorkspace = PosMainWorkspace.Products;
            _posTables.Clear();
            return;
        }

        _isLoadingPosTables = true;
        // Renders the loading state early only when the tables workspace is visible.
        if (_activeMainWorkspace == PosMainWorkspace.Tables)
        {
            StateHasChanged();
            await Task.Yield();
        }
        try
        {
            await EnsurePosTableOutletsAsync();
            // When an outlet must be chosen first, tables are cleared and paging is reset instead
            // of showing tables from every outlet.
            if (ShouldChoosePosTableOutlet)
            {
                _posTables.Clear();
                _posTablePage = 0;
                return;
            }

            await LoadParkedBillsAsync();
            var result = await TableOrdersApiClient.GetTablesAsync();
            // An earlier error message is kept in preference to this one.
            _errorMessage = _errorMessage ?? result.ErrorMessage;
            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to load tables.", Severity.Warning);
                return;
            }

            var tables = result.Data ?? [];
            // Per-outlet counts are taken from the full list before filtering, so every outlet
            // shows its own total.
            foreach (var outlet in _posTableOutlets)
            {
                outlet.TableCount = tables.Count(table => table.OutletId == outlet.Id);
            }

            // A non-positive selected outlet shows every table. Tables are sorted by section, then
            // code, ignoring case, and paging restarts at the first page.
            _posTables = tables
                .Where(table => _selectedOutletId <= 0 || table.OutletId == _selectedOutletId)
                .OrderBy(table => table.Section, StringComparer.OrdinalIgnoreCase)
                .ThenBy(table => table.Code, StringComparer.OrdinalIgnoreCase)
                .ToList();
            _posTablePage = 0;
        }
        finally
        {
            _isLoadingPosTables = false;
        }
    }
}
