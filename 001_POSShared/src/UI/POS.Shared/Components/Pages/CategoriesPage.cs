/*
 * Provides the `/categories` admin page, where a user picks a client (super admins only) and an
 * outlet, then views, creates, edits and deletes that outlet's product categories. The markup is
 * built by hand in `BuildRenderTree`, which reads the page fields and the derived
 * `FilteredCategories` rows. `OnInitializedAsync` checks the user's claims and may redirect away;
 * otherwise it fills the client and outlet lists with `LoadSelectorsAsync` and then fetches
 * categories with `LoadAsync`. That order is required, because `LoadAsync` reads the outlet that
 * the selector step chose. Picker changes go through `SetClientScope` or `SetOutletScope` and then
 * reload. The add, edit and delete actions open MudBlazor dialogs, save through
 * `CategoriesApiClient` and then reload the list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Models;
using POS.Shared.Services;
using System.Net.Http;
using System.Security.Claims;

namespace POS.Shared.Components.Pages;

/// <summary>
/// `[Authorize]` only asks for a signed-in user. The finer role and permission check runs in
/// `OnInitializedAsync`, which redirects to the root when it fails.
/// </summary>
[Authorize]
[Route("/categories")]
[Layout(typeof(PosMainLayout))]
public class CategoriesPage : ComponentBase
{
    /// <summary>
    /// Awaited with the null-forgiving operator in `OnInitializedAsync`, so the page expects an
    /// authentication state to be cascaded to it.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationStateTask { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// `WorkspaceApiClient` is called only for users who are not super admins.
    /// `OwnerAdminApiClient` supplies the client and outlet lists, and `CategoriesApiClient` does
    /// the category reads, saves and deletes.
    /// </summary>
    [Inject] private WorkspaceApiClient WorkspaceApiClient { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private CategoriesApiClient CategoriesApiClient { get; set; } = default!;
    /// <summary>
    /// The two query values act only as starting preferences in `LoadSelectorsAsync` while nothing
    /// is selected yet. `ClientId` also stands in for the client id whenever no client object is
    /// selected.
    /// </summary>
    [SupplyParameterFromQuery(Name = "clientId")] public int? ClientId { get; set; }
    [SupplyParameterFromQuery(Name = "outletId")] public int? OutletId { get; set; }

    /// <summary>
    /// The flat category list for the selected outlet, exactly as the API returned it. It is
    /// replaced wholesale on each load rather than edited, and the parent-then-child row order is
    /// derived from it at render time.
    /// </summary>
    private List<CategoryDto> _categories = new();
    /// <summary>
    /// Holds active clients sorted by name. When none are available, `LoadSelectorsAsync` fills it
    /// with entries built from the outlets' client ids.
    /// </summary>
    private List<ClientTenantDto> _clients = new();
    /// <summary>
    /// Holds every active outlet returned by the API, across clients, sorted by name. `_outlets`
    /// below is the subset for the selected client and is what the outlet picker searches.
    /// </summary>
    private List<OutletDto> _allOutlets = new();
    private List<OutletDto> _outlets = new();
    /// <summary>
    /// The fallback business profile code. For users who are not super admins it is replaced by the
    /// workspace's code, and it is used whenever the selected client supplies no profile code of
    /// its own.
    /// </summary>
    private string _workspaceBusinessProfileCode = "GENERAL_RETAIL";
    /// <summary>
    /// The text typed in the Find box. It filters only the rows already loaded and triggers no API
    /// call.
    /// </summary>
    private string? _search;
    private ClientTenantDto? _selectedClient;
    private OutletDto? _selectedOutlet;
    private bool _isSuperAdmin;
    /// <summary>
    /// Set while categories are being fetched, and also during saves and deletes. While set, the
    /// table is swapped for a spinner and the Reload button is disabled.
    /// </summary>
    private bool _isLoadingCategories;
    /// <summary>
    /// Set only while `OpenEditorAsync` is saving. It shows the save banner and disables both Add
    /// and Reload.
    /// </summary>
    private bool _isSavingCategory;
    /// <summary>
    /// Shown by `ApiUnavailableAlert`. `LoadSelectorsAsync` writes it only when it is still null,
    /// while `LoadAsync` overwrites it on every fetch, so a successful category load replaces an
    /// earlier message with the new result's value.
    /// </summary>
    private string? _errorMessage;

    /// <summary>
    /// Yields 0 when no outlet is selected. `ToUpsertModel` uses it as the fallback outlet id.
    /// </summary>
    private int _selectedOutletId => _selectedOutlet?.Id ?? 0;
    /// <summary>
    /// Falls back to the `clientId` query value when no client object is selected. For example,
    /// with no match in `_clients` and `?clientId=7`, the API calls and the Back link use 7.
    /// </summary>
    private int? _selectedClientId => _selectedClient?.Id ?? ClientId;
    private bool CanCreateCategory => _selectedOutlet != null;
    /// <summary>
    /// Supplies the page title, description and singular noun. The profile code comes from the
    /// selected client first and the workspace second.
    /// </summary>
    private ProductCategoryProfileGuide CategoryGuide =>
        ProductCategoryProfileGuide.For(_selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode);
    private string SelectedOutletName =>
        _selectedOutlet == null
            ? "selected outlet"
            : $"{_selectedOutlet.Name} ({_selectedOutlet.Code})";
    private string ContextTitle =>
        _selectedOutlet == null
            ? "Choose client and outlet"
            : $"Configuring {SelectedOutletName}";
    private string ContextSubtitle =>
        _selectedOutlet == null
            ? "Categories are outlet-specific. Select a client first, then an outlet."
            : "Parent and sub-categories created here belong only to this outlet.";
    /// <summary>
    /// Counts the rows that pass the current search, not every category of the outlet.
    /// </summary>
    private string RowsLabel => $"{FilteredCategories.Count()} record(s)";

    /// <summary>
    /// `BuildFilteredCategoryTreeRows` is an iterator, so every use of this property during a
    /// render (the counts, `Any`, `Sum` and the table's `Items`) reruns the whole tree walk against
    /// the current `_search`.
    /// </summary>
    private IEnumerable<CategoryDto> FilteredCategories => BuildFilteredCategoryTreeRows();

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diff matches frames between renders by
    /// them. A new element needs its own unused number, and a number must stay the same for the
    /// same call site. Lambdas that receive their own builder (cell, content, actions) count their
    /// sequence numbers separately.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "category-admin-page-v2");
        builder.OpenComponent<ApiUnavailableAlert>(2);
        builder.AddComponentParameter(3, "Message", _errorMessage);
        builder.CloseComponent();

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "category-hero-v2");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "category-hero-copy-v2");
        builder.AddMarkupContent(9, "<span class=\"category-eyebrow-v2\">Profile-aware catalog setup</span>\n            ");
        builder.OpenElement(10, "h1");
        builder.AddContent(11, CategoryGuide.PageTitle);
        builder.CloseElement();
        builder.OpenElement(13, "p");
        builder.AddContent(14, CategoryGuide.Description);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "category-hero-actions-v2");
        builder.OpenComponent<MudButton>(18);
        builder.AddComponentParameter(19, "Variant", Variant.Outlined);
        builder.AddComponentParameter(20, "Color", Color.Default);
        builder.AddComponentParameter(21, "StartIcon", Icons.Material.Filled.ArrowBack);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToOwnerAdmin));
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(content => content.AddContent(24, "Back")));
        builder.CloseComponent();
        builder.OpenComponent<MudButton>(26);
        builder.AddComponentParameter(27, "Variant", Variant.Filled);
        builder.AddComponentParameter(28, "Color", Color.Primary);
        builder.AddComponentParameter(29, "StartIcon", Icons.Material.Filled.Add);
        // Add is disabled until an outlet is chosen and while a save runs. `OpenEditorAsync`
        // repeats the outlet check in case it is reached anyway.
        builder.AddComponentParameter(30, "Disabled", !CanCreateCategory || _isSavingCategory);
        // Opens the editor with a new model, whose default `Id` of 0 makes `OpenEditorAsync` title
        // the dialog "Add" and take the create path after saving.
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OpenEditorAsync(new CategoryUpsertDto()))));
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(33, "Add ");
            content.AddContent(34, CategoryGuide.Singular);
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "section");
        builder.AddAttribute(37, "class", "category-filter-card-v2");
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "category-filter-title-v2");
        builder.OpenElement(40, "div");
        builder.AddMarkupContent(41, "<span class=\"category-eyebrow-v2\">Scope</span>\n                ");
        builder.OpenElement(42, "strong");
        builder.AddContent(43, _isSuperAdmin ? "Choose client and outlet" : "Choose outlet");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "<small>Categories load for the selected outlet only.</small>");
        builder.CloseElement();

        builder.OpenElement(47, "div");
        // The `owner-scope` class switches the CSS grid from four columns to three, because the
        // client picker is omitted for users who are not super admins.
        builder.AddAttribute(48, "class", $"category-selector-grid-v2 {(_isSuperAdmin ? null : "owner-scope")}");
        if (_isSuperAdmin)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "category-scope-field-v2");
            builder.AddMarkupContent(51, "<label>Client</label>\n                    ");
            builder.OpenComponent<MudAutocomplete<ClientTenantDto>>(52);
            builder.AddComponentParameter(53, "Value", _selectedClient);
            // Choosing or clearing a client calls `OnClientChangedAsync`, which rescopes the
            // outlet list, may change the selected outlet and then refetches categories.
            builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<ClientTenantDto>(this, OnClientChangedAsync));
            builder.AddComponentParameter(55, "Placeholder", "Search client");
            builder.AddComponentParameter(56, "Variant", Variant.Text);
            builder.AddComponentParameter(57, "Margin", Margin.Dense);
            // Filtering runs in memory over `_clients`. `MaxItems` of 50 matches the `Take(50)` in
            // `SearchClientsAsync`.
            builder.AddComponentParameter(58, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<ClientTenantDto>>>(SearchClientsAsync));
            builder.AddComponentParameter(59, "ToStringFunc", (Func<ClientTenantDto, string>)FormatClientLabel);
            builder.AddComponentParameter(60, "Clearable", true);
            // With zero minimum characters and open-on-focus, the list appears as soon as the
            // field gets focus. `SearchClientsAsync` then returns the unfiltered list when the
            // text is empty or equals the selected client's label.
            builder.AddComponentParameter(61, "MinCharacters", 0);
            builder.AddComponentParameter(62, "MaxItems", (int?)50);
            builder.AddComponentParameter(63, "OpenOnFocus", true);
            builder.AddComponentParameter(64, "SelectOnActivation", true);
            builder.AddComponentParameter(65, "ResetValueOnEmptyText", false);
            builder.AddComponentParameter(66, "Strict", false);
            builder.AddComponentParameter(67, "CoerceText", false);
            builder.AddComponentParameter(68, "Adornment", Adornment.Start);
            builder.AddComponentParameter(69, "AdornmentIcon", Icons.Material.Filled.Apartment);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "category-scope-field-v2");
        builder.AddMarkupContent(72, "<label>Outlet</label>\n                ");
        builder.OpenComponent<MudAutocomplete<OutletDto>>(73);
        builder.AddComponentParameter(74, "Value", _selectedOutlet);
        // Choosing or clearing an outlet calls `OnOutletChangedAsync`, which can also switch the
        // selected client to the outlet's owner.
        builder.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<OutletDto>(this, OnOutletChangedAsync));
        builder.AddComponentParameter(76, "Placeholder", "Search outlet");
        builder.AddComponentParameter(77, "Variant", Variant.Text);
        builder.AddComponentParameter(78, "Margin", Margin.Dense);
        // `SearchOutletsAsync` searches `_outlets`, so a super admin only sees outlets of the
        // selected client, or all outlets when no client is selected.
        builder.AddComponentParameter(79, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<OutletDto>>>(SearchOutletsAsync));
        builder.AddComponentParameter(80, "ToStringFunc", (Func<OutletDto, string>)FormatOutletLabel);
        builder.AddComponentParameter(81, "Clearable", true);
        builder.AddComponentParameter(82, "MinCharacters", 0);
        builder.AddComponentParameter(83, "MaxItems", (int?)50);
        builder.AddComponentParameter(84, "OpenOnFocus", true);
        builder.AddComponentParameter(85, "SelectOnActivation", true);
        builder.AddComponentParameter(86, "ResetValueOnEmptyText", false);
        builder.AddComponentParameter(87, "Strict", false);
        builder.AddComponentParameter(88, "CoerceText", false);
        builder.AddComponentParameter(89, "Adornment", Adornment.Start);
        builder.AddComponentParameter(90, "AdornmentIcon", Icons.Material.Filled.Storefront);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "category-scope-field-v2 category-search-field-v2");
        builder.AddMarkupContent(94, "<label>Find</label>\n                ");
        builder.OpenComponent<MudTextField<string>>(95);
        builder.AddComponentParameter(96, "Placeholder", "Search categories");
        builder.AddComponentParameter(97, "Immediate", true);
        builder.AddComponentParameter(98, "Variant", Variant.Text);
        builder.AddComponentParameter(99, "Margin", Margin.Dense);
        builder.AddComponentParameter(100, "Adornment", Adornment.Start);
        builder.AddComponentParameter(101, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(102, "Value", _search);
        // `Immediate` updates `_search` on each keystroke. The table, counts and summary metrics
        // all recompute on the next render.
        builder.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "category-scope-action-v2");
        builder.OpenComponent<MudButton>(107);
        builder.AddComponentParameter(108, "Variant", Variant.Filled);
        builder.AddComponentParameter(109, "Color", Color.Primary);
        builder.AddComponentParameter(110, "StartIcon", Icons.Material.Filled.Refresh);
        // Disabled while a fetch or a save runs, so a reload cannot start alongside either.
        builder.AddComponentParameter(111, "Disabled", _isLoadingCategories || _isSavingCategory);
        // `ReloadAsync` refetches both selector lists and the categories. The current client and
        // outlet are kept when they still exist in the fresh lists.
        builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
        builder.AddComponentParameter(113, "ChildContent", (RenderFragment)(content => content.AddContent(114, "Reload")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "category-search-hint-v2");
        builder.AddMarkupContent(118, "<span class=\"material-icons\">manage_search</span>\n            ");
        builder.OpenElement(119, "span");
        builder.AddContent(120, _isSuperAdmin
            ? "Click a field and start typing. Outlet results are filtered by the selected client."
            : "Click the outlet field and start typing. Categories load for your assigned outlet.");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(122, "div");
        // The `needs-selection` class gives the strip amber styling while no outlet is chosen, and
        // `ready` is used otherwise.
        builder.AddAttribute(123, "class", $"category-context-strip-v2 {(_selectedOutlet == null ? "needs-selection" : "ready")}");
        builder.OpenElement(124, "span");
        builder.AddAttribute(125, "class", "material-icons");
        builder.AddContent(126, _selectedOutlet == null ? "info" : "verified");
        builder.CloseElement();
        builder.OpenElement(128, "div");
        builder.OpenElement(129, "strong");
        builder.AddContent(130, ContextTitle);
        builder.CloseElement();
        builder.OpenElement(132, "small");
        builder.AddContent(133, ContextSubtitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(135, "section");
        builder.AddAttribute(136, "class", "category-summary-grid-v2");
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "category-metric-v2");
        builder.AddMarkupContent(139, "<span class=\"material-icons\">account_tree</span>\n            ");
        builder.OpenElement(140, "div");
        builder.AddMarkupContent(141, "<small>Total categories</small>\n                ");
        builder.OpenElement(142, "strong");
        // All four metrics are computed over the filtered rows, so they follow the search. For
        // example, a search that matches one child under a non-matching parent gives a total of 2
        // and a top-level count of 1.
        builder.AddContent(143, FilteredCategories.Count());
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "category-metric-v2");
        builder.AddMarkupContent(147, "<span class=\"material-icons\">folder</span>\n            ");
        builder.OpenElement(148, "div");
        builder.AddMarkupContent(149, "<small>Top level</small>\n                ");
        builder.OpenElement(150, "strong");
        // Counts rows whose `ParentCategoryId` is null. This includes top-level rows shown only
        // because one of their children matched the search.
        builder.AddContent(151, FilteredCategories.Count(category => category.ParentCategoryId == null));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "category-metric-v2");
        builder.AddMarkupContent(155, "<span class=\"material-icons\">inventory_2</span>\n            ");
        builder.OpenElement(156, "div");
        builder.AddMarkupContent(157, "<small>Products linked</small>\n                ");
        builder.OpenElement(158, "strong");
        // Adds each row's own `ProductCount` as the API reported it.
        builder.AddContent(159, FilteredCategories.Sum(category => category.ProductCount));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "category-metric-v2");
        builder.AddMarkupContent(163, "<span class=\"material-icons\">toggle_on</span>\n            ");
        builder.OpenElement(164, "div");
        builder.AddMarkupContent(165, "<small>Active</small>\n                ");
        builder.OpenElement(166, "strong");
        builder.AddContent(167, FilteredCategories.Count(category => category.IsActive));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The save banner appears only while `OpenEditorAsync` is saving. It sits above the table,
        // whose own spinner shows at the same time because both flags are set.
        if (_isSavingCategory)
        {
            builder.OpenElement(168, "section");
            builder.AddAttribute(169, "class", "category-save-loader-v2");
            builder.AddAttribute(170, "role", "status");
            builder.AddAttribute(171, "aria-live", "polite");
            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "class", "category-save-spinner-v2");
            builder.OpenComponent<MudProgressCircular>(174);
            builder.AddComponentParameter(175, "Indeterminate", true);
            builder.AddComponentParameter(176, "Size", Size.Medium);
            builder.AddComponentParameter(177, "Color", Color.Primary);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(179, "<div><strong>Saving category</strong>\n                <span>Updating the selected outlet and refreshing the category list.</span></div>");
            builder.CloseElement();
        }

        builder.OpenElement(180, "section");
        builder.AddAttribute(181, "class", "category-table-card-v2");
        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "category-table-head-v2");
        builder.OpenElement(184, "div");
        builder.OpenElement(185, "h2");
        builder.AddContent(186, _selectedOutlet?.Name ?? "Select outlet");
        builder.CloseElement();
        builder.OpenElement(188, "p");
        // Reruns the row walk twice, once for `Any` and once for `Count`.
        builder.AddContent(189, FilteredCategories.Any()
            ? $"Showing {FilteredCategories.Count()} category record(s)"
            : "No categories found for the selected scope.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<MudChip<string>>(191);
        builder.AddComponentParameter(192, "Color", (Color?)Color.Primary);
        builder.AddComponentParameter(193, "Variant", (Variant?)Variant.Outlined);
        builder.AddComponentParameter(194, "ChildContent", (RenderFragment)(content => content.AddContent(195, RowsLabel)));
        builder.CloseComponent();
        builder.CloseElement();

        // Because deletes and saves also set `_isLoadingCategories`, the table is hidden behind
        // this spinner during those operations too.
        if (_isLoadingCategories)
        {
            builder.OpenElement(196, "div");
            builder.AddAttribute(197, "class", "category-list-loader-v2");
            builder.AddAttribute(198, "role", "status");
            builder.AddAttribute(199, "aria-live", "polite");
            builder.OpenComponent<MudProgressCircular>(200);
            builder.AddComponentParameter(201, "Indeterminate", true);
            builder.AddComponentParameter(202, "Size", Size.Medium);
            builder.AddComponentParameter(203, "Color", Color.Primary);
            builder.CloseComponent();
            builder.AddMarkupContent(205, "<div><strong>Loading categories</strong>\n                    <span>Fetching the latest outlet category tree.</span></div>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<MudTable<CategoryDto>>(206);
            // The table receives the lazy row sequence and pages it itself. The default is 10 rows
            // per page, and the pager offers 5, 10, 20 or 50.
            builder.AddComponentParameter(207, "Items", FilteredCategories);
            builder.AddComponentParameter(208, "Hover", true);
            builder.AddComponentParameter(209, "Dense", true);
            builder.AddComponentParameter(210, "Breakpoint", Breakpoint.Sm);
            builder.AddComponentParameter(211, "RowsPerPage", 10);
            builder.AddComponentParameter(212, "Elevation", 0);
            builder.AddComponentParameter(213, "Class", "category-table-v2");
            builder.AddComponentParameter(214, "HeaderContent", (RenderFragment)RenderTableHeader);
            // Each row is produced by `CategoryRow`, whose cell order must match the headings from
            // `RenderTableHeader`.
            builder.AddComponentParameter(244, "RowTemplate", (RenderFragment<CategoryDto>)CategoryRow);
            builder.AddComponentParameter(325, "NoRecordsContent", (RenderFragment)(content =>
                content.AddMarkupContent(326, "<div class=\"category-empty-v2\"><span class=\"material-icons\">category</span>\n                    <strong>No categories in this outlet</strong>\n                    <small>Create a top-level category first, then add sub-categories under it.</small></div>")));
            builder.AddComponentParameter(327, "PagerContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTablePager>(328);
                content.AddComponentParameter(329, "PageSizeOptions", new[] { 5, 10, 20, 50 });
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        // The style block is emitted as raw markup at the end of every render, so the page carries
        // its own CSS wherever it is mounted.
        builder.AddMarkupContent(331, PageStyles);
    }

    /// <summary>
    /// Emits the seven titled columns in the same order as the cells in `CategoryRow`. Reusing
    /// sequence 215 inside the loop is the usual Blazor pattern for repeated content.
    /// </summary>
    private static void RenderTableHeader(RenderTreeBuilder builder)
    {
        foreach (var heading in new[] { "Name", "Outlet", "Parent", "Description", "Products", "Subcategories", "Status" })
        {
            builder.OpenComponent<MudTh>(215);
            builder.AddComponentParameter(216, "ChildContent", (RenderFragment)(content => content.AddContent(217, heading)));
            builder.CloseComponent();
        }

        // An untitled header cell for the edit and delete action column, which is the eighth cell
        // in each row.
        builder.OpenComponent<MudTh>(243);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one table row for a category. The nested lambdas capture `category`, so each row's
    /// Edit and Delete buttons act on their own record.
    /// </summary>
    private RenderFragment CategoryRow(CategoryDto category) => builder =>
    {
        // A row is treated as top level purely by a null `ParentCategoryId`. This drives the icon,
        // the CSS indent class and the parent pill.
        var isTopLevel = category.ParentCategoryId == null;

        builder.OpenComponent<MudTd>(245);
        builder.AddComponentParameter(246, "DataLabel", "Name");
        builder.AddComponentParameter(247, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(248, "div");
            cell.AddAttribute(249, "class", "category-name-cell-v2 " + (isTopLevel ? "parent" : "child"));
            cell.OpenElement(250, "div");
            cell.AddAttribute(251, "class", "category-name-main-v2");
            cell.OpenElement(252, "span");
            cell.AddAttribute(253, "class", "material-icons");
            cell.AddContent(254, isTopLevel ? "folder" : "subdirectory_arrow_right");
            cell.CloseElement();
            cell.OpenElement(256, "div");
            cell.OpenElement(257, "strong");
            cell.AddContent(258, category.Name);
            cell.CloseElement();
            if (isTopLevel)
            {
                cell.OpenElement(259, "small");
                // Examples: a count of 0 gives "Main category", 1 gives "1 sub-category", and 3
                // gives "3 sub-categories".
                cell.AddContent(260, category.SubCategoryCount == 0
                    ? "Main category"
                    : $"{category.SubCategoryCount} sub-categor{(category.SubCategoryCount == 1 ? "y" : "ies")}");
                cell.CloseElement();
            }
            else
            {
                cell.OpenElement(261, "small");
                cell.AddContent(262, "Under ");
                // Child rows show the parent's name that came with the DTO, not a lookup in
                // `_categories`.
                cell.AddContent(263, category.ParentCategoryName);
                cell.CloseElement();
            }
            cell.CloseElement();
            cell.CloseElement();
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(265);
        builder.AddComponentParameter(266, "DataLabel", "Outlet");
        // When the DTO carries no outlet name, the currently selected outlet's "Name (Code)" label
        // is shown instead.
        builder.AddComponentParameter(267, "ChildContent", (RenderFragment)(cell => cell.AddContent(268, category.OutletName ?? SelectedOutletName)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(270);
        builder.AddComponentParameter(271, "DataLabel", "Parent");
        builder.AddComponentParameter(272, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenElement(273, "span");
            cell.AddAttribute(274, "class", "category-parent-pill-v2 " + (isTopLevel ? "top" : "child"));
            // Top-level rows show "Top level" because their parent name is null, and child rows
            // show the parent's name.
            cell.AddContent(275, category.ParentCategoryName ?? "Top level");
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(277);
        builder.AddComponentParameter(278, "DataLabel", "Description");
        builder.AddComponentParameter(279, "ChildContent", (RenderFragment)(cell =>
            cell.AddContent(280, string.IsNullOrWhiteSpace(category.Description) ? "-" : category.Description)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(282);
        builder.AddComponentParameter(283, "DataLabel", "Products");
        builder.AddComponentParameter(284, "ChildContent", (RenderFragment)(cell => cell.AddContent(285, category.ProductCount)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(287);
        builder.AddComponentParameter(288, "DataLabel", "Subcategories");
        builder.AddComponentParameter(289, "ChildContent", (RenderFragment)(cell => cell.AddContent(290, category.SubCategoryCount)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(292);
        builder.AddComponentParameter(293, "DataLabel", "Status");
        builder.AddComponentParameter(294, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudChip<string>>(295);
            cell.AddComponentParameter(296, "Color", (Color?)(category.IsActive ? Color.Success : Color.Default));
            cell.AddComponentParameter(297, "Variant", (Variant?)Variant.Filled);
            cell.AddComponentParameter(298, "Size", (Size?)Size.Small);
            cell.AddComponentParameter(299, "ChildContent", (RenderFragment)(chip => chip.AddContent(300, category.IsActive ? "Active" : "Inactive")));
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(302);
        builder.AddComponentParameter(303, "DataLabel", "Actions");
        builder.AddComponentParameter(304, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudStack>(305);
            cell.AddComponentParameter(306, "Row", true);
            cell.AddComponentParameter(307, "Spacing", 1);
            cell.AddComponentParameter(308, "Justify", (Justify?)Justify.FlexEnd);
            cell.AddComponentParameter(309, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudIconButton>(310);
                actions.AddComponentParameter(311, "Icon", Icons.Material.Filled.Edit);
                actions.AddComponentParameter(312, "Color", Color.Primary);
                actions.AddComponentParameter(313, "Size", Size.Small);
                // Edit reuses the same editor as Add, seeded by `ToUpsertModel`. Its non-zero `Id`
                // gives the "Edit" title and the plain save path.
                actions.AddComponentParameter(314, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => OpenEditorAsync(ToUpsertModel(category)))));
                actions.CloseComponent();
                actions.OpenComponent<MudTooltip>(316);
                // The tooltip wraps the delete button and says why deletion is blocked, using the
                // same counts as `CanDeleteCategory`.
                actions.AddComponentParameter(317, "Text", DeleteCategoryTooltip(category));
                actions.AddComponentParameter(318, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(319);
                    tooltip.AddComponentParameter(320, "Icon", Icons.Material.Filled.Delete);
                    tooltip.AddComponentParameter(321, "Color", Color.Error);
                    tooltip.AddComponentParameter(322, "Size", Size.Small);
                    // Disabled when the row has linked products or sub-categories. `DeleteAsync`
                    // applies the same rule again to the entry it finds in `_categories`.
                    tooltip.AddComponentParameter(323, "Disabled", !CanDeleteCategory(category));
                    // Only the id is passed. `DeleteAsync` looks the category up again in the
                    // current list before acting.
                    tooltip.AddComponentParameter(324, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => DeleteAsync(category.Id))));
                    tooltip.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Produces table rows lazily. Each top-level category, sorted by name, is followed straight
    /// away by its direct children, and then every category not yet yielded follows. With a search,
    /// a matching parent brings all its children, a non-matching parent appears only with its
    /// matching children, and a parent with neither is skipped. For example, searching "tea" over
    /// parent "Drinks" with children "Tea" and "Juice" yields "Drinks" then "Tea".
    /// </summary>
    private IEnumerable<CategoryDto> BuildFilteredCategoryTreeRows()
    {
        var hasSearch = !string.IsNullOrWhiteSpace(_search);
        // Collects the ids yielded in the first pass. The second pass uses it to find categories
        // left out of the tree, such as grandchildren or children whose parent is absent from the
        // list. A fresh set is made on every enumeration.
        var emitted = new HashSet<int>();

        foreach (var parent in _categories
            .Where(category => category.ParentCategoryId == null)
            .OrderBy(category => category.Name)
            .ToList())
        {
            // Materialized so its count can be tested and it can be enumerated again below.
            var children = ChildCategoriesFor(parent).ToList();
            // With no search, every parent counts as matching, and `matchingChildren` is then the
            // full child list.
            var parentMatches = !hasSearch || CategoryMatchesSearch(parent);
            var matchingChildren = hasSearch
                ? children.Where(CategoryMatchesSearch).ToList()
                : children;

            // Neither the parent nor any child matches, so the whole branch is left for the second
            // pass, which also filters by the search.
            if (!parentMatches && matchingChildren.Count == 0)
            {
                continue;
            }

            emitted.Add(parent.Id);
            yield return parent;

            // A matching parent shows all its children, even those that do not match the search
            // themselves.
            foreach (var child in parentMatches ? children : matchingChildren)
            {
                emitted.Add(child.Id);
                yield return child;
            }
        }

        // Runs only after the tree loop has finished, so `emitted` is complete when this filter
        // reads it. The leftover rows are ordered by their parent's name (or their own name when
        // they have no parent name), then by name, which groups siblings together.
        foreach (var orphan in _categories
            .Where(category => !emitted.Contains(category.Id))
            .Where(category => !hasSearch || CategoryMatchesSearch(category))
            .OrderBy(category => category.ParentCategoryName ?? category.Name)
            .ThenBy(category => category.Name))
        {
            yield return orphan;
        }
    }

    /// <summary>
    /// Returns only direct children, sorted by name. It scans the full category list for each
    /// parent.
    /// </summary>
    private IEnumerable<CategoryDto> ChildCategoriesFor(CategoryDto category)
    {
        return _categories
            .Where(child => child.ParentCategoryId == category.Id)
            .OrderBy(child => child.Name);
    }

    /// <summary>
    /// Performs a case-insensitive substring test on the name, the parent's name and the
    /// description, and treats a blank search as matching everything. For example, "bev" matches a
    /// child named "Cola" whose `ParentCategoryName` is "Beverages".
    /// </summary>
    private bool CategoryMatchesSearch(CategoryDto category)
    {
        return string.IsNullOrWhiteSpace(_search)
            || category.Name.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || category.ParentCategoryName?.Contains(_search, StringComparison.OrdinalIgnoreCase) == true
            || category.Description?.Contains(_search, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// The order is fixed: authorize, read the workspace settings for users who are not super
    /// admins, load the selector lists, then load the categories. The redirects use `replace:
    /// true`, so the blocked page is not left in browser history.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthenticationStateTask!;
        if (!CanManageCategories(authState.User))
        {
            // The `return` after each redirect stops the loading calls from running for a user who
            // is being sent away.
            NavigationManager.NavigateTo("/", forceLoad: false, replace: true);
            return;
        }

        // This flag decides whether the client picker is shown, whether clients are fetched, and
        // which outlet list the editor receives.
        _isSuperAdmin = IsSuperAdmin(authState.User);
        if (!_isSuperAdmin)
        {
            // Only users who are not super admins read the workspace experience. It supplies their
            // business profile code and the feature codes used for the page check below.
            var experience = await WorkspaceApiClient.GetExperienceAsync();
            _workspaceBusinessProfileCode = experience.Data?.BusinessProfileCode
                ?? "GENERAL_RETAIL";
            // When the policy declines a standalone "categories" page for the workspace's enabled
            // feature codes, the user is sent to `/gst-billing` before any category data is
            // loaded.
            if (!BusinessProfilePagePolicy.ShowStandalonePage(
                    experience.Data?.EnabledFeatureCodes,
                    "categories",
                    false))
            {
                NavigationManager.NavigateTo("/gst-billing", forceLoad: false, replace: true);
                return;
            }
        }

        // The selectors must be loaded first, because `LoadAsync` fetches only when
        // `LoadSelectorsAsync` has left an outlet selected.
        await LoadSelectorsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Refreshes `_clients` and `_allOutlets`, then works out which client and outlet to select.
    /// Existing selections win, so a reload keeps the user's place, and the query values are used
    /// only when nothing is selected.
    /// </summary>
    private async Task LoadSelectorsAsync()
    {
        // Clients are fetched only for super admins. For other users `clientsResult` stays null,
        // and their client entries are built from outlets below.
        var clientsResult = _isSuperAdmin ? await OwnerAdminApiClient.GetClientsAsync() : null;
        var outletsResult = await OwnerAdminApiClient.GetOutletsAsync();
        // The `??=` keeps any earlier message. Among the new results, the client list's error is
        // preferred over the outlet list's error.
        _errorMessage ??= clientsResult?.ErrorMessage ?? outletsResult.ErrorMessage;
        _clients = _isSuperAdmin
            ? (clientsResult?.Data ?? new List<ClientTenantDto>())
                .Where(client => client.IsActive)
                .OrderBy(client => client.Name)
                .ToList()
            : new List<ClientTenantDto>();
        // Inactive outlets are dropped here, so they can never be selected or offered in the
        // editor.
        _allOutlets = (outletsResult.Data ?? new List<OutletDto>())
            .Where(outlet => outlet.IsActive)
            .OrderBy(outlet => outlet.Name)
            .ToList();
        // Reached for every user who is not a super admin, and for a super admin with no active
        // clients. One entry is made per distinct positive `ClientTenantId`: outlets of clients 4,
        // 4 and 9 give "Assigned client 4" with two active outlets and "Assigned client 9" with
        // one.
        if (_clients.Count == 0)
        {
            _clients = _allOutlets
                .Where(outlet => outlet.ClientTenantId is > 0)
                .GroupBy(outlet => outlet.ClientTenantId!.Value)
                .Select(group => new ClientTenantDto
                {
                    Id = group.Key,
                    Code = $"Client-{group.Key}",
                    Name = $"Assigned client {group.Key}",
                    IsActive = true,
                    ActiveOutletCount = group.Count()
                })
                .OrderBy(client => client.Name)
                .ToList();
        }
        // The current outlet is looked up again in the fresh list, so a refreshed copy replaces
        // it, or it becomes null if the outlet is gone. The `outletId` query value is used only
        // when neither an outlet nor a client is selected.
        var requestedOutlet = _selectedOutlet is { } selectedOutlet
            ? _allOutlets.FirstOrDefault(outlet => outlet.Id == selectedOutlet.Id)
            : OutletId is > 0 && _selectedClient == null
                ? _allOutlets.FirstOrDefault(outlet => outlet.Id == OutletId.Value)
                : null;
        // The client is resolved in this order: the current selection; then the `clientId` query
        // value if no outlet is selected; then the owner of the requested outlet; then the first
        // client that owns any loaded outlet. For example, `?outletId=12` alone selects outlet
        // 12's client.
        var client = _selectedClient is { } selectedClient
            ? _clients.FirstOrDefault(client => client.Id == selectedClient.Id)
            : ClientId is > 0 && _selectedOutlet == null
                ? _clients.FirstOrDefault(client => client.Id == ClientId.Value)
                : requestedOutlet != null
                    ? _clients.FirstOrDefault(client => client.Id == requestedOutlet.ClientTenantId)
                    : _clients.FirstOrDefault(client => _allOutlets.Any(outlet => outlet.ClientTenantId == client.Id));

        // If the requested outlet does not belong to the resolved client, `SetClientScope` cannot
        // find it and falls back to that client's first outlet. This happens, for example, when
        // the `clientId` and `outletId` query values point to different clients.
        SetClientScope(client, requestedOutlet?.Id);
    }

    /// <summary>
    /// Selects a client and rebuilds the outlet list. The preferred outlet id is tried first;
    /// without one, the current outlet is kept if it is still in the list. Otherwise the first
    /// outlet is taken, so an outlet stays unselected only when the client has no outlets.
    /// </summary>
    private void SetClientScope(ClientTenantDto? client, int? preferredOutletId = null)
    {
        _selectedClient = client;
        // A null client means no client filter, so the picker lists every active outlet.
        _outlets = _allOutlets
            .Where(outlet => _selectedClient == null || outlet.ClientTenantId == _selectedClient.Id)
            .OrderBy(outlet => outlet.Name)
            .ToList();
        // A preferred id that is missing from the client's outlets yields null here, and the line
        // below then falls back to the first outlet.
        _selectedOutlet = preferredOutletId is > 0
            ? _outlets.FirstOrDefault(outlet => outlet.Id == preferredOutletId.Value)
            : _selectedOutlet is { } selectedOutlet
                ? _outlets.FirstOrDefault(outlet => outlet.Id == selectedOutlet.Id)
                : null;
        _selectedOutlet ??= _outlets.FirstOrDefault();
    }

    /// <summary>
    /// Selects an outlet and moves the client selection to the outlet's owner, so the two pickers
    /// stay consistent.
    /// </summary>
    private void SetOutletScope(OutletDto? outlet)
    {
        // Clearing the outlet also empties the category list and leaves the client as it was. No
        // replacement outlet is chosen, unlike in `SetClientScope`.
        if (outlet == null)
        {
            _selectedOutlet = null;
            _categories = new List<CategoryDto>();
            return;
        }

        // If the outlet's client is not in `_clients`, the client becomes null. `SetClientScope`
        // then lists all outlets, so the outlet is still found and selected.
        var client = outlet.ClientTenantId is > 0
            ? _clients.FirstOrDefault(client => client.Id == outlet.ClientTenantId.Value)
            : _selectedClient;
        SetClientScope(client, outlet.Id);
    }

    /// <summary>
    /// Fetches categories for the selected client id and outlet. The loading flag is cleared in
    /// `finally`; API exceptions are not caught here and reach the calling handler.
    /// </summary>
    private async Task LoadAsync()
    {
        // Blazor re-renders an event handler's component when the handler first awaits, so the
        // spinner shows while the request is pending.
        _isLoadingCategories = true;

        // With no outlet selected, the list is emptied without calling the API. `_errorMessage`
        // keeps its previous value in that case.
        if (_selectedOutlet == null)
        {
            _categories = new List<CategoryDto>();
            _isLoadingCategories = false;
            return;
        }

        try
        {
            // Sends `_selectedClientId`, which may be the query value or null, together with the
            // selected outlet's id.
            var result = await CategoriesApiClient.GetAllAsync(_selectedClientId, _selectedOutlet.Id);
            // Overwrites any earlier message with this result's value, including one set by
            // `LoadSelectorsAsync`.
            _errorMessage = result.ErrorMessage;
            _categories = result.Data ?? new List<CategoryDto>();
        }
        finally
        {
            _isLoadingCategories = false;
        }
    }

    /// <summary>
    /// Selectors are refreshed before categories, so a category fetch never uses an outlet that has
    /// just become inactive or disappeared.
    /// </summary>
    private async Task ReloadAsync()
    {
        await LoadSelectorsAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Called without a preferred outlet, so the current outlet survives only if it belongs to the
    /// new client; otherwise that client's first outlet is selected.
    /// </summary>
    private async Task OnClientChangedAsync(ClientTenantDto? client)
    {
        SetClientScope(client);
        await LoadAsync();
    }

    /// <summary>
    /// A null outlet clears the list. Any other outlet may also change the selected client before
    /// the fetch.
    /// </summary>
    private async Task OnOutletChangedAsync(OutletDto? outlet)
    {
        SetOutletScope(outlet);
        await LoadAsync();
    }

    /// <summary>
    /// Returns a completed task from an in-memory filter and ignores the cancellation token. When
    /// the text equals the selected client's label, ignoring case, the full list is returned. For
    /// example, a field showing "Main (M01)" lists every client rather than only that one.
    /// </summary>
    private Task<IEnumerable<ClientTenantDto>> SearchClientsAsync(string? value, CancellationToken cancellationToken)
    {
        IEnumerable<ClientTenantDto> source = _clients;
        // Whitespace-only text counts as empty and also returns the unfiltered list.
        if (!string.IsNullOrWhiteSpace(value)
            && !string.Equals(value, FormatClientLabel(_selectedClient), StringComparison.OrdinalIgnoreCase))
        {
            source = source.Where(client =>
                client.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.ContactName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.OwnerDisplayName.Contains(value, StringComparison.OrdinalIgnoreCase)
                || client.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        // Caps the results at 50, matching the picker's `MaxItems`.
        return Task.FromResult(source.Take(50));
    }

    /// <summary>
    /// Follows the same rules as `SearchClientsAsync`, but over the client-scoped `_outlets`,
    /// matching on name, code and city.
    /// </summary>
    private Task<IEnumerable<OutletDto>> SearchOutletsAsync(string? value, CancellationToken cancellationToken)
    {
        IEnumerable<OutletDto> source = _outlets;
        if (!string.IsNullOrWhiteSpace(value)
            && !string.Equals(value, FormatOutletLabel(_selectedOutlet), StringComparison.OrdinalIgnoreCase))
        {
            source = source.Where(outlet =>
                outlet.Name.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.Code.Contains(value, StringComparison.OrdinalIgnoreCase)
                || outlet.City.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(source.Take(50));
    }

    /// <summary>
    /// The "Name (Code)" label is shown in the picker and also compared in `SearchClientsAsync`, so
    /// a change here changes both. A null client gives the empty string.
    /// </summary>
    private static string FormatClientLabel(ClientTenantDto? client)
    {
        return client == null ? string.Empty : $"{client.Name} ({client.Code})";
    }

    private static string FormatOutletLabel(OutletDto? outlet)
    {
        return outlet == null ? string.Empty : $"{outlet.Name} ({outlet.Code})";
    }
    /// <summary>
    /// Opens the category dialog and saves its result. Three paths follow the save: a new
    /// sub-category batch under an existing parent; a single record, where a new one may also get
    /// children; or a plain edit. Every successful path reloads the list.
    /// </summary>
    private async Task OpenEditorAsync(CategoryUpsertDto model)
    {
        if (_selectedOutlet == null)
        {
            Snackbar.Add("Select an outlet before creating categories.", Severity.Warning);
            return;
        }

        // The model is stamped with the current scope before the dialog opens, so the dialog
        // starts from the selected client and outlet.
        model.ClientTenantId = _selectedClientId;
        model.OutletId = _selectedOutlet.Id;
        // The dialog is offered only the top-level categories of the current outlet as parents.
        // Super admins may pick any active outlet, while other users get only the outlets of the
        // selected client.
        var parameters = new DialogParameters<CategoryEditDialog>
        {
            { x => x.Model, model },
            { x => x.ParentOptions, _categories.Where(category => category.ParentCategoryId == null).ToList() },
            { x => x.ClientOptions, _clients },
            { x => x.OutletOptions, _isSuperAdmin ? _allOutlets : _outlets },
            { x => x.IsSuperAdmin, _isSuperAdmin },
            { x => x.BusinessProfileCode, _selectedClient?.BusinessProfileCode ?? _workspaceBusinessProfileCode }
        };

        // The backdrop click and Escape key are turned off, so the dialog closes only through its
        // own buttons or the close button.
        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true,
            CloseButton = true,
            BackdropClick = false,
            CloseOnEscapeKey = false
        };

        // A model `Id` of 0 gives the "Add" title. Any other id gives "Edit".
        var dialog = await DialogService.ShowAsync<CategoryEditDialog>(model.Id == 0 ? $"Add {CategoryGuide.Singular}" : $"Edit {CategoryGuide.Singular}", parameters, options);
        var result = await dialog.Result;
        // Continues only when a result exists, it was not canceled, and its data is a
        // `CategoryUpsertDto`. A null result also counts as canceled.
        if (result?.Canceled != false || result.Data is not CategoryUpsertDto dto)
        {
            return;
        }

        try
        {
            // Both flags are set and a render is forced, so the save banner and table spinner
            // appear before the first API request is awaited.
            _isSavingCategory = true;
            _isLoadingCategories = true;
            StateHasChanged();

            // A missing or non-positive outlet from the dialog falls back to the page's selected
            // outlet.
            if (!dto.OutletId.HasValue || dto.OutletId.Value <= 0)
            {
                dto.OutletId = _selectedOutlet.Id;
            }

            // The outlet chosen in the dialog sets the client id that is saved. `SetOutletScope`
            // then moves the page to that outlet, so the reload shows the list that received the
            // new row.
            var selectedOutletForSave = _allOutlets.FirstOrDefault(outlet => outlet.Id == dto.OutletId)
                ?? _outlets.FirstOrDefault(outlet => outlet.Id == dto.OutletId)
                ?? _selectedOutlet;
            if (selectedOutletForSave != null)
            {
                dto.ClientTenantId = selectedOutletForSave.ClientTenantId ?? _selectedClientId;
                SetOutletScope(selectedOutletForSave);
            }
            else
            {
                dto.ClientTenantId = _selectedClientId;
            }

            // This is the batch path: a new record with a chosen parent and a list of sub-category
            // names. Each name is saved as a child of that parent, and the record's own `Name` is
            // not saved. For example, "Tea", "TEA", " " and "Coffee" create "Tea" and "Coffee",
            // and the message reads "2 sub-categories saved."
            if (dto.Id == 0 && dto.ParentCategoryId is > 0 && dto.SubCategoryNames.Count > 0)
            {
                // Blank names are dropped, and duplicates are removed ignoring case before
                // trimming. Names are trimmed only when each record is built.
                var subCategoryNames = dto.SubCategoryNames
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                foreach (var subCategoryName in subCategoryNames)
                {
                    await CategoriesApiClient.SaveAndReturnAsync(new CategoryUpsertDto
                    {
                        ClientTenantId = dto.ClientTenantId,
                        OutletId = dto.OutletId,
                        ParentCategoryId = dto.ParentCategoryId,
                        Name = subCategoryName.Trim(),
                        IsActive = dto.IsActive
                    });
                }

                // Saves run one at a time. An exception stops the loop and goes to the catch
                // blocks below, after the names already sent.
                Snackbar.Add($"{subCategoryNames.Count} sub-categor{(subCategoryNames.Count == 1 ? "y" : "ies")} saved.", Severity.Success);
                await LoadAsync();
                return;
            }

            // Saves the record itself, whether new or edited. The returned entity provides the id
            // that any child rows hang from.
            var savedCategory = await CategoriesApiClient.SaveAndReturnAsync(dto);
            // Only new records get children. Names equal to the saved category's own name once
            // trimmed are skipped. For example, adding "Drinks" with "Juice", "drinks" and "Soda"
            // saves two children, "Juice" and "Soda".
            var childNames = dto.Id == 0
                ? dto.SubCategoryNames
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .Where(name => !string.Equals(name.Trim(), savedCategory.Name, StringComparison.OrdinalIgnoreCase))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList()
                : new List<string>();

            // Children take their client and outlet ids from the saved entity first and from the
            // dto second.
            foreach (var childName in childNames)
            {
                await CategoriesApiClient.SaveAndReturnAsync(new CategoryUpsertDto
                {
                    ClientTenantId = savedCategory.ClientTenantId ?? dto.ClientTenantId,
                    OutletId = savedCategory.OutletId ?? dto.OutletId,
                    ParentCategoryId = savedCategory.Id,
                    Name = childName.Trim(),
                    IsActive = dto.IsActive
                });
            }

            // The text reports how many children were sent, for example "Category saved with 2
            // sub-categories. ".
            Snackbar.Add(childNames.Count > 0
                ? $"Category saved with {childNames.Count} sub-categor{(childNames.Count == 1 ? "y" : "ies")}. "
                : "Category saved successfully.", Severity.Success);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            // An unreachable API gives a warning message, and the list is not reloaded. Exception
            // types not caught here propagate.
            Snackbar.Add("Unable to save category because the POS API is not reachable.", Severity.Warning);
        }
        catch (POS.Shared.Exceptions.BusinessRuleException ex)
        {
            // A `BusinessRuleException` is shown with its own message as an error.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Both flags are cleared whatever the outcome. On the success paths `LoadAsync` has
            // already cleared the loading flag once.
            _isSavingCategory = false;
            _isLoadingCategories = false;
        }
    }

    /// <summary>
    /// Deletes a category after the user confirms. The id must be in the current list, and the
    /// entry there must have no linked products or sub-categories.
    /// </summary>
    private async Task DeleteAsync(int id)
    {
        // Uses the loaded entry, so its link counts are the ones from the last fetch.
        var category = _categories.FirstOrDefault(item => item.Id == id);
        if (category == null)
        {
            Snackbar.Add("Category not found in the current list.", Severity.Warning);
            return;
        }

        // This is the same rule as `CanDeleteCategory`, checked here as well so the rule holds
        // even when the method is reached while the button would be disabled.
        if (category.ProductCount > 0 || category.SubCategoryCount > 0)
        {
            Snackbar.Add("This category has linked products or sub-categories. Remove those links before deleting it.", Severity.Warning);
            return;
        }

        // The confirmation text names the category and tells the user the removal applies to the
        // selected outlet's setup.
        var parameters = new DialogParameters<ConfirmActionDialog>
        {
            { x => x.Title, "Delete category?" },
            { x => x.Message, $"Delete {category.Name}? This removes it from the selected outlet catalog setup." },
            { x => x.ConfirmText, "Delete Category" },
            { x => x.CancelText, "Keep Category" },
            { x => x.Icon, Icons.Material.Filled.DeleteForever },
            { x => x.IconColor, Color.Error },
            { x => x.ConfirmColor, Color.Error }
        };
        var dialog = await DialogService.ShowAsync<ConfirmActionDialog>("Confirm Delete", parameters, new DialogOptions
        {
            CloseButton = true,
            MaxWidth = MaxWidth.Small,
            FullWidth = true
        });
        var result = await dialog.Result;
        // Only a non-canceled result whose data is the boolean `true` proceeds. Any other data
        // value is treated as a refusal.
        if (result?.Canceled != false || result.Data is not true)
        {
            return;
        }

        try
        {
            // The forced render shows the table spinner before the delete request is awaited.
            _isLoadingCategories = true;
            StateHasChanged();
            await CategoriesApiClient.DeleteAsync(id);
            // Success is reported with warning severity, and the list is then fetched again.
            Snackbar.Add("Category deleted.", Severity.Warning);
            await LoadAsync();
        }
        catch (HttpRequestException)
        {
            Snackbar.Add("Unable to delete category because the POS API is not reachable.", Severity.Warning);
        }
        catch (POS.Shared.Exceptions.BusinessRuleException ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _isLoadingCategories = false;
        }
    }

    /// <summary>
    /// Works from the counts in the loaded DTO. A category can be deleted only when both counts are
    /// zero.
    /// </summary>
    private static bool CanDeleteCategory(CategoryDto category)
    {
        return category.ProductCount == 0 && category.SubCategoryCount == 0;
    }

    /// <summary>
    /// Examples: 2 products and 1 sub-category give "Cannot delete: 2 product(s) and 1 sub-category
    /// are linked."; 0 products and 3 sub-categories give "Cannot delete: 3 sub-categories are
    /// linked."
    /// </summary>
    private static string DeleteCategoryTooltip(CategoryDto category)
    {
        if (!CanDeleteCategory(category))
        {
            return category.ProductCount > 0 && category.SubCategoryCount > 0
                ? $"Cannot delete: {category.ProductCount} product(s) and {category.SubCategoryCount} sub-categor{(category.SubCategoryCount == 1 ? "y" : "ies")} are linked."
                : category.ProductCount > 0
                    ? $"Cannot delete: {category.ProductCount} product(s) are linked."
                    : $"Cannot delete: {category.SubCategoryCount} sub-categor{(category.SubCategoryCount == 1 ? "y" : "ies")} are linked.";
        }

        return $"Delete {category.Name}";
    }

    /// <summary>
    /// Copies a row's editable fields into a model for the dialog. Missing client or outlet ids
    /// fall back to the current selection, and the outlet falls back to 0 when none is selected.
    /// `SubCategoryNames` is left unset, and edits ignore it anyway.
    /// </summary>
    private CategoryUpsertDto ToUpsertModel(CategoryDto category)
    {
        return new CategoryUpsertDto
        {
            Id = category.Id,
            ClientTenantId = category.ClientTenantId ?? _selectedClientId,
            OutletId = category.OutletId ?? _selectedOutletId,
            ParentCategoryId = category.ParentCategoryId,
            Name = category.Name,
            Description = category.Description,
            IsActive = category.IsActive
        };
    }

    /// <summary>
    /// Returns to the owner admin page. For example, client 7 gives
    /// "/owner-admin?section=clients&amp;clientId=7", and with no client id the menus section
    /// opens.
    /// </summary>
    private void BackToOwnerAdmin()
    {
        NavigationManager.NavigateTo(_selectedClientId is > 0
            ? $"/owner-admin?section=clients&clientId={_selectedClientId.Value}"
            : "/owner-admin?section=menus");
    }
    /// <summary>
    /// Access is granted when any one of these holds: super admin, the OWNER role, the category
    /// permission, or the broader masters permission.
    /// </summary>
    private static bool CanManageCategories(ClaimsPrincipal user)
    {
        return IsSuperAdmin(user)
            || user.IsInRole("OWNER")
            || HasPermission(user, "masters.categories.manage")
            || HasPermission(user, "masters.manage");
    }

    /// <summary>
    /// Matches either the SuperAdmin role or a "user_type" claim whose value equals "SuperAdmin",
    /// ignoring case, so either source alone is enough.
    /// </summary>
    private static bool IsSuperAdmin(ClaimsPrincipal user)
    {
        return user.IsInRole("SuperAdmin")
            || string.Equals(user.FindFirst("user_type")?.Value, "SuperAdmin", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Looks for a claim of type "permission" whose value is "*" or equals the requested permission
    /// ignoring case. For example, "MASTERS.MANAGE" grants "masters.manage".
    /// </summary>
    private static bool HasPermission(ClaimsPrincipal user, string permission)
    {
        return user.HasClaim(claim => claim.Type == "permission"
            && (claim.Value == "*" || string.Equals(claim.Value, permission, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// The page's CSS as a raw string literal. It is scoped by the `-v2` class names, switches
    /// colours under `body.pos-dark-theme` by overriding the custom properties, and collapses the
    /// selector and summary grids at 1100px and 720px widths.
    /// </summary>
    private const string PageStyles = """
<style>
    .category-admin-page-v2 {
        --cat-bg: linear-gradient(135deg, rgba(15, 118, 110, .07), rgba(248, 250, 252, .78) 42%, rgba(255, 255, 255, .94));
        --cat-card: rgba(255, 255, 255, .96);
        --cat-card-soft: rgba(248, 250, 252, .92);
        --cat-field: rgba(255, 255, 255, .98);
        --cat-border: rgba(15, 118, 110, .16);
        --cat-border-strong: rgba(15, 118, 110, .26);
        --cat-text: var(--mud-palette-text-primary);
        --cat-muted: var(--mud-palette-text-secondary);
        --cat-accent: #0f766e;
        --cat-accent-strong: #00695c;
        --cat-accent-soft: rgba(16, 185, 129, .09);
        --cat-shadow: 0 14px 32px rgba(15, 23, 42, .08);
        --cat-row-border: rgba(148, 163, 184, .24);
        display: flex;
        flex-direction: column;
        gap: 14px;
        padding: 14px 16px 22px;
        background: var(--cat-bg);
        min-height: calc(100vh - 64px);
    }

    body.pos-dark-theme .category-admin-page-v2 {
        --cat-bg: linear-gradient(135deg, #08111f, #101827 42%, #0b1220);
        --cat-card: #111827;
        --cat-card-soft: #162033;
        --cat-field: #182337;
        --cat-border: rgba(148, 163, 184, .18);
        --cat-border-strong: rgba(45, 212, 191, .32);
        --cat-text: #f8fafc;
        --cat-muted: #cbd5e1;
        --cat-accent: #2dd4bf;
        --cat-accent-strong: #5eead4;
        --cat-accent-soft: rgba(45, 212, 191, .12);
        --cat-shadow: 0 18px 42px rgba(0, 0, 0, .24);
        --cat-row-border: rgba(148, 163, 184, .18);
    }

    .category-hero-v2,
    .category-filter-card-v2,
    .category-save-loader-v2,
    .category-table-card-v2 {
        border: 1px solid var(--cat-border);
        background: var(--cat-card);
        border-radius: 8px;
        box-shadow: var(--cat-shadow);
    }

    .category-hero-v2 {
        display: flex;
        justify-content: space-between;
        align-items: center;
        gap: 16px;
        padding: 18px 20px;
    }

    .category-eyebrow-v2 {
        color: var(--cat-accent-strong);
        font-size: .78rem;
        font-weight: 800;
        letter-spacing: .08em;
        text-transform: uppercase;
    }

    .category-hero-copy-v2 h1,
    .category-table-head-v2 h2 {
        margin: 0;
        color: var(--cat-text);
        font-weight: 800;
        letter-spacing: 0;
    }

    .category-hero-copy-v2 h1 {
        font-size: clamp(1.7rem, 3vw, 2.5rem);
    }

    .category-hero-copy-v2 p,
    .category-table-head-v2 p {
        margin: 2px 0 0;
        color: var(--cat-muted);
        font-weight: 600;
    }

    .category-hero-actions-v2 {
        display: flex;
        gap: 10px;
        align-items: center;
        flex-wrap: wrap;
        justify-content: flex-end;
    }

    .category-filter-card-v2 {
        padding: 14px;
    }

    .category-filter-title-v2 {
        display: flex;
        align-items: flex-end;
        justify-content: space-between;
        gap: 12px;
        margin-bottom: 10px;
        padding: 0 2px;
    }

    .category-filter-title-v2 > div {
        display: grid;
        gap: 1px;
    }

    .category-filter-title-v2 strong {
        color: var(--cat-text);
        font-size: 1.02rem;
        font-weight: 800;
    }

    .category-filter-title-v2 small {
        color: var(--cat-muted);
        font-weight: 650;
    }

    .category-selector-grid-v2 {
        display: grid;
        grid-template-columns: minmax(250px, 1fr) minmax(250px, 1fr) minmax(280px, 1.25fr) 118px;
        gap: 10px;
        align-items: stretch;
    }

    .category-selector-grid-v2.owner-scope {
        grid-template-columns: minmax(280px, .9fr) minmax(340px, 1.35fr) 118px;
    }

    .category-scope-field-v2 {
        display: grid;
        align-content: center;
        min-height: 62px;
        padding: 7px 12px 6px;
        border: 1px solid var(--cat-border);
        border-radius: 8px;
        background: var(--cat-field);
        box-shadow: inset 0 1px 0 rgba(255,255,255,.08);
    }

    .category-scope-field-v2 label {
        color: var(--cat-accent-strong);
        font-size: .72rem;
        font-weight: 850;
        line-height: 1;
        text-transform: uppercase;
    }

    .category-scope-field-v2 .mud-input-root {
        min-height: 34px;
    }

    .category-scope-field-v2 .mud-input-control-input-container {
        margin-top: 0;
    }

    .category-scope-field-v2 .mud-input-slot {
        color: var(--cat-text);
        font-weight: 700;
    }

    .category-scope-field-v2 .mud-input,
    .category-scope-field-v2 .mud-input-root,
    .category-scope-field-v2 input {
        color: var(--cat-text) !important;
    }

    .category-scope-field-v2 .mud-input-adornment,
    .category-scope-field-v2 .mud-icon-root {
        color: var(--cat-muted) !important;
    }

    .category-scope-field-v2 .mud-input-underline:before,
    .category-scope-field-v2 .mud-input-underline:after {
        border-bottom-color: transparent !important;
    }

    .category-scope-field-v2 input::placeholder {
        color: color-mix(in srgb, var(--cat-muted) 70%, transparent);
        opacity: 1;
    }

    .category-search-field-v2 {
        border-color: var(--cat-border);
    }

    .category-selector-grid-v2 .mud-input-control {
        margin-top: 0;
        margin-bottom: 0;
    }

    .category-scope-action-v2 {
        display: grid;
        align-items: stretch;
    }

    .category-scope-action-v2 .mud-button-root {
        min-height: 62px;
        border-radius: 999px;
        white-space: nowrap;
        box-shadow: 0 8px 18px rgba(15, 118, 110, .18);
    }

    .category-search-hint-v2 {
        display: flex;
        align-items: center;
        gap: 8px;
        margin-top: 10px;
        padding: 0 2px;
        color: var(--cat-muted);
        font-size: .8rem;
        font-weight: 600;
    }

    .category-search-hint-v2 .material-icons {
        color: var(--cat-accent);
        font-size: 18px;
    }

    .category-context-strip-v2 {
        margin-top: 10px;
        display: flex;
        align-items: center;
        gap: 12px;
        padding: 10px 12px;
        border-radius: 8px;
        border: 1px solid var(--cat-border-strong);
        background: var(--cat-accent-soft);
        color: var(--cat-text);
    }

    .category-context-strip-v2.needs-selection {
        border-color: rgba(245, 158, 11, .35);
        background: rgba(245, 158, 11, .08);
    }

    .category-context-strip-v2 .material-icons {
        color: var(--cat-accent-strong);
        font-size: 22px;
    }

    .category-context-strip-v2 small {
        display: block;
        color: var(--cat-muted);
        font-weight: 600;
    }

    .category-summary-grid-v2 {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 12px;
    }

    .category-save-loader-v2,
    .category-list-loader-v2 {
        display: flex;
        align-items: center;
        gap: 12px;
        color: var(--cat-text);
    }

    .category-save-loader-v2 {
        width: min(100%, 680px);
        padding: 12px 14px;
        background:
            linear-gradient(135deg,
                color-mix(in srgb, var(--cat-accent) 14%, var(--cat-card)),
                color-mix(in srgb, var(--mud-palette-success) 10%, var(--cat-card)));
        border-color: var(--cat-border-strong);
    }

    .category-save-spinner-v2 {
        display: grid;
        place-items: center;
        flex: 0 0 44px;
        width: 44px;
        height: 44px;
        border-radius: 8px;
        background: color-mix(in srgb, var(--cat-accent) 12%, var(--cat-card));
    }

    .category-save-loader-v2 strong,
    .category-save-loader-v2 span,
    .category-list-loader-v2 strong,
    .category-list-loader-v2 span {
        display: block;
    }

    .category-save-loader-v2 strong,
    .category-list-loader-v2 strong {
        font-weight: 900;
    }

    .category-save-loader-v2 span,
    .category-list-loader-v2 span {
        color: var(--cat-muted);
        font-size: .82rem;
        font-weight: 650;
    }

    .category-list-loader-v2 {
        justify-content: center;
        min-height: 220px;
        padding: 24px;
        border-top: 1px solid var(--cat-row-border);
        background: color-mix(in srgb, var(--cat-card-soft) 78%, transparent);
    }

    .category-metric-v2 {
        display: flex;
        align-items: center;
        gap: 12px;
        padding: 14px;
        border-radius: 8px;
        border: 1px solid var(--cat-border);
        background: var(--cat-card);
        box-shadow: var(--cat-shadow);
    }

    .category-metric-v2 .material-icons {
        display: grid;
        place-items: center;
        width: 38px;
        height: 38px;
        border-radius: 8px;
        background: var(--cat-accent);
        color: #fff;
    }

    .category-metric-v2 small {
        display: block;
        color: var(--cat-muted);
        font-weight: 700;
    }

    .category-metric-v2 strong {
        font-size: 1.45rem;
        font-weight: 850;
    }

    .category-table-card-v2 {
        overflow: hidden;
    }

    .category-table-head-v2 {
        display: flex;
        justify-content: space-between;
        gap: 12px;
        align-items: center;
        padding: 16px 18px;
        border-bottom: 1px solid var(--cat-row-border);
    }

    .category-name-cell-v2 {
        display: grid;
        gap: 7px;
        min-width: 260px;
    }

    .category-name-main-v2 {
        display: flex;
        align-items: flex-start;
        gap: 8px;
    }

    .category-name-cell-v2 .material-icons {
        color: var(--cat-accent);
        font-size: 20px;
    }

    .category-name-cell-v2.child {
        padding-left: 18px;
    }

    .category-name-cell-v2.child .material-icons {
        color: color-mix(in srgb, var(--cat-accent) 75%, var(--cat-muted));
    }

    .category-name-cell-v2 strong,
    .category-name-cell-v2 small {
        display: block;
    }

    .category-name-cell-v2 strong {
        color: var(--cat-text);
        font-weight: 900;
        line-height: 1.25;
    }

    .category-name-cell-v2 small {
        margin-top: 2px;
        color: var(--cat-muted);
        font-size: .74rem;
        font-weight: 750;
    }

    .category-parent-pill-v2 {
        display: inline-flex;
        align-items: center;
        min-height: 24px;
        padding: 3px 9px;
        border-radius: 999px;
        font-size: .76rem;
        font-weight: 850;
    }

    .category-parent-pill-v2.top {
        border: 1px solid color-mix(in srgb, var(--cat-accent) 28%, var(--cat-row-border));
        background: color-mix(in srgb, var(--cat-accent) 8%, var(--cat-card));
        color: var(--cat-accent);
    }

    .category-parent-pill-v2.child {
        border: 1px solid var(--cat-row-border);
        background: color-mix(in srgb, var(--cat-muted) 8%, var(--cat-card));
        color: var(--cat-text);
    }

    .category-empty-v2 {
        min-height: 180px;
        display: grid;
        place-items: center;
        align-content: center;
        gap: 6px;
        color: var(--cat-muted);
    }

    .category-empty-v2 .material-icons {
        font-size: 42px;
        color: var(--cat-accent);
    }

    .category-table-v2,
    .category-table-v2 .mud-table,
    .category-table-v2 .mud-table-container,
    .category-table-v2 table,
    .category-table-v2 thead,
    .category-table-v2 tbody,
    .category-table-v2 tr,
    .category-table-v2 th,
    .category-table-v2 td {
        background: transparent !important;
        color: var(--cat-text) !important;
        border-color: var(--cat-row-border) !important;
    }

    .category-table-v2 th {
        color: var(--cat-muted) !important;
        font-weight: 800 !important;
    }

    .category-table-v2 .mud-table-pagination {
        color: var(--cat-text) !important;
        border-top: 1px solid var(--cat-row-border);
    }

    .category-table-v2 .mud-icon-button,
    .category-table-v2 .mud-table-pagination .mud-icon-button {
        color: var(--cat-muted);
    }

    body.pos-dark-theme .category-hero-v2,
    body.pos-dark-theme .category-filter-card-v2,
    body.pos-dark-theme .category-table-card-v2,
    body.pos-dark-theme .category-metric-v2 {
        background: var(--cat-card) !important;
        border-color: var(--cat-border) !important;
        color: var(--cat-text) !important;
    }

    body.pos-dark-theme .category-scope-field-v2 {
        background: var(--cat-field) !important;
        border-color: var(--cat-border) !important;
    }

    @media (max-width: 1100px) {
        .category-selector-grid-v2,
        .category-selector-grid-v2.owner-scope {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }

        .category-summary-grid-v2 {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }
    }

    @media (max-width: 720px) {
        .category-admin-page-v2 {
            padding: 10px;
        }

        .category-hero-v2,
        .category-table-head-v2 {
            align-items: flex-start;
            flex-direction: column;
        }

        .category-hero-actions-v2,
        .category-selector-grid-v2,
        .category-selector-grid-v2.owner-scope,
        .category-summary-grid-v2 {
            width: 100%;
            grid-template-columns: 1fr;
        }

        .category-filter-title-v2 {
            align-items: flex-start;
            flex-direction: column;
        }

        .category-scope-action-v2 .mud-button-root {
            width: 100%;
            min-height: 48px;
        }
    }
</style>
""";
}
