/*
 * Holds the billing page's injected services, its working state and the values derived from that
 * state. Cart lines, the customer, the discount and the payment fields feed SubTotal, TaxTotal,
 * GrandTotal and BalanceDue. The route and the normalized service mode decide whether the page
 * behaves as a retail counter, a dine-in table or an online order. ActiveWorkSessionKey picks the
 * key under which the current order is filed in the work-session and sent-KOT dictionaries. It
 * uses one key form for counter orders and another for table orders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage
{
    /// <summary>
    /// These mode strings are the canonical values NormalizeServiceMode returns, and comparisons
    /// against them ignore case.
    /// </summary>
    private const string DineInMode = "Dine In";
    private const string TakeawayMode = "Takeaway";
    private const string OnlineMode = "Online";
    private const string RetailCounterMode = "Counter Sale";
    /// <summary>
    /// Hold reason sent when SaveActiveCounterBillAsync keeps the live counter order on the server
    /// as a parked bill. ToWorkSession blanks it back out for bills IsActiveCounterDraft matches.
    /// </summary>
    private const string ActiveCounterDraftReason = "Active counter draft";
    private const string AlertSoundPreferenceKey = "pos.billing.alert-sound";
    private const string PosTableDefaultOutletKey = "pos.billing.default-table-outlet";
    /// <summary>
    /// ActiveBillDraftKey appends the outlet id and the space-free service mode to this prefix, so
    /// each outlet and mode pair has its own browser draft.
    /// </summary>
    private const string ActiveBillDraftKeyPrefix = "pos.billing.active-draft";
    private const string ActiveCounterServiceModeKey = "pos.billing.active-counter-mode";
    /// <summary>
    /// Used by PagedPosTables and PosTableTotalPages.
    /// </summary>
    private const int PosTablePageSize = 24;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IClientAuthService AuthService { get; set; } = default!;
    [Inject] private IAppShellProfile AppShellProfile { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = default!;
    [Inject] private CategoriesApiClient CategoriesApiClient { get; set; } = default!;
    [Inject] private CustomersApiClient CustomersApiClient { get; set; } = default!;
    [Inject] private InvoicesApiClient InvoicesApiClient { get; set; } = default!;
    [Inject] private ShiftsApiClient ShiftsApiClient { get; set; } = default!;
    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = default!;
    [Inject] private TableOrdersApiClient TableOrdersApiClient { get; set; } = default!;
    [Inject] private WorkspaceApiClient WorkspaceApiClient { get; set; } = default!;
    [Inject] private ProductsApiClient ProductsApiClient { get; set; } = default!;
    [Inject] private ParkedBillsApiClient ParkedBillsApiClient { get; set; } = default!;
    [Inject] private WorkspaceIdentity WorkspaceIdentity { get; set; } = default!;
    [Inject] private ActiveBillProtectionService ActiveBillProtectionService { get; set; } = default!;

    // Cart, customer and bill
    private readonly List<CartLine> _cart = [];
    private readonly List<CreateInvoicePaymentDto> _splitPayments = [];
    /// <summary>
    /// Snapshots of orders that are open but not on screen, keyed by ActiveWorkSessionKey and
    /// matched without regard to case, so switching back to a table or counter order can restore
    /// it.
    /// </summary>
    private readonly Dictionary<string, PosWorkSession> _workSessions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// For each work-session key, maps a line key in the form built by BuildKotQuantitySnapshot to
    /// the quantity recorded for it. SaveActiveCounterBillAsync moves an entry when a session's key
    /// changes.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, int>> _sentKotQuantitiesBySessionKey = new(StringComparer.OrdinalIgnoreCase);
    private string _search = string.Empty;
    private MudTextField<string>? _searchField;

    // Customer, staff and user
    private List<CustomerDto> _customers = [];
    private CustomerUpsertDto? _pendingCustomer;
    private int? _selectedCustomerId;
    private List<StaffUserDto> _staffUsers = [];
    private AuthUserDto? _currentUser;
    private ClientTaxProfileDto _taxProfile = new();
    private WorkspaceExperienceDto _workspaceExperience = new();
    private CreditPolicySettingsDto _creditPolicy = new();
    private ShiftSummaryDto _shiftSummary = new();
    private List<ApprovalRuleDto> _approvalRules = [];
    /// <summary>
    /// Cleared by ResetCurrentBillAsync, so approvals never carry over to the next bill.
    /// </summary>
    private readonly HashSet<string> _approvedActionCodes = new(StringComparer.OrdinalIgnoreCase);

    // Catalogue
    private List<CategoryDto> _allCategories = [];
    private List<CategoryDto> _categories = [];
    private List<ProductDto> _allProducts = [];
    private List<ProductDto> _products = [];
    private List<ProductDto> _quickProducts = [];
    private List<DiscountCouponDto> _discountCoupons = [];
    private List<DiscountCouponDto> _knownDiscountCoupons = [];
    private int _activeMenuId;
    private List<int> _activeMenuIds = [];

    // Outlet, table and service mode
    private int _selectedOutletId;
    private string _selectedOutletName = string.Empty;
    private string _selectedServiceMode = DineInMode;
    private string? _selectedTableCode;
    private string? _loadedTableOrderCode;
    private int? _selectedCategoryId;
    private List<DiningTableDto> _posTables = [];
    private List<PosTableOutletOption> _posTableOutlets = [];
    private int _posTablePage;
    private string _posTableSearch = string.Empty;
    private DiningTableStatus? _posTableStatusFilter;
    private int? _defaultPosTableOutletId;
    private int? _selectingPosTableOutletId;
    private PosMainWorkspace _activeMainWorkspace = PosMainWorkspace.Tables;

    // Payment and discount
    private decimal _amountPaid;
    private decimal _discount;
    private decimal _activeDiscountValue;
    private DiscountMode _activeDiscountMode = DiscountMode.Amount;
    private string? _activeCouponCode;
    private PaymentMethod _paymentMethod = PaymentMethod.Cash;
    private string _paymentReferenceNumber = string.Empty;
    private string _creditReason = string.Empty;
    private string _holdReason = string.Empty;

    // Token, assignment and returns
    private string _currentToken = string.Empty;
    /// <summary>
    /// Reset whenever a new token is generated or the bill is reset. Table orders, parked bills and
    /// drafts overwrite it with their own start time.
    /// </summary>
    private DateTime _orderStartedAt = DateTime.Now;
    private Guid? _activeParkedBillId;
    private Guid? _selectedCounterOrderCardId;
    private string _assignedTo = "Counter Desk";
    private string _assignedRole = "Counter Desk";
    private int? _assignedStaffUserId;
    private string? _assignedStaffName;
    private List<string> _assignToOptions = ["Counter Desk", "Waiter", "Captain", "Delivery"];
    private int? _returnInvoiceId;
    private string _returnInvoiceNumber = string.Empty;
    private bool _isSalesReturn;

    // Lists
    private List<ParkedBillDto> _parkedBills = [];
    private List<InvoiceListDto> _recentInvoices = [];

    // Registrations and timer
    private IDisposable? _locationChangingRegistration;
    private IDisposable? _activeBillProtectionRegistration;
    private Timer? _digitalOrderTimer;

    // Alarm and digital orders
    private HashSet<string> _knownPendingDigitalOrderKeys = new(StringComparer.OrdinalIgnoreCase);
    private int _pendingDigitalOrderCount;
    private string _selectedAlertSound = "classic";
    private readonly List<AlertSoundOption> _alertSounds =
    [
        new("classic", "Classic bell"),
        new("chime", "Chime"),
        new("beep", "Beep"),
        new("urgent", "Urgent")
    ];

    // Messages
    private string? _errorMessage;
    private string? _setupMessage;
    private string? _switchingServiceModeTarget;

    // Flags
    private bool _showRecentInvoices;
    private bool _billingBootstrapped;
    private bool _hasOpenShift;
    private bool _canOpenShiftHere;
    private bool _requiresInvoiceSeriesSetup;
    private bool _isPollingDigitalOrders;
    private bool _isOpeningFullTableView;
    private bool _isAutoParkingForNavigation;
    private bool _isLoadingPosTables;
    private bool _isLoadingPosTableOutlets;
    private bool _isLoadingProducts;
    private bool _isLoadingTableOrder;
    private bool _isLoadingRecentInvoices;
    private bool _isPrintingKot;
    private bool _isSavingInvoice;
    private bool _isSwitchingServiceMode;
    private bool _showParkedBills;
    private bool _quickBill = true;
    private bool _printLater;
    private bool _loyalty;
    private bool _localDraftChecked;

    /// <summary>
    /// Decided by the current address, not the selected mode. Any path starting "retail-pos" makes
    /// the page count as counter mode and never dine-in.
    /// </summary>
    private bool IsRetailExperience =>
        NavigationManager.ToBaseRelativePath(NavigationManager.Uri)
            .StartsWith("retail-pos", StringComparison.OrdinalIgnoreCase);

    private bool IsDineInMode =>
        !IsRetailExperience && string.Equals(NormalizeServiceMode(_selectedServiceMode), DineInMode, StringComparison.OrdinalIgnoreCase);

    private bool IsCounterServiceMode => IsRetailExperience || IsCounterServiceModeName(_selectedServiceMode);

    private bool IsOnlineMode =>
        string.Equals(NormalizeServiceMode(_selectedServiceMode), OnlineMode, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True while dine-in is active but no table has been picked.
    /// </summary>
    private bool RequiresDineInTableSelection => IsDineInMode && string.IsNullOrWhiteSpace(_selectedTableCode);

    /// <summary>
    /// The outlet picker is needed only when no outlet is selected and there is more than one
    /// outlet to choose from.
    /// </summary>
    private bool ShouldChoosePosTableOutlet => _selectedOutletId <= 0 && _posTableOutlets.Count > 1;

    private bool GstEnabled => _taxProfile.IsGstRegistered;

    private bool RequireHsnForGstBilling => _taxProfile.RequireHsnForGstBilling;

    private bool CanCollectPayment => HasPermission("payment.collect");

    private bool CanProcessSalesReturn => HasPermission("billing.sales_return");

    private bool CanOpenOffers => HasPermission("billing.discount");

    private bool HasBillCustomer => _selectedCustomerId is not null || _pendingCustomer is not null;

    /// <summary>
    /// Taxable amounts are summed before tax. Tax counts only when the client is GST registered.
    /// </summary>
    private decimal SubTotal => _cart.Sum(line => line.TaxableAmount);

    private decimal TaxTotal => GstEnabled ? _cart.Sum(line => line.TaxAmount) : 0m;

    /// <summary>
    /// The total is floored at 0, and BalanceDue is not floored. For example, a subtotal of 200
    /// with tax 10 and discount 15 gives 195; paying 200 then leaves a BalanceDue of -5.
    /// </summary>
    private decimal GrandTotal => Math.Max(0m, SubTotal + TaxTotal - _discount);

    private decimal BalanceDue => GrandTotal - _amountPaid;

    private int TotalUnits => _cart.Sum(line => line.Quantity);

    /// <summary>
    /// Both filters apply together. The trimmed search text may match the table code or the section
    /// name.
    /// </summary>
    private IEnumerable<DiningTableDto> FilteredPosTables => _posTables
        .Where(table => _posTableStatusFilter is null || table.Status == _posTableStatusFilter.Value)
        .Where(table => string.IsNullOrWhiteSpace(_posTableSearch)
            || table.Code.Contains(_posTableSearch.Trim(), StringComparison.OrdinalIgnoreCase)
            || table.Section.Contains(_posTableSearch.Trim(), StringComparison.OrdinalIgnoreCase));

    private IEnumerable<DiningTableDto> PagedPosTables => FilteredPosTables
        .Skip(_posTablePage * PosTablePageSize)
        .Take(PosTablePageSize);

    /// <summary>
    /// Always at least one page, even when the filter matches nothing. For example, 25 matching
    /// tables give ceil(25/24) = 2 pages.
    /// </summary>
    private int PosTableTotalPages => Math.Max(1, (int)Math.Ceiling(FilteredPosTables.Count() / (double)PosTablePageSize));

    /// <summary>
    /// Counter orders are keyed by mode, outlet and parked-bill id, while table orders are keyed by
    /// mode, table and outlet. Saving a new counter bill therefore changes this key once the
    /// parked-bill id is assigned.
    /// </summary>
    private string ActiveWorkSessionKey => IsCounterServiceMode
        ? BuildCounterWorkSessionKey(_selectedServiceMode, _selectedOutletId, _activeParkedBillId)
        : BuildWorkSessionKey(_selectedServiceMode, _selectedTableCode, _selectedOutletId);

    private string CurrentTokenLabel => string.IsNullOrWhiteSpace(_currentToken) ? "New order" : _currentToken;

    /// <summary>
    /// The name comes from the selected saved customer first, then the pending unsaved customer,
    /// then "Walk-in Customer".
    /// </summary>
    private string SelectedCustomerName =>
        _customers.FirstOrDefault(customer => customer.Id == _selectedCustomerId)?.Name
        ?? (string.IsNullOrWhiteSpace(_pendingCustomer?.Name) ? null : _pendingCustomer!.Name)
        ?? "Walk-in Customer";

    /// <summary>
    /// Removes duplicates by product id and keeps the first occurrence, so a product present in
    /// both lists is taken from _allProducts.
    /// </summary>
    private IEnumerable<ProductDto> SellableProductLookup => _allProducts
        .Concat(_quickProducts)
        .GroupBy(product => product.Id)
        .Select(group => group.First());

    /// <summary>
    /// With no search text the category-filtered list is shown. Any search text searches every
    /// sellable product, whatever the category.
    /// </summary>
    private IEnumerable<ProductDto> ProductSearchSource => string.IsNullOrWhiteSpace(_search)
        ? _products
        : SellableProductLookup;

    /// <summary>
    /// A line counts as unmapped only when neither the line nor its catalogue product has an HSN
    /// code.
    /// </summary>
    private IEnumerable<CartLine> UnmappedGstLines => _cart
        .Where(line => string.IsNullOrWhiteSpace(line.HsnCode) && string.IsNullOrWhiteSpace(ProductHsnCode(line.ProductId)));

    /// <summary>
    /// The active coupon code is looked up in the current coupons first and then in the previously
    /// known ones, ignoring case.
    /// </summary>
    private DiscountCouponDto? SelectedCoupon => string.IsNullOrWhiteSpace(_activeCouponCode)
        ? null
        : _discountCoupons.Concat(_knownDiscountCoupons)
            .FirstOrDefault(coupon => string.Equals(coupon.Code, _activeCouponCode, StringComparison.OrdinalIgnoreCase));
}
