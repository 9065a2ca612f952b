/*
 * Renders a product catalog screen for one client and outlet, building its MudBlazor markup in
 * code and doing all filtering, sorting and paging on the client. Startup checks the user's claims
 * and may redirect. It then loads currency settings, then the outlet and client pickers, then the
 * catalog through LoadAsync, which reads the selection made by the step before. The selected
 * client and outlet decide what each API call fetches, and ApplyClientScope keeps the outlet list
 * and outlet choice consistent with the client. Add, edit, bulk import and delete each run a
 * dialog, then an API call, then FocusSavedProduct where it applies, then a fresh LoadAsync.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// The attribute only asks for an authenticated user. The role and permission check that decides
/// access runs in OnInitializedAsync through CanManageProducts, which sends users without access to
/// the root path.
/// </summary>
[Authorize]
[Layout(typeof(Layout.PosMainLayout))]
[Route("/products")]
public class ProductsPage : ComponentBase
{
    /// <summary>
    /// OnInitializedAsync awaits this with a null-forgiving operator, so the page expects to be
    /// rendered under a component that cascades the authentication state.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Only Profile.Mode is read. A mode of "LanOnly" passes CanManageSharedConfiguration = false
    /// to both product dialogs.
    /// </summary>
    [Inject]
    private IOutletConnectivityService OutletConnectivity { get; set; } = null!;

    /// <summary>
    /// LoadAsync on this service is awaited once during startup, before the catalog loads, so
    /// prices in the rows are formatted only after it has run.
    /// </summary>
    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    /// <summary>
    /// This client is called only for non-super-admins, to read the business profile code and the
    /// enabled feature codes.
    /// </summary>
    [Inject]
    private WorkspaceApiClient WorkspaceApiClient { get; set; } = null!;

    /// <summary>
    /// This client supplies the outlet list, the client list for super admins, and the tax rules
    /// that the dialogs receive.
    /// </summary>
    [Inject]
    private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = null!;

    [Inject]
    private CategoriesApiClient CategoriesApiClient { get; set; } = null!;

    [Inject]
    private ProductsApiClient ProductsApiClient { get; set; } = null!;

    /// <summary>
    /// Bound from the "clientId" query string. It preselects a client for super admins, is the
    /// tenant id fallback in API calls when no client is selected, and picks the target of the Back
    /// button.
    /// </summary>
    [SupplyParameterFromQuery(Name = "clientId")]
    public int? ClientId { get; set; }

    /// <summary>
    /// Null or blank means no text filter. FocusSavedProduct writes this field directly, so that
    /// path skips the SearchText setter and its page reset.
    /// </summary>
    private string? _search;
    private int? _selectedCategoryId;
    private string _productScope = ProductScopeMode.All;
    private string _sortMode = ProductSortMode.Newest;
    /// <summary>
    /// Must stay one of _pageSizeOptions. The PageSize setter snaps any other value back to 10.
    /// </summary>
    private int _pageSize = 10;
    /// <summary>
    /// This is a zero-based page number. Page N on screen is index N - 1.
    /// </summary>
    private int _pageIndex;
    /// <summary>
    /// This starts as true so the first render, before OnInitializedAsync finishes, shows the
    /// loader rather than the empty-list message.
    /// </summary>
    private bool _isLoadingCatalog = true;
    /// <summary>
    /// Set from the most recent selector load or catalog load and passed to ApiUnavailableAlert on
    /// every render.
    /// </summary>
    private string? _errorMessage;
    /// <summary>
    /// While true, BuildRenderTree adds the save overlay. Save and bulk import set it and clear it
    /// in their finally blocks.
    /// </summary>
    private bool _isSavingProduct;
    /// <summary>
    /// Set once in OnInitializedAsync from the user's claims. It controls the client picker, the
    /// outlet filtering in ApplyClientScope, and which outlet list the dialogs get.
    /// </summary>
    private bool _isSuperAdmin;
    /// <summary>
    /// These are the allowed rows-per-page values, shown in the Rows select and used by the
    /// PageSize setter to validate input.
    /// </summary>
    private readonly int[] _pageSizeOptions = [5, 10, 20, 50];
    /// <summary>
    /// These value/label pairs feed the View select, and the ProductScope setter accepts only these
    /// values.
    /// </summary>
    private readonly (string Value, string Label)[] _scopeOptions =
    [
        (ProductScopeMode.All, "All products"),
        (ProductScopeMode.Quick, "Quick items"),
        (ProductScopeMode.Regular, "Regular items")
    ];
    /// <summary>
    /// These value/label pairs feed the Sort select, and the SortMode setter accepts only these
    /// values. SortForProductPage switches on the same constants.
    /// </summary>
    private readonly (string Value, string Label)[] _sortOptions =
    [
        (ProductSortMode.Newest, "Newest first"),
        (ProductSortMode.NameAsc, "Name A-Z"),
        (ProductSortMode.NameDesc, "Name Z-A"),
        (ProductSortMode.CategoryAsc, "Category A-Z"),
        (ProductSortMode.CategoryDesc, "Category Z-A")
    ];
    /// <summary>
    /// This is the full, unfiltered product list for the current client and outlet. Filtering,
    /// paging, metrics and delete lookups all read from it.
    /// </summary>
    private List<ProductDto> _products = [];
    /// <summary>
    /// Categories are fetched per client. ScopedCategories narrows them to the selected outlet for
    /// display and for the category filter.
    /// </summary>
    private List<CategoryDto> _categories = [];
    /// <summary>
    /// This holds active clients, sorted by name, for super admins only. For other users it stays
    /// empty, so client lookups by id find nothing.
    /// </summary>
    private List<ClientTenantDto> _clients = [];
    /// <summary>
    /// _allOutlets holds every active outlet the API returned. _outlets is the subset
    /// ApplyClientScope keeps for the current client, and the outlet picker searches it.
    /// </summary>
    private List<OutletDto> _allOutlets = [];
    private List<OutletDto> _outlets = [];
    private ClientTenantDto? _selectedClient;
    private OutletDto? _selectedOutlet;
    /// <summary>
    /// This default is replaced only for non-super-admins, from the workspace experience. For super
    /// admins a selected client's own code takes precedence when dialogs open.
    /// </summary>
    private string _workspaceBusinessProfileCode = "GENERAL_RETAIL";
    /// <summary>
    /// This list and the next three are reloaded on every LoadAsync and passed unchanged to the
    /// editor and bulk import dialogs.
    /// </summary>
    private List<ProductVariantNameDto> _variantNames = [];
    private List<ProductUomDto> _uoms = [];
    private List<TaxRuleDto> _taxRules = [];
    private List<ProductCompatibilityGroupDto> _compatibilityGroups = [];
    /// <summary>
    /// This is the id of the product last saved or imported. It drives the "Last saved" badge and
    /// row class, and reloads do not clear it.
    /// </summary>
    private int? _lastSavedProductId;

    /// <summary>
    /// This wraps _search for the search box. The getter can return null, because the field starts
    /// null and FocusSavedProduct sets it back to null.
    /// </summary>
    private string SearchText
    {
        get => _search!;
        set
        {
            // Returning early on an unchanged value keeps the current page. Because the box is
            // Immediate, each keystroke that changes the text sends the user back to page 1.
            if (_search == value)
            {
                return;
            }

            _search = value;
            ResetPage();
        }
    }

    /// <summary>
    /// Changing the category filter returns to page 1, because the old page index may point past
    /// the end of the narrower list.
    /// </summary>
    private int? SelectedCategoryId
    {
        get => _selectedCategoryId;
        set
        {
            if (_selectedCategoryId == value)
            {
                return;
            }

            _selectedCategoryId = value;
            ResetPage();
        }
    }

    /// <summary>
    /// This validates values from the Rows select before storing them.
    /// </summary>
    private int PageSize
    {
        get => _pageSize;
        set
        {
            // For example, setting 15 stores 10, and if 10 is already the size nothing happens.
            // Setting 20 stores 20 and resets to page 1.
            var pageSize = _pageSizeOptions.Contains(value) ? value : 10;
            if (_pageSize == pageSize)
            {
                return;
            }

            _pageSize = pageSize;
            ResetPage();
        }
    }

    /// <summary>
    /// This validates sort values, falling back to Newest.
    /// </summary>
    private string SortMode
    {
        get => _sortMode;
        set
        {
            // Unknown values become Newest before the comparison, so a bad value while Newest is
            // already active is a no-op and does not reset the page.
            var sortMode = _sortOptions.Any(option => option.Value == value) ? value : ProductSortMode.Newest;
            if (_sortMode == sortMode)
            {
                return;
            }

            _sortMode = sortMode;
            ResetPage();
        }
    }

    /// <summary>
    /// This validates the View value, falling back to All, and resets paging when the value really
    /// changes.
    /// </summary>
    private string ProductScope
    {
        get => _productScope;
        set
        {
            var productScope = _scopeOptions.Any(option => option.Value == value) ? value : ProductScopeMode.All;
            if (_productScope == productScope)
            {
                return;
            }

            _productScope = productScope;
            ResetPage();
        }
    }

    /// <summary>
    /// The list is recomputed, filtered and sorted, on every access. The filters are category, then
    /// quick/regular scope, then search, followed by SortForProductPage with the current mode.
    /// Properties like TotalPages and PagedProducts each trigger a full pass, so RenderInsights
    /// reads it once into a local.
    /// </summary>
    private List<ProductDto> FilteredProductList => SortForProductPage(_products
            .Where(product =>
                (!_selectedCategoryId.HasValue || product.CategoryId == _selectedCategoryId.Value) &&
                ProductMatchesScope(product) &&
                ProductMatchesSearch(product)),
            _sortMode)
        .ToList();

    /// <summary>
    /// When no outlet is selected every category is kept. Otherwise only categories whose OutletId
    /// equals the selected outlet's id are kept, ordered by their "Parent &gt; Name" display text.
    /// </summary>
    private List<CategoryDto> ScopedCategories => _categories
        .Where(category => _selectedOutlet is null || category.OutletId == _selectedOutlet.Id)
        .OrderBy(CategoryDisplayName)
        .ToList();

    /// <summary>
    /// This slices the filtered list for the current page. For example, index 2 with size 10 skips
    /// 20 items and takes the next 10.
    /// </summary>
    private List<ProductDto> PagedProducts => FilteredProductList
        .Skip(_pageIndex * _pageSize)
        .Take(_pageSize)
        .ToList();

    /// <summary>
    /// At least one page is reported even for an empty list. For example, 23 products at size 10
    /// give ceil(2.3) = 3 pages, and 0 products give 1.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(FilteredProductList.Count / (double)_pageSize));

    /// <summary>
    /// Math.Min keeps the label from showing a page number past the total if the index has not been
    /// clamped yet. For example, index 4 with 3 total pages shows "Page 3 of 3".
    /// </summary>
    private string PageText => $"Page {Math.Min(_pageIndex + 1, TotalPages)} of {TotalPages}";
    /// <summary>
    /// Super admins with a client chosen see "Client / Outlet". Everyone else sees only the outlet
    /// name, or a prompt when no outlet is selected.
    /// </summary>
    private string SelectedScopeLabel => _selectedOutlet is null
        ? "Choose outlet"
        : _isSuperAdmin && _selectedClient is not null
            ? $"{_selectedClient.Name} / {_selectedOutlet.Name}"
            : _selectedOutlet.Name;

    /// <summary>
    /// This builds the range text shown above and below the list.
    /// </summary>
    private string PageRangeText
    {
        get
        {
            var total = FilteredProductList.Count;
            if (total == 0)
            {
                return "No products to show";
            }

            // These are 1-based positions. For example, index 2, size 10 and 23 results give start
            // 21 and end min(30, 23) = 23, so the text reads "Showing 21-23 of 23 products".
            var start = (_pageIndex * _pageSize) + 1;
            var end = Math.Min(start + _pageSize - 1, total);
            return $"Showing {start}-{end} of {total} products";
        }
    }

    /// <summary>
    /// This builds the whole page in code instead of Razor markup. Each Render* helper numbers its
    /// frames from 0, so every call is wrapped in OpenRegion. A region gives the helper its own
    /// sequence-number space, and without it the helper's numbers would collide with this method's.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, nameof(MudStack.Spacing), 3);
        builder.AddComponentParameter(2, nameof(MudStack.Class), "products-page-shell");
        builder.AddComponentParameter(3, nameof(MudStack.ChildContent), (RenderFragment)(content =>
        {
            // The alert is rendered on every pass with whatever message the last load left,
            // including null.
            content.OpenComponent<ApiUnavailableAlert>(4);
            content.AddComponentParameter(5, nameof(ApiUnavailableAlert.Message), _errorMessage);
            content.CloseComponent();

            // The overlay is placed ahead of the content frame and exists only while a save or
            // bulk import is running.
            if (_isSavingProduct)
            {
                content.OpenRegion(6);
                RenderSaveOverlay(content);
                content.CloseRegion();
            }

            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "products-content-frame");

            content.OpenRegion(9);
            RenderHero(content);
            content.CloseRegion();

            content.OpenRegion(10);
            RenderFilterCard(content);
            content.CloseRegion();

            content.OpenRegion(11);
            RenderInsights(content);
            content.CloseRegion();

            content.OpenRegion(12);
            RenderCatalog(content);
            content.CloseRegion();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This is static and reads no page state. The status role and polite aria-live let assistive
    /// technology announce the saving message.
    /// </summary>
    private static void RenderSaveOverlay(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "product-save-overlay");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "product-save-spinner");
        builder.OpenComponent<MudProgressCircular>(6);
        builder.AddComponentParameter(7, nameof(MudProgressCircular.Indeterminate), true);
        builder.AddComponentParameter(8, nameof(MudProgressCircular.Size), Size.Medium);
        builder.AddComponentParameter(9, nameof(MudProgressCircular.Color), Color.Primary);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(10, "<div><strong>Saving catalog</strong>\n<span>Updating the selected outlet catalog and refreshing the product list.</span></div>");
        builder.CloseElement();
    }

    /// <summary>
    /// This renders the header in three blocks: title and subtitle, a metrics strip, and the Back,
    /// Bulk Add and Add product buttons.
    /// </summary>
    private void RenderHero(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "products-page-header products-hero-v2");

        builder.OpenElement(2, "div");
        builder.AddMarkupContent(3, "<span class=\"products-hero-kicker-v2\">Catalog Control</span>");
        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, nameof(MudText.Typo), Typo.h4);
        builder.AddComponentParameter(6, nameof(MudText.Class), "products-hero-title-v2");
        builder.AddComponentParameter(7, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(8, "Products")));
        builder.CloseComponent();
        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, nameof(MudText.Typo), Typo.body1);
        builder.AddComponentParameter(11, nameof(MudText.Class), "mud-secondary-text products-hero-subtitle-v2");
        builder.AddComponentParameter(12, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(13, "Manage catalog, pricing, barcode, and reorder thresholds.")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "products-hero-metrics-v2");
        // The metrics use the whole loaded list, not the filtered one. Categories counts
        // outlet-scoped categories, Variants sums active variants, and Tracked counts products
        // that track stock themselves or have at least one active variant that does.
        var metrics = new (string Icon, string Label, int Value)[]
        {
            (ProductIcons.Inventory, "Products", _products.Count),
            (ProductIcons.Category, "Categories", ScopedCategories.Count),
            (ProductIcons.Tune, "Variants", _products.Sum(product => ActiveVariants(product).Count)),
            (ProductIcons.InventoryOutlined, "Tracked", _products.Count(product => product.TrackStock || ActiveVariants(product).Any(variant => variant.TrackStock)))
        };
        // Each iteration reuses the same sequence numbers, which Blazor's diff treats as repeated
        // sibling frames from a loop.
        foreach (var metric in metrics)
        {
            builder.OpenElement(16, "div");
            builder.OpenComponent<MudIcon>(17);
            builder.AddComponentParameter(18, nameof(MudIcon.Icon), metric.Icon);
            builder.CloseComponent();
            builder.OpenElement(19, "small");
            builder.AddContent(20, metric.Label);
            builder.CloseElement();
            builder.OpenElement(21, "strong");
            builder.AddContent(22, metric.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "products-hero-actions-v2");

        builder.OpenComponent<MudButton>(25);
        builder.AddComponentParameter(26, nameof(MudButton.Variant), Variant.Outlined);
        builder.AddComponentParameter(27, nameof(MudButton.Color), Color.Default);
        builder.AddComponentParameter(28, nameof(MudButton.StartIcon), ProductIcons.ArrowBack);
        builder.AddComponentParameter(29, nameof(MudButton.Class), "products-hero-back-v2");
        // This goes through BackToOwnerAdmin, which picks the owner-admin section from the
        // ClientId query value.
        builder.AddComponentParameter(30, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, BackToOwnerAdmin));
        builder.AddComponentParameter(31, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(32, "Back")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(33);
        builder.AddComponentParameter(34, nameof(MudButton.Variant), Variant.Outlined);
        builder.AddComponentParameter(35, nameof(MudButton.Color), Color.Primary);
        builder.AddComponentParameter(36, nameof(MudButton.StartIcon), ProductIcons.UploadFile);
        builder.AddComponentParameter(37, nameof(MudButton.Class), "products-hero-back-v2");
        // This opens the bulk import dialog. OpenBulkImportAsync refuses to run until an outlet is
        // selected.
        builder.AddComponentParameter(38, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, OpenBulkImportAsync));
        builder.AddComponentParameter(39, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(40, "Bulk Add")));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(41);
        builder.AddComponentParameter(42, nameof(MudButton.Variant), Variant.Filled);
        builder.AddComponentParameter(43, nameof(MudButton.Color), Color.Primary);
        builder.AddComponentParameter(44, nameof(MudButton.StartIcon), ProductIcons.Add);
        builder.AddComponentParameter(45, nameof(MudButton.Class), "products-hero-add-v2");
        // The Add button passes an empty model, and OpenEditorAsync fills in its tenant id before
        // the dialog opens.
        builder.AddComponentParameter(46, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(new ProductUpsertDto())));
        builder.AddComponentParameter(47, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(48, "Add product")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// This renders the filter card: the scope header with Reload, the client, outlet and search
    /// row, and the category, view, sort and rows selects.
    /// </summary>
    private void RenderFilterCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, nameof(MudPaper.Class), "product-filter-card");
        builder.AddComponentParameter(2, nameof(MudPaper.Elevation), 0);
        builder.AddComponentParameter(3, nameof(MudPaper.ChildContent), (RenderFragment)(card =>
        {
            card.OpenElement(4, "div");
            card.AddAttribute(5, "class", "product-filter-head");
            card.OpenElement(6, "div");
            card.AddMarkupContent(7, "<span>Catalog scope</span>");
            card.OpenElement(8, "strong");
            // This shows SelectedScopeLabel, so the header always reflects the current
            // client/outlet selection.
            card.AddContent(9, SelectedScopeLabel);
            card.CloseElement();
            card.CloseElement();
            card.OpenComponent<MudButton>(10);
            card.AddComponentParameter(11, nameof(MudButton.Variant), Variant.Filled);
            card.AddComponentParameter(12, nameof(MudButton.Color), Color.Primary);
            card.AddComponentParameter(13, nameof(MudButton.StartIcon), ProductIcons.Refresh);
            // The button stays disabled while a catalog load is running, so it cannot start
            // another LoadAsync before the running one finishes.
            card.AddComponentParameter(14, nameof(MudButton.Disabled), _isLoadingCatalog);
            card.AddComponentParameter(15, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            card.AddComponentParameter(16, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(17, "Reload")));
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(18, "div");
            card.AddAttribute(19, "class", "product-scope-row");
            // Only super admins get a client picker. For other users the client comes from the
            // query string fallback in the API calls.
            if (_isSuperAdmin)
            {
                card.OpenElement(20, "div");
                card.AddAttribute(21, "class", "product-filter-field product-filter-field-scope");
                card.OpenComponent<MudAutocomplete<ClientTenantDto>>(22);
                card.AddComponentParameter(23, nameof(MudAutocomplete<ClientTenantDto>.Value), _selectedClient);
                // Picking a client calls OnClientChangedAsync, which rescopes the outlets and
                // reloads the catalog.
                card.AddComponentParameter(24, nameof(MudAutocomplete<ClientTenantDto>.ValueChanged), EventCallback.Factory.Create<ClientTenantDto>(this, OnClientChangedAsync));
                card.AddComponentParameter(25, nameof(MudAutocomplete<ClientTenantDto>.Label), "Client");
                card.AddComponentParameter(26, nameof(MudAutocomplete<ClientTenantDto>.Placeholder), "Search client");
                // The search runs over the in-memory _clients list, so typing makes no API call.
                card.AddComponentParameter(27, nameof(MudAutocomplete<ClientTenantDto>.SearchFunc), new Func<string, CancellationToken, Task<IEnumerable<ClientTenantDto>>>(SearchClientsAsync));
                card.AddComponentParameter(28, nameof(MudAutocomplete<ClientTenantDto>.ToStringFunc), new Func<ClientTenantDto, string>(FormatClientLabel));
                card.AddComponentParameter(29, nameof(MudAutocomplete<ClientTenantDto>.Clearable), true);
                // With zero minimum characters and open-on-focus, focusing the field lists clients
                // before anything is typed, capped at 50 here and in SearchClientsAsync.
                card.AddComponentParameter(30, nameof(MudAutocomplete<ClientTenantDto>.MinCharacters), 0);
                card.AddComponentParameter(31, nameof(MudAutocomplete<ClientTenantDto>.MaxItems), (int?)50);
                card.AddComponentParameter(32, nameof(MudAutocomplete<ClientTenantDto>.OpenOnFocus), true);
                card.AddComponentParameter(33, nameof(MudAutocomplete<ClientTenantDto>.SelectOnActivation), true);
                card.AddComponentParameter(34, nameof(MudAutocomplete<ClientTenantDto>.ResetValueOnEmptyText), false);
                card.AddComponentParameter(35, nameof(MudAutocomplete<ClientTenantDto>.Strict), false);
                card.AddComponentParameter(36, nameof(MudAutocomplete<ClientTenantDto>.CoerceText), false);
                card.AddComponentParameter(37, nameof(MudAutocomplete<ClientTenantDto>.Adornment), Adornment.Start);
                card.AddComponentParameter(38, nameof(MudAutocomplete<ClientTenantDto>.AdornmentIcon), ProductIcons.Business);
                card.CloseComponent();
                card.CloseElement();
            }

            card.OpenElement(39, "div");
            card.AddAttribute(40, "class", "product-filter-field product-filter-field-scope");
            card.OpenComponent<MudAutocomplete<OutletDto>>(41);
            card.AddComponentParameter(42, nameof(MudAutocomplete<OutletDto>.Value), _selectedOutlet);
            // Picking an outlet calls OnOutletChangedAsync, which may also switch the selected
            // client and then reloads the catalog.
            card.AddComponentParameter(43, nameof(MudAutocomplete<OutletDto>.ValueChanged), EventCallback.Factory.Create<OutletDto>(this, OnOutletChangedAsync));
            card.AddComponentParameter(44, nameof(MudAutocomplete<OutletDto>.Label), "Outlet");
            card.AddComponentParameter(45, nameof(MudAutocomplete<OutletDto>.Placeholder), "Search outlet");
            // The search runs over _outlets, the client-scoped list, not over every outlet.
            card.AddComponentParameter(46, nameof(MudAutocomplete<OutletDto>.SearchFunc), new Func<string, CancellationToken, Task<IEnumerable<OutletDto>>>(SearchOutletsAsync));
            card.AddComponentParameter(47, nameof(MudAutocomplete<OutletDto>.ToStringFunc), new Func<OutletDto, string>(FormatOutletLabel));
            // There is no clear button. Editor and bulk import both need a selected outlet.
            card.AddComponentParameter(48, nameof(MudAutocomplete<OutletDto>.Clearable), false);
            card.AddComponentParameter(49, nameof(MudAutocomplete<OutletDto>.MinCharacters), 0);
            card.AddComponentParameter(50, nameof(MudAutocomplete<OutletDto>.MaxItems), (int?)50);
            card.AddComponentParameter(51, nameof(MudAutocomplete<OutletDto>.OpenOnFocus), true);
            card.AddComponentParameter(52, nameof(MudAutocomplete<OutletDto>.SelectOnActivation), true);
            card.AddComponentParameter(53, nameof(MudAutocomplete<OutletDto>.ResetValueOnEmptyText), false);
            card.AddComponentParameter(54, nameof(MudAutocomplete<OutletDto>.Strict), false);
            card.AddComponentParameter(55, nameof(MudAutocomplete<OutletDto>.CoerceText), false);
            card.AddComponentParameter(56, nameof(MudAutocomplete<OutletDto>.Adornment), Adornment.Start);
            card.AddComponentParameter(57, nameof(MudAutocomplete<OutletDto>.AdornmentIcon), ProductIcons.Store);
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(58, "div");
            card.AddAttribute(59, "class", "product-filter-field product-filter-search");
            card.OpenComponent<MudTextField<string>>(60);
            // The value and change handler go through SearchText, so a changed query resets
            // paging.
            card.AddComponentParameter(61, nameof(MudTextField<string>.Value), SearchText);
            card.AddComponentParameter(62, nameof(MudTextField<string>.ValueChanged), EventCallback.Factory.Create<string>(this, value => SearchText = value));
            card.AddComponentParameter(63, nameof(MudTextField<string>.Placeholder), "Search by product name, barcode, or variant");
            card.AddComponentParameter(64, nameof(MudTextField<string>.Adornment), Adornment.Start);
            card.AddComponentParameter(65, nameof(MudTextField<string>.AdornmentIcon), ProductIcons.Search);
            // Immediate raises ValueChanged on each keystroke rather than on blur, so the list
            // filters while typing.
            card.AddComponentParameter(66, nameof(MudTextField<string>.Immediate), true);
            card.CloseComponent();
            card.CloseElement();
            card.CloseElement();

            card.OpenElement(67, "div");
            card.AddAttribute(68, "class", "product-filter-row");

            card.OpenElement(69, "div");
            card.AddAttribute(70, "class", "product-filter-field");
            card.OpenComponent<MudSelect<int?>>(71);
            // The options come from ScopedCategories, and each value is cast to int? so it matches
            // the select's type. Clearing sets null, which means all categories.
            card.AddComponentParameter(72, nameof(MudSelect<int?>.Value), SelectedCategoryId);
            card.AddComponentParameter(73, nameof(MudSelect<int?>.ValueChanged), EventCallback.Factory.Create<int?>(this, value => SelectedCategoryId = value));
            card.AddComponentParameter(74, nameof(MudSelect<int?>.Label), "Category");
            card.AddComponentParameter(75, nameof(MudSelect<int?>.Clearable), true);
            card.AddComponentParameter(76, nameof(MudSelect<int?>.ChildContent), (RenderFragment)(options =>
            {
                foreach (var category in ScopedCategories)
                {
                    options.OpenComponent<MudSelectItem<int?>>(77);
                    options.AddComponentParameter(78, nameof(MudSelectItem<int?>.Value), (int?)category.Id);
                    options.AddComponentParameter(79, nameof(MudSelectItem<int?>.ChildContent), (RenderFragment)(item => item.AddContent(80, CategoryDisplayName(category))));
                    options.CloseComponent();
                }
            }));
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(81, "div");
            card.AddAttribute(82, "class", "product-filter-field");
            card.OpenComponent<MudSelect<string>>(83);
            // The value goes through ProductScope, whose setter validates it against
            // _scopeOptions.
            card.AddComponentParameter(84, nameof(MudSelect<string>.Value), ProductScope);
            card.AddComponentParameter(85, nameof(MudSelect<string>.ValueChanged), EventCallback.Factory.Create<string>(this, value => ProductScope = value));
            card.AddComponentParameter(86, nameof(MudSelect<string>.Label), "View");
            card.AddComponentParameter(87, nameof(MudSelect<string>.ChildContent), (RenderFragment)(options =>
            {
                foreach (var option in _scopeOptions)
                {
                    options.OpenComponent<MudSelectItem<string>>(88);
                    options.AddComponentParameter(89, nameof(MudSelectItem<string>.Value), option.Value);
                    options.AddComponentParameter(90, nameof(MudSelectItem<string>.ChildContent), (RenderFragment)(item => item.AddContent(91, option.Label)));
                    options.CloseComponent();
                }
            }));
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(92, "div");
            card.AddAttribute(93, "class", "product-filter-field");
            card.OpenComponent<MudSelect<string>>(94);
            // The value goes through SortMode, whose setter validates it against _sortOptions.
            card.AddComponentParameter(95, nameof(MudSelect<string>.Value), SortMode);
            card.AddComponentParameter(96, nameof(MudSelect<string>.ValueChanged), EventCallback.Factory.Create<string>(this, value => SortMode = value));
            card.AddComponentParameter(97, nameof(MudSelect<string>.Label), "Sort by");
            card.AddComponentParameter(98, nameof(MudSelect<string>.ChildContent), (RenderFragment)(options =>
            {
                foreach (var option in _sortOptions)
                {
                    options.OpenComponent<MudSelectItem<string>>(99);
                    options.AddComponentParameter(100, nameof(MudSelectItem<string>.Value), option.Value);
                    options.AddComponentParameter(101, nameof(MudSelectItem<string>.ChildContent), (RenderFragment)(item => item.AddContent(102, option.Label)));
                    options.CloseComponent();
                }
            }));
            card.CloseComponent();
            card.CloseElement();

            card.OpenElement(103, "div");
            card.AddAttribute(104, "class", "product-filter-field product-filter-rows");
            card.OpenComponent<MudSelect<int>>(105);
            // The value goes through PageSize, whose setter snaps anything not listed to 10.
            card.AddComponentParameter(106, nameof(MudSelect<int>.Value), PageSize);
            card.AddComponentParameter(107, nameof(MudSelect<int>.ValueChanged), EventCallback.Factory.Create<int>(this, value => PageSize = value));
            card.AddComponentParameter(108, nameof(MudSelect<int>.Label), "Rows");
            card.AddComponentParameter(109, nameof(MudSelect<int>.ChildContent), (RenderFragment)(options =>
            {
                foreach (var size in _pageSizeOptions)
                {
                    options.OpenComponent<MudSelectItem<int>>(110);
                    options.AddComponentParameter(111, nameof(MudSelectItem<int>.Value), size);
                    options.AddComponentParameter(112, nameof(MudSelectItem<int>.ChildContent), (RenderFragment)(item => item.AddContent(113, size)));
                    options.CloseComponent();
                }
            }));
            card.CloseComponent();
            card.CloseElement();

            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This reads FilteredProductList once into a local, since each access refilters and resorts.
    /// "Total products" and "Quick items" count the whole loaded list, while the other three count
    /// only the filtered results.
    /// </summary>
    private void RenderInsights(RenderTreeBuilder builder)
    {
        var filteredProducts = FilteredProductList;
        var insights = new (string Label, int Value)[]
        {
            ("Total products", _products.Count),
            ("Shown after filters", filteredProducts.Count),
            ("Active variants", filteredProducts.Sum(product => ActiveVariants(product).Count)),
            ("Quick items", _products.Count(product => product.IsQuickItem)),
            ("Stock tracked", filteredProducts.Count(product => product.TrackStock || ActiveVariants(product).Any(variant => variant.TrackStock)))
        };

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "product-list-insights");
        foreach (var insight in insights)
        {
            builder.OpenElement(2, "div");
            builder.OpenElement(3, "span");
            builder.AddContent(4, insight.Label);
            builder.CloseElement();
            builder.OpenElement(5, "strong");
            builder.AddContent(6, insight.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// This renders the catalog card: a toolbar with range text and icon pager, the table header,
    /// then a loader, an empty message or product rows, then a footer pager.
    /// </summary>
    private void RenderCatalog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, nameof(MudPaper.Class), "pa-0 overflow-hidden product-master-card");
        builder.AddComponentParameter(2, nameof(MudPaper.ChildContent), (RenderFragment)(card =>
        {
            // Both pagers share these flags, so they are computed once per render of the card.
            var isFirstPage = _pageIndex == 0;
            // This is written as "not before the last index". With one total page, index 0 already
            // counts as last, so Next and Last stay disabled.
            var isLastPage = !(_pageIndex < TotalPages - 1);

            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "product-list-toolbar");
            card.OpenElement(5, "div");
            card.AddMarkupContent(6, "<strong>Catalog list</strong>");
            card.OpenElement(7, "span");
            card.AddContent(8, PageRangeText);
            card.CloseElement();
            card.CloseElement();

            card.OpenElement(9, "div");
            card.AddAttribute(10, "class", "product-pager-actions");
            card.OpenComponent<MudIconButton>(11);
            card.AddComponentParameter(12, nameof(MudIconButton.Icon), ProductIcons.FirstPage);
            card.AddComponentParameter(13, nameof(MudIconButton.Size), Size.Small);
            // All pager buttons are also disabled while loading, since the list being paged is
            // about to be replaced.
            card.AddComponentParameter(14, nameof(MudIconButton.Disabled), _isLoadingCatalog || isFirstPage);
            card.AddComponentParameter(15, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, FirstPage));
            card.CloseComponent();
            card.OpenComponent<MudIconButton>(16);
            card.AddComponentParameter(17, nameof(MudIconButton.Icon), ProductIcons.ChevronLeft);
            card.AddComponentParameter(18, nameof(MudIconButton.Size), Size.Small);
            card.AddComponentParameter(19, nameof(MudIconButton.Disabled), _isLoadingCatalog || isFirstPage);
            card.AddComponentParameter(20, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            card.CloseComponent();
            card.OpenElement(21, "span");
            card.AddContent(22, PageText);
            card.CloseElement();
            card.OpenComponent<MudIconButton>(23);
            card.AddComponentParameter(24, nameof(MudIconButton.Icon), ProductIcons.ChevronRight);
            card.AddComponentParameter(25, nameof(MudIconButton.Size), Size.Small);
            card.AddComponentParameter(26, nameof(MudIconButton.Disabled), _isLoadingCatalog || isLastPage);
            card.AddComponentParameter(27, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            card.CloseComponent();
            card.OpenComponent<MudIconButton>(28);
            card.AddComponentParameter(29, nameof(MudIconButton.Icon), ProductIcons.LastPage);
            card.AddComponentParameter(30, nameof(MudIconButton.Size), Size.Small);
            card.AddComponentParameter(31, nameof(MudIconButton.Disabled), _isLoadingCatalog || isLastPage);
            card.AddComponentParameter(32, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, LastPage));
            card.CloseComponent();
            card.CloseElement();
            card.CloseElement();

            card.OpenElement(33, "div");
            card.AddAttribute(34, "class", "product-list-table");
            card.AddMarkupContent(35, "<div class=\"product-list-head\"><span>Name</span>\n<span>Barcode</span>\n<span>Category</span>\n<span>Price</span>\n<span>Stock</span>\n<span>Status</span>\n<span></span></div>");
            // Exactly one of the loader and the empty message can show. The loader takes priority,
            // so an empty list during loading does not flash "No products found".
            if (_isLoadingCatalog)
            {
                card.OpenElement(36, "div");
                card.AddAttribute(37, "class", "product-list-loader");
                card.AddAttribute(38, "role", "status");
                card.AddAttribute(39, "aria-live", "polite");
                card.OpenElement(40, "div");
                card.AddAttribute(41, "class", "product-loader-mark");
                card.OpenComponent<MudProgressCircular>(42);
                card.AddComponentParameter(43, nameof(MudProgressCircular.Indeterminate), true);
                card.AddComponentParameter(44, nameof(MudProgressCircular.Size), Size.Medium);
                card.AddComponentParameter(45, nameof(MudProgressCircular.Color), Color.Primary);
                card.CloseComponent();
                card.CloseElement();
                card.AddMarkupContent(46, "<div><strong>Loading catalog list</strong>\n<span>Fetching products, variants, barcodes, pricing, and stock status.</span></div>");
                card.CloseElement();
            }
            else if (PagedProducts.Count == 0)
            {
                card.OpenElement(47, "div");
                card.AddAttribute(48, "class", "product-list-empty");
                card.OpenComponent<MudIcon>(49);
                card.AddComponentParameter(50, nameof(MudIcon.Icon), ProductIcons.Inventory);
                card.CloseComponent();
                card.AddMarkupContent(51, "<strong>No products found</strong>\n<span>Adjust the search or category filter to see matching catalog items.</span>");
                card.CloseElement();
            }

            // Rows render only after loading has finished. Each product gets its own region
            // because RenderProductRows numbers from 0 and emits a variable number of rows.
            if (!_isLoadingCatalog)
            {
                foreach (var product in PagedProducts)
                {
                    card.OpenRegion(52);
                    RenderProductRows(card, product);
                    card.CloseRegion();
                }
            }
            card.CloseElement();

            card.OpenElement(53, "div");
            card.AddAttribute(54, "class", "product-list-footer");
            card.OpenElement(55, "span");
            card.AddContent(56, PageRangeText);
            card.CloseElement();
            card.OpenElement(57, "div");
            card.AddAttribute(58, "class", "product-pager-actions");
            card.OpenComponent<MudButton>(59);
            card.AddComponentParameter(60, nameof(MudButton.Variant), Variant.Outlined);
            card.AddComponentParameter(61, nameof(MudButton.Size), Size.Small);
            card.AddComponentParameter(62, nameof(MudButton.Disabled), _isLoadingCatalog || isFirstPage);
            card.AddComponentParameter(63, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
            card.AddComponentParameter(64, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(65, "Previous")));
            card.CloseComponent();
            card.OpenElement(66, "span");
            card.AddContent(67, PageText);
            card.CloseElement();
            card.OpenComponent<MudButton>(68);
            card.AddComponentParameter(69, nameof(MudButton.Variant), Variant.Outlined);
            card.AddComponentParameter(70, nameof(MudButton.Size), Size.Small);
            card.AddComponentParameter(71, nameof(MudButton.Disabled), _isLoadingCatalog || isLastPage);
            card.AddComponentParameter(72, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            card.AddComponentParameter(73, nameof(MudButton.ChildContent), (RenderFragment)(text => text.AddContent(74, "Next")));
            card.CloseComponent();
            card.CloseElement();
            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// This emits one row for the product followed by one row per active variant. Variant rows
    /// reuse the product's category, and their edit button opens the whole parent product. Only the
    /// product row has a delete button.
    /// </summary>
    private void RenderProductRows(RenderTreeBuilder builder, ProductDto product)
    {
        // The active variants are computed once and used for the "n variants" note and the variant
        // rows. StockBadge and ProductPriceText compute them again from the product.
        var variants = ActiveVariants(product);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ProductRowClass(product));

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "product-name-cell");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "product-title-line");
        builder.OpenElement(6, "strong");
        builder.AddContent(7, product.Name);
        builder.CloseElement();
        if (product.IsQuickItem)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "quick-item-badge");
            builder.OpenComponent<MudIcon>(10);
            builder.AddComponentParameter(11, nameof(MudIcon.Icon), ProductIcons.Bolt);
            builder.AddComponentParameter(12, nameof(MudIcon.Size), Size.Small);
            builder.CloseComponent();
            builder.AddContent(13, " Quick item ");
            builder.CloseElement();
        }

        // This badge marks the product most recently saved or imported, matched by id against
        // _lastSavedProductId.
        if (product.Id == _lastSavedProductId)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "last-saved-badge");
            builder.OpenComponent<MudIcon>(16);
            builder.AddComponentParameter(17, nameof(MudIcon.Icon), ProductIcons.CheckCircle);
            builder.AddComponentParameter(18, nameof(MudIcon.Size), Size.Small);
            builder.CloseComponent();
            builder.AddContent(19, " Last saved ");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The meta line shows only when brand or HSN is set. ProductMasterMeta also lists UOM,
        // storage, fitment and tax, but those alone never make the line appear.
        if (!string.IsNullOrWhiteSpace(product.BrandName) || !string.IsNullOrWhiteSpace(product.HsnCode))
        {
            builder.OpenElement(20, "small");
            builder.AddContent(21, ProductMasterMeta(product));
            builder.CloseElement();
        }

        if (variants.Any())
        {
            builder.OpenElement(22, "small");
            builder.AddContent(23, $"{variants.Count} variants");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "barcode-cell");
        // The barcode cell shows "Auto" for a blank barcode and appends the universal barcode when
        // there is one.
        builder.AddContent(26, BarcodeSummary(product.Barcode, product.UniversalBarcode));
        builder.CloseElement();
        builder.OpenElement(27, "span");
        builder.AddContent(28, product.CategoryName);
        builder.CloseElement();
        builder.OpenElement(29, "strong");
        // This shows a single price, or a min-max range across active variants.
        builder.AddContent(30, ProductPriceText(product));
        builder.CloseElement();
        builder.OpenElement(31, "span");
        builder.AddContent(32, StockBadge(product));
        builder.CloseElement();
        builder.OpenElement(33, "span");
        builder.AddContent(34, StatusBadge(product.IsActive));
        builder.CloseElement();

        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "product-actions");
        builder.OpenComponent<MudIconButton>(37);
        builder.AddComponentParameter(38, nameof(MudIconButton.Icon), ProductIcons.Edit);
        builder.AddComponentParameter(39, nameof(MudIconButton.Color), Color.Primary);
        builder.AddComponentParameter(40, nameof(MudIconButton.Size), Size.Small);
        // The lambda builds the edit model when clicked, from the product captured for this row.
        builder.AddComponentParameter(41, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(ToUpsertModel(product))));
        builder.CloseComponent();
        builder.OpenComponent<MudIconButton>(42);
        builder.AddComponentParameter(43, nameof(MudIconButton.Icon), ProductIcons.Delete);
        builder.AddComponentParameter(44, nameof(MudIconButton.Color), Color.Error);
        builder.AddComponentParameter(45, nameof(MudIconButton.Size), Size.Small);
        // Delete passes only the id. DeleteAsync looks the product up again in _products to build
        // its confirmation text.
        builder.AddComponentParameter(46, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(product.Id)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        foreach (var variant in variants)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "product-list-row variant-row");

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "product-name-cell");
            builder.AddMarkupContent(51, "<span class=\"variant-indent\">Variant</span>");
            builder.OpenElement(52, "strong");
            // This shows the parent name and the variant name joined by " - ".
            builder.AddContent(53, product.Name + " - " + variant.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "barcode-cell");
            builder.AddContent(56, BarcodeSummary(variant.Barcode, variant.UniversalBarcode));
            builder.CloseElement();
            builder.OpenElement(57, "span");
            builder.AddContent(58, product.CategoryName);
            builder.CloseElement();
            builder.OpenElement(59, "strong");
            // A variant row shows its own selling price rather than a range.
            builder.AddContent(60, CurrencyDisplay.Format(variant.SellingPrice));
            builder.CloseElement();
            builder.OpenElement(61, "span");
            builder.AddContent(62, StockBadge(variant));
            builder.CloseElement();
            builder.OpenElement(63, "span");
            builder.AddContent(64, StatusBadge(variant.IsActive));
            builder.CloseElement();

            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "class", "product-actions");
            builder.OpenComponent<MudIconButton>(67);
            builder.AddComponentParameter(68, nameof(MudIconButton.Icon), ProductIcons.Edit);
            builder.AddComponentParameter(69, nameof(MudIconButton.Color), Color.Primary);
            builder.AddComponentParameter(70, nameof(MudIconButton.Size), Size.Small);
            // Variants have no separate editor. This opens the parent product's editor, which
            // carries every variant through ToUpsertModel.
            builder.AddComponentParameter(71, nameof(MudIconButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditorAsync(ToUpsertModel(product))));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// This gates access, then loads in a fixed order. The redirects use replace: true, so the
    /// blocked URL is not kept in browser history.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var state = await AuthenticationStateTask!;
        if (!CanManageProducts(state.User))
        {
            NavigationManager.NavigateTo("/", forceLoad: false, replace: true);
            return;
        }
        // The flag is set before any loading, because LoadSelectorsAsync and ApplyClientScope
        // branch on it.
        _isSuperAdmin = IsSuperAdmin(state.User);

        // Super admins skip the workspace call and its feature gate, and they keep the default
        // business profile code.
        if (!_isSuperAdmin)
        {
            var workspace = await WorkspaceApiClient.GetExperienceAsync();
            _workspaceBusinessProfileCode = workspace.Data?.BusinessProfileCode ?? "GENERAL_RETAIL";
            // When the workspace's enabled features do not allow a standalone products page, the
            // user is sent to the billing page instead.
            if (!BusinessProfilePagePolicy.ShowStandalonePage(workspace.Data?.EnabledFeatureCodes, "products", false))
            {
                NavigationManager.NavigateTo("/gst-billing", forceLoad: false, replace: true);
                return;
            }
        }

        // Currency settings load first, then the selectors set _selectedClient and
        // _selectedOutlet, and only then does LoadAsync use them to scope its API calls.
        await CurrencyDisplay.LoadAsync();
        await LoadSelectorsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// This loads outlets and, for super admins, clients, picks an initial client, and lets
    /// ApplyClientScope pick the outlet.
    /// </summary>
    private async Task LoadSelectorsAsync()
    {
        var outlets = await OwnerAdminApiClient.GetOutletsAsync();
        // The outlet error is stored first, and the client error uses ??=, so when both fail the
        // outlet message is the one shown.
        _errorMessage = outlets.ErrorMessage;
        // A null payload becomes an empty list, and inactive outlets are dropped.
        _allOutlets = (outlets.Data ?? [])
            .Where(o => o.IsActive)
            .OrderBy(o => o.Name)
            .ToList();

        if (_isSuperAdmin)
        {
            var clients = await OwnerAdminApiClient.GetClientsAsync();
            _errorMessage ??= clients.ErrorMessage;
            _clients = (clients.Data ?? [])
                .Where(c => c.IsActive)
                .OrderBy(c => c.Name)
                .ToList();
            // A positive clientId in the query selects that client. If it is not among the active
            // clients the result is null, and ApplyClientScope then offers every outlet. Without
            // the parameter, the alphabetically first client is chosen.
            _selectedClient = ClientId.HasValue && ClientId.Value > 0
                ? _clients.FirstOrDefault(c => c.Id == ClientId.Value)
                : _clients.FirstOrDefault();
        }
        else
        {
            // Non-super-admins have no client list and no selected client. Their tenant comes from
            // the query value in the API calls.
            _clients = [];
            _selectedClient = null;
        }

        // On the first load _selectedOutlet is null, so ApplyClientScope falls back to the first
        // outlet in scope.
        ApplyClientScope(_selectedClient, _selectedOutlet?.Id);
    }

    /// <summary>
    /// This fetches everything the page and its dialogs need for the current selection and replaces
    /// the cached lists. Exceptions are not caught here. The finally block only clears the loading
    /// flag, and callers decide how to report failures.
    /// </summary>
    private async Task LoadAsync()
    {
        _isLoadingCatalog = true;

        try
        {
            // Only the product query is narrowed to the outlet. Categories are fetched per tenant,
            // and ScopedCategories narrows them by outlet afterwards.
            var outletId = _selectedOutlet?.Id;
            var categories = await CategoriesApiClient.GetAllAsync(
                _selectedClient?.Id ?? ClientId,
                null);
            var products = await ProductsApiClient.GetAllAsync(
                search: null,
                categoryId: null,
                clientTenantId: _selectedClient?.Id ?? ClientId,
                outletId: outletId);
            // Variant names and units of measure are fetched without a client or outlet argument.
            var variantNames = await ProductsApiClient.GetVariantNamesAsync();
            var uoms = await ProductsApiClient.GetUomsAsync();
            var taxRules = await OwnerAdminApiClient.GetTaxRulesAsync(_selectedClient?.Id ?? ClientId);
            var compatibilityGroups = await ProductsApiClient.GetCompatibilityGroupsAsync(_selectedClient?.Id ?? ClientId);
            // The first non-null error in this order wins: categories, products, variant names,
            // UOMs, tax rules. A successful reload clears an older message.
            _errorMessage = categories.ErrorMessage ?? products.ErrorMessage ?? variantNames.ErrorMessage ?? uoms.ErrorMessage ?? taxRules.ErrorMessage;
            // Null payloads become empty lists, so the rendering code never has to handle a null
            // list.
            _categories = categories.Data ?? [];
            _products = products.Data ?? [];
            _variantNames = variantNames.Data ?? [];
            _uoms = uoms.Data ?? [];
            _taxRules = taxRules.Data ?? [];
            _compatibilityGroups = compatibilityGroups.Data ?? [];

            // When the chosen category is not in the new scope, the filter is dropped rather than
            // left showing an empty list. The field is written directly, and ClampPage below
            // handles the page index.
            if (_selectedCategoryId.HasValue && ScopedCategories.All(category => category.Id != _selectedCategoryId.Value))
            {
                _selectedCategoryId = null;
            }

            // The list may have shrunk. For example, index 4 with only 2 pages now becomes index
            // 1.
            ClampPage();
        }
        finally
        {
            // The flag is cleared even if an API call throws, so the pager and Reload button do
            // not stay disabled.
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// This opens the product editor for a new or existing model, then saves the returned DTO to
    /// the selected outlet and reloads. Both the Add button and the row edit buttons come here.
    /// </summary>
    private async Task OpenEditorAsync(ProductUpsertDto model)
    {
        // An outlet is required, because the saved DTO's OutletId is always set from it.
        if (_selectedOutlet is null)
        {
            Snackbar.Add("Select an outlet before creating products.", Severity.Warning);
            return;
        }

        // This resolves the tenant id in three steps: the selected client's id if positive, else
        // the outlet's client id if positive, else whatever the model already had. For example,
        // with no client and an outlet belonging to tenant 7, the model gets 7.
        model.ClientTenantId = _selectedClient?.Id > 0
            ? _selectedClient.Id
            : _selectedOutlet.ClientTenantId is > 0
                ? _selectedOutlet.ClientTenantId.Value
                : model.ClientTenantId;

        // Super admins get every active outlet to choose from, others only the scoped list. Shared
        // configuration is allowed unless connectivity mode is "LanOnly", and the business profile
        // is the client's if one is selected, else the workspace value.
        var parameters = new DialogParameters
        {
            ["Model"] = model,
            ["Categories"] = _categories,
            ["ClientOptions"] = _clients,
            ["OutletOptions"] = _isSuperAdmin ? _allOutlets : _outlets,
            ["SelectedOutletId"] = _selectedOutlet.Id,
            ["IsSuperAdmin"] = _isSuperAdmin,
            ["VariantNames"] = _variantNames.Select(name => name.Name).ToList(),
            ["Uoms"] = _uoms,
            ["TaxRules"] = _taxRules,
            ["CompatibilityGroups"] = _compatibilityGroups,
            ["CanManageSharedConfiguration"] = OutletConnectivity.Profile.Mode != "LanOnly",
            ["BusinessProfileCode"] = _selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode
        };
        // With no close button and backdrop click and Escape both off, the dialog closes only
        // through its own actions.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
            CloseButton = false,
            BackdropClick = false,
            CloseOnEscapeKey = false
        };

        var dialog = await DialogService.ShowAsync<ProductEditDialog>(string.Empty, parameters, options);
        var result = await dialog.Result;
        // Cancellation, a missing result, or a payload that is not a ProductUpsertDto leaves
        // everything untouched.
        if (result is null || result.Canceled || result.Data is not ProductUpsertDto dto)
        {
            return;
        }

        try
        {
            // Both flags are set and a render forced before the await, so the overlay and the list
            // loader are visible while the save runs.
            _isSavingProduct = true;
            _isLoadingCatalog = true;
            StateHasChanged();

            // If the dialog returned no positive tenant id, the selected outlet's tenant is used
            // instead.
            if (dto.ClientTenantId is not > 0)
            {
                dto.ClientTenantId = _selectedOutlet.ClientTenantId;
            }

            // The product is always saved against the currently selected outlet, whatever outlet
            // value the dialog returned.
            dto.OutletId = _selectedOutlet.Id;
            var saved = await ProductsApiClient.SaveAndReturnAsync(dto);
            // On failure the method returns inside try, so the finally block still clears both
            // flags.
            if (!saved.IsSuccess)
            {
                Snackbar.Add(saved.ErrorMessage ?? "Unable to save product.", Severity.Error);
                return;
            }

            Snackbar.Add("Product saved successfully.", Severity.Success);
            // FocusSavedProduct runs before LoadAsync so the reload already uses the saved
            // product's outlet and cleared filters, and the new product appears at the top under
            // Newest sort.
            FocusSavedProduct(saved.Data);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to save product because the POS API is not reachable.", Severity.Warning);
        }
        finally
        {
            // These run after LoadAsync has cleared its own flag too, so the loading state ends
            // here in every path.
            _isSavingProduct = false;
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// This opens the bulk import dialog for the selected outlet, sends the returned request to the
    /// API, focuses the last created product, and reports created and failed counts.
    /// </summary>
    private async Task OpenBulkImportAsync()
    {
        if (_selectedOutlet is null)
        {
            Snackbar.Add("Select an outlet before bulk adding products.", Severity.Warning);
            return;
        }

        // This is the selected client's id, else the outlet's tenant id. It can be null if neither
        // is known.
        var clientTenantId = _selectedClient?.Id ?? _selectedOutlet.ClientTenantId;

        // The labels use "Name (Code)". Without a selected client the label is the generic
        // "Assigned client".
        var parameters = new DialogParameters
        {
            ["ClientTenantId"] = clientTenantId,
            ["OutletId"] = _selectedOutlet.Id,
            ["ClientLabel"] = _selectedClient is null
                ? "Assigned client"
                : $"{_selectedClient.Name} ({_selectedClient.Code})",
            ["OutletLabel"] = $"{_selectedOutlet.Name} ({_selectedOutlet.Code})",
            ["BusinessProfileCode"] = _selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode,
            ["VariantNames"] = _variantNames.Select(name => name.Name).ToList(),
            ["ClientOptions"] = _clients,
            ["OutletOptions"] = _isSuperAdmin ? _allOutlets : _outlets,
            ["IsSuperAdmin"] = _isSuperAdmin,
            ["Categories"] = _categories,
            ["Uoms"] = _uoms,
            ["TaxRules"] = _taxRules,
            ["CompatibilityGroups"] = _compatibilityGroups,
            ["CanManageSharedConfiguration"] = OutletConnectivity.Profile.Mode != "LanOnly"
        };
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            CloseButton = false,
            BackdropClick = false,
            CloseOnEscapeKey = false
        };

        var dialog = await DialogService.ShowAsync<ProductBulkImportDialog>(
            "Bulk Add Products",
            parameters,
            options);
        var result = await dialog.Result;
        // Anything other than a non-cancelled ProductBulkImportRequestDto means nothing is
        // imported.
        if (result is null || result.Canceled || result.Data is not ProductBulkImportRequestDto request)
        {
            return;
        }

        try
        {
            // The same overlay and loader flags as the single save are used, with a render forced
            // before the API call.
            _isSavingProduct = true;
            _isLoadingCatalog = true;
            StateHasChanged();

            var response = await ProductsApiClient.BulkImportAsync(request);
            // A successful status with no data is treated as failure too, since the counts below
            // read response.Data.
            if (!response.IsSuccess || response.Data is null)
            {
                Snackbar.Add(response.ErrorMessage ?? "Unable to bulk import products.", Severity.Error);
                return;
            }

            // This picks the last successful row that returned a product. If every row failed it
            // is null, FocusSavedProduct does nothing, and the current filters are kept.
            var lastReturnedProduct = response.Data.Rows.LastOrDefault(row => row.Success && row.Product is not null)?.Product;

            FocusSavedProduct(lastReturnedProduct);
            await LoadAsync();
            // Partial success is a warning that includes both counts. For example, "8 product(s)
            // created. 2 row(s) need correction."
            if (response.Data.FailedCount > 0)
            {
                Snackbar.Add($"{response.Data.CreatedCount} product(s) created. {response.Data.FailedCount} row(s) need correction.", Severity.Warning);
            }
            else
            {
                Snackbar.Add($"{response.Data.CreatedCount} product(s) created successfully.", Severity.Success);
            }
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to bulk import products because the POS API is not reachable.", Severity.Warning);
        }
        finally
        {
            _isSavingProduct = false;
            _isLoadingCatalog = false;
        }
    }

    /// <summary>
    /// This asks for confirmation and then deletes by id. Unlike save, it does not show the saving
    /// overlay.
    /// </summary>
    private async Task DeleteAsync(int id)
    {
        // The product is looked up in the loaded list only to build the confirmation text. If it
        // is no longer there, nothing is sent to the API.
        var product = _products.FirstOrDefault(item => item.Id == id);
        if (product is null)
        {
            Snackbar.Add("Product not found in the current catalog list.", Severity.Warning);
            return;
        }

        // The message mentions active variants only when there are any. For example, with 3 active
        // variants it reads "Delete X and its 3 active variant(s)?".
        var activeVariantCount = ActiveVariants(product).Count;
        var message = activeVariantCount > 0
            ? $"Delete {product.Name} and its {activeVariantCount} active variant(s)? This removes the item from catalog, POS lookup, and menu assignment screens."
            : $"Delete {product.Name}? This removes the item from catalog, POS lookup, and menu assignment screens.";

        var confirmed = await DialogService.ShowAsync<ConfirmActionDialog>(
            "Confirm Delete",
            new DialogParameters<ConfirmActionDialog>
            {
                { dialog => dialog.Title, "Delete product?" },
                { dialog => dialog.Message, message },
                { dialog => dialog.ConfirmText, "Delete Product" },
                { dialog => dialog.CancelText, "Keep Product" },
                { dialog => dialog.Icon, ProductIcons.DeleteForever },
                { dialog => dialog.IconColor, Color.Error },
                { dialog => dialog.ConfirmColor, Color.Error }
            },
            new DialogOptions
            {
                CloseButton = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            });
        var result = await confirmed.Result;
        // Only a result whose Data is the boolean true proceeds. Null, false or any other payload
        // counts as cancel.
        if (result is null || result.Canceled || result.Data is not true)
        {
            return;
        }

        try
        {
            var deleted = await ProductsApiClient.DeleteAsync(id);
            if (!deleted.IsSuccess)
            {
                Snackbar.Add(deleted.ErrorMessage ?? "Unable to delete product.", Severity.Error);
                return;
            }

            // After a successful delete the catalog is reloaded, and ClampPage pulls the page back
            // if the last page became empty.
            Snackbar.Add("Product deleted.", Severity.Warning);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to delete product because the POS API is not reachable.", Severity.Warning);
        }
    }

    /// <summary>
    /// This copies a loaded product into the editor model. Blank FoodType, Uom and GstType get the
    /// defaults "Not specified", "Pc" and "CGST + SGST". The tenant falls back to the clientId
    /// query value. Unlike the list view, all variants are copied, including inactive ones.
    /// </summary>
    private ProductUpsertDto ToUpsertModel(ProductDto product)
    {
        return new ProductUpsertDto
        {
            Id = product.Id,
            ClientTenantId = product.ClientTenantId ?? ClientId,
            Name = product.Name,
            Barcode = product.Barcode,
            UniversalBarcode = product.UniversalBarcode,
            BrandName = product.BrandName,
            CompanyName = product.CompanyName,
            ProductCode = product.ProductCode,
            FoodType = string.IsNullOrWhiteSpace(product.FoodType) ? "Not specified" : product.FoodType,
            KitchenDepartment = product.KitchenDepartment,
            Uom = string.IsNullOrWhiteSpace(product.Uom) ? "Pc" : product.Uom,
            HsnCode = product.HsnCode,
            GstType = string.IsNullOrWhiteSpace(product.GstType) ? "CGST + SGST" : product.GstType,
            CategoryId = product.CategoryId,
            PurchasePrice = product.PurchasePrice,
            SellingPrice = product.SellingPrice,
            WholesalePrice = product.WholesalePrice,
            SpecialPrice = product.SpecialPrice,
            TaxRate = product.TaxRate,
            CessRate = product.CessRate,
            SalesCommissionPercent = product.SalesCommissionPercent,
            TrackStock = product.TrackStock,
            StockQuantity = product.StockQuantity,
            ReorderLevel = product.ReorderLevel,
            ReorderQuantity = product.ReorderQuantity,
            ExpiryAlertDays = product.ExpiryAlertDays,
            TrackingMode = product.TrackingMode,
            WarrantyMonths = product.WarrantyMonths,
            StorageLocation = product.StorageLocation,
            CompatibilityGroupId = product.CompatibilityGroupId,
            IsQuickItem = product.IsQuickItem,
            IsActive = product.IsActive,
            Variants = product.Variants
                .Select(variant => new ProductVariantUpsertDto
                {
                    Id = variant.Id,
                    Name = variant.Name,
                    Barcode = variant.Barcode,
                    UniversalBarcode = variant.UniversalBarcode,
                    PurchasePrice = variant.PurchasePrice,
                    SellingPrice = variant.SellingPrice,
                    TrackStock = variant.TrackStock,
                    StockQuantity = variant.StockQuantity,
                    ReorderLevel = variant.ReorderLevel,
                    IsDefault = variant.IsDefault,
                    IsActive = variant.IsActive
                })
                .ToList()
        };
    }

    /// <summary>
    /// A category with a parent shows as "Parent &gt; Name", for example "Drinks &gt; Tea". Only a
    /// null parent name gives the plain name.
    /// </summary>
    private string CategoryDisplayName(CategoryDto category)
    {
        return category.ParentCategoryName is null
            ? category.Name
            : $"{category.ParentCategoryName} > {category.Name}";
    }

    /// <summary>
    /// The search is a case-insensitive substring match. Blank search matches everything. Optional
    /// fields are checked for blank values before Contains is called. For example, "401" matches a
    /// barcode "84012" or a variant named "Size 401".
    /// </summary>
    private bool ProductMatchesSearch(ProductDto product)
    {
        if (string.IsNullOrWhiteSpace(_search))
        {
            return true;
        }

        return product.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
               || (!string.IsNullOrWhiteSpace(product.Barcode) && product.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.UniversalBarcode) && product.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.ProductCode) && product.ProductCode.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.StorageLocation) && product.StorageLocation.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.CompatibilityGroupCode) && product.CompatibilityGroupCode.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.CompatibilityGroupName) && product.CompatibilityGroupName.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || (!string.IsNullOrWhiteSpace(product.SupportedModels) && product.SupportedModels.Contains(_search, StringComparison.OrdinalIgnoreCase))
               || product.Variants.Any(variant =>
                   variant.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
                   || (!string.IsNullOrWhiteSpace(variant.Barcode) && variant.Barcode.Contains(_search, StringComparison.OrdinalIgnoreCase))
                   || (!string.IsNullOrWhiteSpace(variant.UniversalBarcode) && variant.UniversalBarcode.Contains(_search, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Quick keeps only quick items, Regular keeps only the others, and any other value keeps
    /// everything.
    /// </summary>
    private bool ProductMatchesScope(ProductDto product) => _productScope switch
    {
        ProductScopeMode.Quick => product.IsQuickItem,
        ProductScopeMode.Regular => !product.IsQuickItem,
        _ => true
    };

    /// <summary>
    /// This is called from the filter setters and picker handlers whenever the filtered list may
    /// change.
    /// </summary>
    private void ResetPage()
    {
        _pageIndex = 0;
    }

    /// <summary>
    /// The index is clamped into [0, TotalPages - 1]. Since TotalPages is at least 1, the upper
    /// bound is at least 0.
    /// </summary>
    private void ClampPage()
    {
        _pageIndex = Math.Min(_pageIndex, TotalPages - 1);
        _pageIndex = Math.Max(_pageIndex, 0);
    }

    /// <summary>
    /// The pager handlers below only move _pageIndex. The following render recomputes PagedProducts
    /// and the labels from it.
    /// </summary>
    private void FirstPage()
    {
        _pageIndex = 0;
    }

    /// <summary>
    /// This does nothing on page 1. The buttons are also disabled there.
    /// </summary>
    private void PreviousPage()
    {
        if (_pageIndex > 0)
        {
            _pageIndex--;
        }
    }

    /// <summary>
    /// This does nothing on the last page, using the same bound as isLastPage in RenderCatalog.
    /// </summary>
    private void NextPage()
    {
        if (_pageIndex < TotalPages - 1)
        {
            _pageIndex++;
        }
    }

    private void LastPage()
    {
        // TotalPages is at least 1, so this never produces a negative index.
        _pageIndex = TotalPages - 1;
    }

    /// <summary>
    /// Inactive variants are dropped. The default variant sorts first, because true orders above
    /// false when descending, and the rest follow by name.
    /// </summary>
    private static List<ProductVariantDto> ActiveVariants(ProductDto product)
    {
        return product.Variants
            .Where(variant => variant.IsActive)
            .OrderByDescending(variant => variant.IsDefault)
            .ThenBy(variant => variant.Name)
            .ToList();
    }

    /// <summary>
    /// Without active variants this shows the product's own selling price. Otherwise it shows the
    /// variant price range, for example variants at 120, 150 and 150 give "120 - 150" in display
    /// currency, and all at 120 give just "120".
    /// </summary>
    private string ProductPriceText(ProductDto product)
    {
        var variants = ActiveVariants(product);
        if (variants.Count == 0)
        {
            return CurrencyDisplay.Format(product.SellingPrice);
        }

        var minimum = variants.Min(variant => variant.SellingPrice);
        var maximum = variants.Max(variant => variant.SellingPrice);
        return minimum == maximum
            ? CurrencyDisplay.Format(minimum)
            : $"{CurrencyDisplay.Format(minimum)} - {CurrencyDisplay.Format(maximum)}";
    }

    /// <summary>
    /// Non-blank parts are joined with " | ". For example, brand "B1", UOM "Kg", tax type "IGST" at
    /// rate 18 give "B1 | UOM Kg | IGST 18%". The rate uses "0.##", so 12.50 prints as "12.5".
    /// </summary>
    private static string ProductMasterMeta(ProductDto product)
    {
        var values = new[]
        {
            product.BrandName,
            string.IsNullOrWhiteSpace(product.Uom) ? string.Empty : $"UOM {product.Uom}",
            string.IsNullOrWhiteSpace(product.HsnCode) ? string.Empty : $"HSN {product.HsnCode}",
            string.IsNullOrWhiteSpace(product.StorageLocation) ? string.Empty : product.StorageLocation,
            string.IsNullOrWhiteSpace(product.CompatibilityGroupCode) ? string.Empty : $"Fitment {product.CompatibilityGroupCode}",
            product.TaxRate > 0 ? $"{product.GstType} {product.TaxRate.ToString("0.##", CultureInfo.CurrentCulture)}%" : string.Empty
        };

        return string.Join(" | ", values.Where(value => !string.IsNullOrWhiteSpace(value)));
    }

    /// <summary>
    /// A blank barcode is shown as "Auto".
    /// </summary>
    private static string BarcodeText(string? barcode)
    {
        return string.IsNullOrWhiteSpace(barcode) ? "Auto" : barcode;
    }

    /// <summary>
    /// When a universal barcode exists it is trimmed and appended, so a null barcode with universal
    /// " 890 " shows "Auto / 890".
    /// </summary>
    private static string BarcodeSummary(string? barcode, string? universalBarcode)
    {
        return string.IsNullOrWhiteSpace(universalBarcode)
            ? BarcodeText(barcode)
            : $"{BarcodeText(barcode)} / {universalBarcode.Trim()}";
    }

    /// <summary>
    /// The extra "last-saved" class is added only to the row whose id matches _lastSavedProductId.
    /// </summary>
    private string ProductRowClass(ProductDto product)
    {
        return _lastSavedProductId == product.Id ? "product-list-row product-row last-saved" : "product-list-row product-row";
    }

    /// <summary>
    /// This resets filters so a just-saved product is easy to find, and moves the scope to its
    /// outlet. Fields are written directly, bypassing the setters, and the caller's LoadAsync then
    /// reloads with this scope. A null product changes nothing.
    /// </summary>
    private void FocusSavedProduct(ProductDto? product)
    {
        if (product is null)
        {
            return;
        }

        _lastSavedProductId = product.Id;
        _search = null;
        _selectedCategoryId = null;
        _productScope = ProductScopeMode.All;
        _sortMode = ProductSortMode.Newest;
        _pageIndex = 0;

        // The scope moves only if the product reports a positive outlet id that exists in
        // _allOutlets. Otherwise the current client and outlet stay.
        if (product.OutletId is > 0)
        {
            var targetOutlet = _allOutlets.FirstOrDefault(outlet => outlet.Id == product.OutletId.Value);
            if (targetOutlet is not null)
            {
                // Super admins also switch to the outlet's client. If that client is not in the
                // list, the current client is kept.
                if (_isSuperAdmin && targetOutlet.ClientTenantId is > 0)
                {
                    _selectedClient = _clients.FirstOrDefault(client => client.Id == targetOutlet.ClientTenantId.Value) ?? _selectedClient;
                }

                ApplyClientScope(_selectedClient, targetOutlet.Id);
            }
        }
    }

    /// <summary>
    /// This sets the client and rebuilds the outlet list for it, then picks the outlet. The
    /// preferred id wins if it is in the new list. Otherwise the current outlet is kept when still
    /// in scope, and as a last resort the first outlet is used. An empty list leaves no outlet
    /// selected.
    /// </summary>
    private void ApplyClientScope(ClientTenantDto? client, int? preferredOutletId = null)
    {
        _selectedClient = client;
        // Non-super-admins, and super admins with no client selected, get every active outlet.
        // Otherwise only outlets whose tenant matches the client are kept.
        _outlets = _allOutlets
            .Where(outlet => !_isSuperAdmin
                             || _selectedClient is null
                             || outlet.ClientTenantId == _selectedClient.Id)
            .OrderBy(outlet => outlet.Name)
            .ToList();
        // A preferred id that is not in the scoped list gives null here. The line after it then
        // falls back to the first outlet.
        _selectedOutlet = preferredOutletId is > 0
            ? _outlets.FirstOrDefault(outlet => outlet.Id == preferredOutletId.Value)
            : _selectedOutlet is null
                ? null
                : _outlets.FirstOrDefault(outlet => outlet.Id == _selectedOutlet.Id);
        _selectedOutlet ??= _outlets.FirstOrDefault();
    }

    /// <summary>
    /// No preferred outlet is passed, so the current outlet survives only if it belongs to the new
    /// client. The catalog then reloads from page 1.
    /// </summary>
    private async Task OnClientChangedAsync(ClientTenantDto? client)
    {
        ApplyClientScope(client);
        ResetPage();
        await LoadAsync();
    }

    /// <summary>
    /// This stores the chosen outlet. If the outlet has a tenant, the matching client is selected
    /// when one exists in _clients and the scope is rebuilt around the outlet. Non-super-admins
    /// have an empty _clients, so their client stays null.
    /// </summary>
    private async Task OnOutletChangedAsync(OutletDto? outlet)
    {
        _selectedOutlet = outlet;
        if (_selectedOutlet?.ClientTenantId is > 0)
        {
            _selectedClient = _clients.FirstOrDefault(client => client.Id == _selectedOutlet.ClientTenantId.Value)
                              ?? _selectedClient;
            ApplyClientScope(_selectedClient, _selectedOutlet.Id);
        }

        ResetPage();
        await LoadAsync();
    }

    /// <summary>
    /// This filters the in-memory client list by name, code, contact, owner or city. When the text
    /// equals the label of the selected client, which is what the box shows after a pick, the full
    /// list is returned instead of just that one client.
    /// </summary>
    private Task<IEnumerable<ClientTenantDto>> SearchClientsAsync(string? value, CancellationToken cancellationToken)
    {
        IEnumerable<ClientTenantDto> clients = _clients;
        if (!string.IsNullOrWhiteSpace(value) && !string.Equals(value, FormatClientLabel(_selectedClient), StringComparison.OrdinalIgnoreCase))
        {
            clients = clients.Where(client =>
                client.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.ContactName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.OwnerDisplayName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        // The result is capped at 50 to match the autocomplete's MaxItems.
        return Task.FromResult(clients.Take(50));
    }

    /// <summary>
    /// This works the same way as SearchClientsAsync over the client-scoped _outlets, matching
    /// name, code or city, and ignoring text equal to the selected outlet's label.
    /// </summary>
    private Task<IEnumerable<OutletDto>> SearchOutletsAsync(string? value, CancellationToken cancellationToken)
    {
        IEnumerable<OutletDto> outlets = _outlets;
        if (!string.IsNullOrWhiteSpace(value) && !string.Equals(value, FormatOutletLabel(_selectedOutlet), StringComparison.OrdinalIgnoreCase))
        {
            outlets = outlets.Where(outlet =>
                outlet.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(outlets.Take(50));
    }

    /// <summary>
    /// The label is "Name (Code)", or empty for null. The search functions compare typed text
    /// against it.
    /// </summary>
    private static string FormatClientLabel(ClientTenantDto? client)
    {
        return client is null ? string.Empty : $"{client.Name} ({client.Code})";
    }

    private static string FormatOutletLabel(OutletDto? outlet)
    {
        return outlet is null ? string.Empty : $"{outlet.Name} ({outlet.Code})";
    }

    /// <summary>
    /// Products with active variants show only a variant-count chip, since stock lives on the
    /// variants. Otherwise the chip is Info when stock is not tracked, Warning at or below the
    /// reorder level, and Success above it.
    /// </summary>
    private RenderFragment StockBadge(ProductDto product)
    {
        return builder =>
        {
            var variants = ActiveVariants(product);
            if (variants.Count > 0)
            {
                builder.OpenComponent<MudChip<string>>(0);
                builder.AddAttribute(1, nameof(MudChip<string>.Color), Color.Secondary);
                builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Outlined);
                builder.AddAttribute(3, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
                {
                    chipBuilder.AddContent(4, $"{variants.Count} variants");
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudChip<string>>(5);
            // The comparison is inclusive. For example, stock 5 with reorder level 5 is Warning,
            // and stock 6 is Success.
            builder.AddAttribute(6, nameof(MudChip<string>.Color), !product.TrackStock
                ? Color.Info
                : product.StockQuantity <= product.ReorderLevel
                    ? Color.Warning
                    : Color.Success);
            builder.AddAttribute(7, nameof(MudChip<string>.Variant), Variant.Outlined);
            builder.AddAttribute(8, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
            {
                // The cast to object lets the conditional mix the "Not tracked" text with the
                // numeric quantity.
                chipBuilder.AddContent(9, !product.TrackStock ? "Not tracked" : (object)product.StockQuantity);
            }));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// This uses the same color rules as the product chip, applied to one variant's own stock and
    /// reorder level, in the small size.
    /// </summary>
    private RenderFragment StockBadge(ProductVariantDto variant)
    {
        return builder =>
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, nameof(MudChip<string>.Color), !variant.TrackStock
                ? Color.Info
                : variant.StockQuantity <= variant.ReorderLevel
                    ? Color.Warning
                    : Color.Success);
            builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Outlined);
            builder.AddAttribute(3, nameof(MudChip<string>.Size), Size.Small);
            builder.AddAttribute(4, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
            {
                chipBuilder.AddContent(5, !variant.TrackStock ? "Not tracked" : (object)variant.StockQuantity);
            }));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// Active items get a green filled chip and inactive ones the default color.
    /// </summary>
    private RenderFragment StatusBadge(bool isActive)
    {
        return builder =>
        {
            builder.OpenComponent<MudChip<string>>(0);
            builder.AddAttribute(1, nameof(MudChip<string>.Color), isActive ? Color.Success : Color.Default);
            builder.AddAttribute(2, nameof(MudChip<string>.Variant), Variant.Filled);
            builder.AddAttribute(3, nameof(MudChip<string>.Size), Size.Small);
            builder.AddAttribute(4, nameof(MudChip<string>.ChildContent), (RenderFragment)(chipBuilder =>
            {
                chipBuilder.AddContent(5, isActive ? "Active" : "Inactive");
            }));
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// With a positive clientId query value this returns to that client in the clients section.
    /// Otherwise it goes to the menus section.
    /// </summary>
    private void BackToOwnerAdmin()
    {
        NavigationManager.NavigateTo(
            ClientId is > 0
                ? $"/owner-admin?section=clients&clientId={ClientId.Value}"
                : "/owner-admin?section=menus",
            forceLoad: false);
    }

    /// <summary>
    /// Access is granted to super admins, the "OWNER" role, or a permission claim for products
    /// management or general masters management. The wildcard in HasPermission also passes.
    /// </summary>
    private static bool CanManageProducts(System.Security.Claims.ClaimsPrincipal user)
    {
        return IsSuperAdmin(user)
               || user.IsInRole("OWNER")
               || HasPermission(user, "masters.products.manage")
               || HasPermission(user, "masters.manage");
    }

    /// <summary>
    /// This is true for the "SuperAdmin" role, or for a "user_type" claim equal to "SuperAdmin" in
    /// any letter case.
    /// </summary>
    private static bool IsSuperAdmin(System.Security.Claims.ClaimsPrincipal user)
    {
        return user.IsInRole("SuperAdmin")
               || string.Equals(user.FindFirst("user_type")?.Value, "SuperAdmin", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This looks only at claims of type "permission". A value of "*" grants every permission, and
    /// other values are compared case-insensitively.
    /// </summary>
    private static bool HasPermission(System.Security.Claims.ClaimsPrincipal user, string permission)
    {
        return user.HasClaim(claim =>
            claim.Type == "permission" &&
            (claim.Value == "*" || string.Equals(claim.Value, permission, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Every mode ends with CreatedAt then Id descending, so equal names or categories still sort
    /// in a stable, newest-first order. Newest and any unknown mode use the last branch, where name
    /// only breaks exact ties of date and id.
    /// </summary>
    private static IOrderedEnumerable<ProductDto> SortForProductPage(IEnumerable<ProductDto> products, string sortMode)
    {
        return sortMode switch
        {
            ProductSortMode.NameAsc => products
                .OrderBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(product => product.CreatedAt)
                .ThenByDescending(product => product.Id),
            ProductSortMode.NameDesc => products
                .OrderByDescending(product => product.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(product => product.CreatedAt)
                .ThenByDescending(product => product.Id),
            ProductSortMode.CategoryAsc => products
                .OrderBy(product => product.CategoryName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(product => product.CreatedAt)
                .ThenByDescending(product => product.Id),
            ProductSortMode.CategoryDesc => products
                .OrderByDescending(product => product.CategoryName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(product => product.CreatedAt)
                .ThenByDescending(product => product.Id),
            _ => products
                .OrderByDescending(product => product.CreatedAt)
                .ThenByDescending(product => product.Id)
                .ThenBy(product => product.Name, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// These are the values of the View select. The ProductScope setter and ProductMatchesScope
    /// accept only these.
    /// </summary>
    private static class ProductScopeMode
    {
        public const string All = "all";
        public const string Quick = "quick";
        public const string Regular = "regular";
    }

    /// <summary>
    /// These are the values of the Sort select. The SortMode setter validates against them and
    /// SortForProductPage switches on them.
    /// </summary>
    private static class ProductSortMode
    {
        public const string Newest = "newest";
        public const string NameAsc = "name_asc";
        public const string NameDesc = "name_desc";
        public const string CategoryAsc = "category_asc";
        public const string CategoryDesc = "category_desc";
    }

    /// <summary>
    /// These are SVG markup strings passed as the Icon or StartIcon parameter of MudBlazor
    /// components on this page.
    /// </summary>
    private static class ProductIcons
    {
        public const string Inventory = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M20,2H4C3,2,2,2.9,2,4v3.01C2,7.73,2.43,8.35,3,8.7V20c0,1.1,1.1,2,2,2h14c0.9,0,2-0.9,2-2V8.7c0.57-0.35,1-0.97,1-1.69V4 C22,2.9,21,2,20,2z M15,14H9v-2h6V14z M20,7H4V4h16V7z\"/></g>";
        public const string Category = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2l-5.5 9h11z\"/><circle cx=\"17.5\" cy=\"17.5\" r=\"4.5\"/><path d=\"M3 13.5h8v8H3z\"/>";
        public const string Tune = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17v2h6v-2H3zM3 5v2h10V5H3zm10 16v-2h8v-2h-8v-2h-2v6h2zM7 9v2H3v2h4v2h2V9H7zm14 4v-2H11v2h10zm-6-4h2V7h4V5h-4V3h-2v6z\"/>";
        public const string InventoryOutlined = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 2H4c-1 0-2 .9-2 2v3.01c0 .72.43 1.34 1 1.69V20c0 1.1 1.1 2 2 2h14c.9 0 2-.9 2-2V8.7c.57-.35 1-.97 1-1.69V4c0-1.1-1-2-2-2zm-5 12H9v-2h6v2zm5-7H4V4l16-.02V7z\"/>";
        public const string ArrowBack = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";
        public const string UploadFile = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-1.99.9-1.99 2L4 20c0 1.1.89 2 1.99 2H18c1.1 0 2-.9 2-2V8l-6-6zm4 18H6V4h7v5h5v11zM8 15.01l1.41 1.41L11 14.84V19h2v-4.16l1.59 1.59L16 15.01 12.01 11z\"/>";
        public const string Add = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        public const string Refresh = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
        public const string Business = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M17,11V3H7v4H3v14h8v-4h2v4h8V11H17z M7,19H5v-2h2V19z M7,15H5v-2h2V15z M7,11H5V9h2V11z M11,15H9v-2h2V15z M11,11H9V9h2 V11z M11,7H9V5h2V7z M15,15h-2v-2h2V15z M15,11h-2V9h2V11z M15,7h-2V5h2V7z M19,19h-2v-2h2V19z M19,15h-2v-2h2V15z\"/></g>";
        public const string Store = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M21.9,8.89l-1.05-4.37c-0.22-0.9-1-1.52-1.91-1.52H5.05C4.15,3,3.36,3.63,3.15,4.52L2.1,8.89 c-0.24,1.02-0.02,2.06,0.62,2.88C2.8,11.88,2.91,11.96,3,12.06V19c0,1.1,0.9,2,2,2h14c1.1,0,2-0.9,2-2v-6.94 c0.09-0.09,0.2-0.18,0.28-0.28C21.92,10.96,22.15,9.91,21.9,8.89z M18.91,4.99l1.05,4.37c0.1,0.42,0.01,0.84-0.25,1.17 C19.57,10.71,19.27,11,18.77,11c-0.61,0-1.14-0.49-1.21-1.14L16.98,5L18.91,4.99z M13,5h1.96l0.54,4.52 c0.05,0.39-0.07,0.78-0.33,1.07C14.95,10.85,14.63,11,14.22,11C13.55,11,13,10.41,13,9.69V5z M8.49,9.52L9.04,5H11v4.69 C11,10.41,10.45,11,9.71,11c-0.34,0-0.65-0.15-0.89-0.41C8.57,10.3,8.45,9.91,8.49,9.52z M4.04,9.36L5.05,5h1.97L6.44,9.86 C6.36,10.51,5.84,11,5.23,11c-0.49,0-0.8-0.29-0.93-0.47C4.03,10.21,3.94,9.78,4.04,9.36z M5,19v-6.03C5.08,12.98,5.15,13,5.23,13 c0.87,0,1.66-0.36,2.24-0.95c0.6,0.6,1.4,0.95,2.31,0.95c0.87,0,1.65-0.36,2.23-0.93c0.59,0.57,1.39,0.93,2.29,0.93 c0.84,0,1.64-0.35,2.24-0.95c0.58,0.59,1.37,0.95,2.24,0.95c0.08,0,0.15-0.02,0.23-0.03V19H5z\"/></g></g>";
        public const string Search = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
        public const string FirstPage = "<path d=\"M18.41 16.59L13.82 12l4.59-4.59L17 6l-6 6 6 6zM6 6h2v12H6z\"/><path d=\"M24 24H0V0h24v24z\" fill=\"none\"/>";
        public const string ChevronLeft = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
        public const string ChevronRight = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
        public const string LastPage = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M5.59 7.41L10.18 12l-4.59 4.59L7 18l6-6-6-6zM16 6h2v12h-2z\"/>";
        public const string Bolt = "<path d=\"M11 21h-1l1-7H7.5c-.58 0-.57-.32-.38-.66.19-.34.05-.08.07-.12C8.48 10.94 10.42 7.54 13 3h1l-1 7h3.5c.49 0 .56.33.47.51l-.07.15C12.96 17.55 11 21 11 21z\"/>";
        public const string CheckCircle = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
        public const string Edit = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        public const string Delete = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
        public const string DeleteForever = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>";
    }
}
