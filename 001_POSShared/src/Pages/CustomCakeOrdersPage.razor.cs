/*
 * Code-behind for the custom cake order page: it holds the order list, calendar week,
 * settings-editor and new-order intake state that the page's markup binds to, mostly through
 * one-line setters. Intake edits go through IntakeFlavourChanged or IntakeSizeChanged into
 * ApplyFlavourPrice, which asks CustomOrderPricing for a price and derives the advance from it.
 * Server summaries become CakeOrder rows through Map, which turns the status string into a
 * progress percentage, a colour tone and a next step. NextStatus and StageLane use the same status
 * strings, so a new status must be added to all three switches.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Owner-wide Custom Cake Office. Counter enquiries and online/app requests share one
/// order record, outlet capacity, production board and delivery trail.
/// </summary>
[Authorize]
[Route("/custom-orders")]
[Layout(typeof(Layout.PosMainLayout))]
public partial class CustomCakeOrdersPage : ComponentBase
{
    [Inject] IClientAuthService Auth { get; set; } = default!;
    [Inject] ProductsApiClient ProductsApi { get; set; } = default!;
    [Inject] OwnerAdminApiClient AdminApi { get; set; } = default!;
    [Inject] CustomOrdersApiClient Api { get; set; } = default!;
    [Inject] ISnackbar Snackbar { get; set; } = default!;
    [Inject] NavigationManager Navigation { get; set; } = default!;
    int _maxPhotos = 4;
    int _maxOriginalMb = 3;
    decimal _exampleDistance = 5;
    string _view = "orders";
    /// <summary>
    /// Default booking rules shown in the settings editor until changed through the SetRule setters
    /// below.
    /// </summary>
    int _ruleLead = 48, _ruleCapacity = 12;
    decimal _ruleAdvance = 50;
    bool _ruleProof = true, _ruleActive = true, _rulePickup = true, _ruleDelivery = true;
    Guid _draftCommand = Guid.NewGuid();
    string _clientName = "Client workspace";
    string _settingsSection = "rules";
    /// <summary>
    /// The keys must match the values written to _settingsSection, which starts on the first tab,
    /// "rules".
    /// </summary>
    static readonly (string Key, string Label)[] SettingTabs = [("rules", "Booking rules"), ("menu", "Flavours & sizes"), ("delivery", "Delivery & billing"), ("storage", "Photo storage")];
    List<FlavourEditor> _flavourRows = [];
    int _retentionHours = 24;
    string _storageMessage = "";
    List<OutletDto> _outlets = [];
    static readonly string[] NotificationSettings = ["Quote & proof ready", "Advance received", "Order ready"];
    List<SizeEditor> _sizeRows = [];
    string _search = "", _statusFilter = "";
    readonly List<CakeOrder> Orders = [];
    DateTime _calendarStart = DateTime.Today;
    /// <summary>
    /// The "settings" tab is the only tab that can be hidden, and it is hidden only while
    /// _canSettings is false.
    /// </summary>
    bool IsTabVisible((string Key, string Label, string Icon, int Wip) x) => x.Key != "settings" || _canSettings;
    /// <summary>
    /// The calendar starts on today's date and moves a whole week at a time, so the start day of
    /// the week never changes.
    /// </summary>
    void PreviousWeek() => _calendarStart = _calendarStart.AddDays(-7);
    void NextWeek() => _calendarStart = _calendarStart.AddDays(7);
    bool IsActiveOutlet(OutletDto x) => x.Id == _outletId;
    void SetRuleLead(int value) => _ruleLead = value;
    void SetRuleCapacity(int value) => _ruleCapacity = value;
    void SetRuleAdvance(decimal value) => _ruleAdvance = value;
    void SetRuleActive(bool value) => _ruleActive = value;
    void SetRuleProof(bool value) => _ruleProof = value;
    void SetSelectedTaxRule(int value) => _selectedTaxRuleId = value;
    void SetDefaultProduct(int? value) => _defaultProductId = value;
    void AddFlavourRow() => _flavourRows.Add(new());
    void AddSizeRow() => _sizeRows.Add(new());
    void SetRulePickup(bool value) => _rulePickup = value;
    void SetRuleDelivery(bool value) => _ruleDelivery = value;
    void SetRuleRadius(decimal value) => _ruleRadius = value;
    void SetRuleFee(decimal value) => _ruleFee = value;
    void SetExampleDistance(decimal value) => _exampleDistance = value;
    void SetBillingDefaultProduct(int? value) => _defaultProductId = value;
    void SetMaxPhotos(int value) => _maxPhotos = value;
    void SetMaxOriginalMb(int value) => _maxOriginalMb = value;
    /// <summary>
    /// Stores the value first, then runs RetentionChanged through InvokeAsync so it runs on the
    /// component's renderer context and sees the new hours.
    /// </summary>
    Task SetRetentionHours(int value) { _retentionHours = value; return InvokeAsync(RetentionChanged); }
    void SetConfirmCleanup(bool value) => _confirmCleanup = value;
    List<ProductDto> _products = [];
    List<TaxRuleDto> _taxRules = [];
    string _flavourOptions = "", _cakeSizeOptions = "";
    /// <summary>
    /// A blank search returns every configured size. If settings are not loaded yet, the list is
    /// empty. Otherwise labels are matched case-insensitively on a substring.
    /// </summary>
    Task<IEnumerable<CustomOrderCakeSizeOption>> SearchIntakeSizes(string value, CancellationToken ct)
        => Task.FromResult<IEnumerable<CustomOrderCakeSizeOption>>((_settings?.CakeSizes ?? []).Where(x => string.IsNullOrWhiteSpace(value) || x.Label.Contains(value, StringComparison.OrdinalIgnoreCase)));
    /// <summary>
    /// The price is shown only when Resolve finds one for the current intake weight, e.g. "Belgian
    /// chocolate · ₹1,200 for 2 kg". With no price, the bare flavour name is returned.
    /// </summary>
    string FlavourPriceLabel(string value)
        => CustomOrderPricing.Resolve(value, _newWeight, _settings?.WeightPrices, _settings?.FlavourPrices) is { } price ? $"{value} · {Money(price)} for {_newWeight:0.##} kg" : value;
    string IntakePriceNote
        => CustomOrderPricing.Resolve(_newFlavour, _newWeight, _settings?.WeightPrices, _settings?.FlavourPrices) is { } price
            ? $"Suggested cake price: {Money(price)} for {_newWeight:0.##} kg. Weight-specific pricing takes priority; tax and delivery are extra."
            : "No configured price for this selection. Enter the agreed order price.";
    /// <summary>
    /// A null selection becomes an empty flavour before repricing, so Resolve never gets null from
    /// this path.
    /// </summary>
    void IntakeFlavourChanged(string value) { _newFlavour = value ?? ""; ApplyFlavourPrice(); }
    /// <summary>
    /// Clearing the size leaves weight, servings and price as they were. Picking a size copies its
    /// weight and suggested servings, then reprices.
    /// </summary>
    void IntakeSizeChanged(CustomOrderCakeSizeOption? value)
    {
        if (value is null) return;
        _newWeight = value.WeightKg;
        _newServings = value.SuggestedServings;
        ApplyFlavourPrice();
    }
    /// <summary>
    /// Overwrites any price or advance typed by hand. With no configured price both become 0, and
    /// with no settings the percent is 0. Example: price 1200 with a 50% minimum gives an advance
    /// of 600.00, rounded to two decimals.
    /// </summary>
    void ApplyFlavourPrice()
    {
        var price = CustomOrderPricing.Resolve(_newFlavour, _newWeight, _settings?.WeightPrices, _settings?.FlavourPrices);
        _newPrice = price ?? 0;
        _newAdvance = Math.Round(_newPrice * (_settings?.MinimumAdvancePercent ?? 0) / 100m, 2);
    }
    string _newCustomer = "", _occasion = "Birthday", _newMobile = "";
    string _newFlavour = "Belgian chocolate";
    decimal _newWeight = 2;
    int _newServings = 20;
    string _newMessage = "";
    /// <summary>
    /// The default promise is three days after the component is created, in local time.
    /// </summary>
    DateTime _newPromise = DateTime.Now.AddDays(3);
    string _newFulfilment = "Pickup", _newDeliveryWindow = "", _newDeliveryRecipient = "", _newDeliveryMobile = "";
    string _newDeliveryAddress = "", _newDeliveryLandmark = "", _newDeliveryCity = "", _newDeliveryState = "", _newDeliveryStateCode = "", _newDeliveryPostalCode = "", _newDeliveryInstructions = "";
    List<LocationStateDto> _staffStates = [];
    List<LocationCityDto> _staffCities = [];
    static string IntakeOccasionIcon(string value) => value switch { "Wedding" => Icons.Material.Filled.Favorite, "Anniversary" => Icons.Material.Filled.AutoAwesome, "Baby shower" => Icons.Material.Filled.ChildFriendly, _ => Icons.Material.Filled.Cake };
    /// <summary>
    /// Accepts exactly six characters that are all digits. For null, null?.Length is null, which is
    /// not equal to 6, so the result is false.
    /// </summary>
    static bool IsValidPostalCode(string? value) => value?.Length == 6 && value.All(char.IsDigit);
    /// <summary>
    /// The city and the city list are cleared before the fetch, so a city from the previous state
    /// cannot stay selected. An empty state code skips the fetch, and a null result gives an empty
    /// list sorted by name.
    /// </summary>
    async Task StaffStateChanged(ChangeEventArgs e)
    {
        _newDeliveryStateCode = e.Value?.ToString() ?? "";
        _newDeliveryState = _staffStates.FirstOrDefault(x => x.Code == _newDeliveryStateCode)?.Name ?? "";
        _newDeliveryCity = "";
        _staffCities = [];
        if (_newDeliveryStateCode.Length > 0)
        {
            var result = await AdminApi.GetCitiesAsync(_newDeliveryStateCode);
            _staffCities = (result.Data ?? []).OrderBy(x => x.Name).ToList();
        }
    }
    readonly List<CustomOrderAttachmentInput> _newAttachments = [];
    static readonly string[] Occasions = ["Birthday", "Anniversary", "Wedding", "Baby shower"];
    static readonly (string Role, bool Cakes, bool Settings, bool Quotes, bool Delivery)[] RoleRows = [("Owner", true, true, true, true), ("Manager", true, true, true, true), ("Cashier", true, false, true, false), ("Cake artist", true, false, false, false), ("Rider", false, false, false, true)];
    /// <summary>
    /// These keys are the lane names that StageLane returns, so the two tables must stay in step.
    /// </summary>
    static readonly (string Key, string Name, string Icon, int Wip)[] ProductionLanes = [("prep", "Prep & baking", "outdoor_grill", 2), ("finish", "Finishing", "palette", 2), ("quality", "Quality check", "fact_check", 1), ("ready", "Ready", "inventory_2", 1)];
    /// <summary>
    /// Orders still waiting for outlet sync cannot be opened. They only raise an info message, and
    /// the current selection stays as it was.
    /// </summary>
    async Task SelectOrder(CakeOrder order)
    {
        if (order.Status == "Awaiting outlet sync")
        {
            Snackbar.Add("Request received in Cloud. Connect this outlet's primary Hub to import it before quoting or processing.", Severity.Info);
            return;
        }
        _selectedOrder = order;
        await Task.CompletedTask;
    }
    void CloseOrder() => _selectedOrder = null;
    /// <summary>
    /// Takes the first letter of at most two words, skipping extra spaces: "Asha  Rao Kumar" gives
    /// "AR", and an empty name gives "".
    /// </summary>
    static string Initials(string name) => string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x => x[0]));
    /// <summary>
    /// Zero is special-cased. Other amounts are rounded to whole rupees with the current culture's
    /// group separators, e.g. 1234.4 becomes "₹1,234".
    /// </summary>
    static string Money(decimal value) => value == 0 ? "₹0" : $"₹{value:N0}";
    static string OccasionIcon(string value) => value switch { "Wedding" => "favorite", "Anniversary" => "auto_awesome", "Baby shower" => "child_friendly", _ => "cake" };
    /// <summary>
    /// Unknown statuses get 5%. The tone bands are: 90 and above rose, 55–89 violet, 30–54 green,
    /// below 30 amber. For example, "Production" is 65, so violet, and "Confirmed" is 35, so green.
    /// The same progress value fills both Completion and Progress, and only "HomeDelivery" is
    /// labelled as delivery; every other fulfilment type reads as Pickup.
    /// </summary>
    static CakeOrder Map(CustomOrderSummary x)
    {
        var progress = x.Status switch { "Draft" => 8, "Enquiry" => 15, "Quoted" => 25, "Confirmed" => 35, "ProofApproval" => 45, "Production" => 65, "QualityCheck" => 78, "Ready" => 90, "OutForDelivery" => 94, "Completed" => 100, _ => 5 };
        var tone = progress >= 90 ? "rose" : progress >= 55 ? "violet" : progress >= 30 ? "green" : "amber";
        return new(x.Id, x.OrderNumber, x.Source, x.Status, tone, x.CustomerName, x.Mobile, x.DesignTitle, x.Flavour, $"{x.WeightKg:0.##} kg", x.Servings, x.CakeMessage, x.PromiseAtUtc.ToLocalTime().ToString("dd MMM · h:mm tt"), x.PromiseAtUtc.ToLocalTime(), x.FulfilmentType == "HomeDelivery" ? "Home delivery" : "Pickup", x.TotalAmount, x.BalanceAmount, progress, NextStatus(x.Status), progress, x.AssignedTo);
    }
    /// <summary>
    /// The stages run in a single line. Both Ready and OutForDelivery lead to Completed, and
    /// Completed or any unknown status maps to itself.
    /// </summary>
    static string NextStatus(string status) => status switch { "Draft" => "Enquiry", "Enquiry" => "Quoted", "Quoted" => "Confirmed", "Confirmed" => "ProofApproval", "ProofApproval" => "Production", "Production" => "QualityCheck", "QualityCheck" => "Ready", "Ready" or "OutForDelivery" => "Completed", _ => status };
    /// <summary>
    /// Statuses before Production, and unknown ones, fall into the "prep" lane. Production itself
    /// is shown in "finish", and every status from Ready on is in "ready".
    /// </summary>
    static string StageLane(string status) => status switch { "Production" => "finish", "QualityCheck" => "quality", "Ready" or "OutForDelivery" or "Completed" => "ready", _ => "prep" };
    void OpenEnquiries() => OpenInbox("Enquiry");
    void OpenQuoted() => OpenInbox("Quoted");
    void OpenReady() => OpenInbox("Ready");
    /// <summary>
    /// An empty status is the filter used for the whole inbox.
    /// </summary>
    void OpenAllInbox() => OpenInbox("");
    void SetSearch(string value) => _search = value;
    void SetStatusFilter(string value) => _statusFilter = value;
    void ClearSelectedDay() => _selectedDay = null;
    void SetNewMobile(string value) => _newMobile = value;
    void SetNewMessage(string value) => _newMessage = value;
    void SetNewPrice(decimal value) => _newPrice = value;
    void SetNewAdvance(decimal value) => _newAdvance = value;
    void SetNewFulfilment(string value) => _newFulfilment = value;
    void SetNewDeliveryWindow(string value) => _newDeliveryWindow = value;
    void SetNewDeliveryRecipient(string value) => _newDeliveryRecipient = value;
    void SetNewDeliveryMobile(string value) => _newDeliveryMobile = value;
    void SetNewDeliveryAddress(string value) => _newDeliveryAddress = value;
    void SetNewDeliveryCity(string value) => _newDeliveryCity = value;
    void SetNewDeliveryPostalCode(string value) => _newDeliveryPostalCode = value;
    void SetNewDeliveryLandmark(string value) => _newDeliveryLandmark = value;
    void SetNewDeliveryFee(decimal value) => _newDeliveryFee = value;
    void SetNewDeliveryInstructions(string value) => _newDeliveryInstructions = value;
    sealed class FlavourEditor { public string Name { get; set; } = ""; public Dictionary<decimal, decimal> Weights { get; set; } = []; public decimal? Price { get; set; } }
    sealed class SizeEditor { public string Label { get; set; } = ""; public decimal Weight { get; set; } = 1; public int Servings { get; set; } = 12; public string Description { get; set; } = ""; }
    sealed partial record CakeOrder(Guid Id, string Number, string Source, string Status, string Tone, string Customer, string Phone, string Title, string Flavour, string Weight, int Servings, string Message, string Promise, DateTime PromiseAt, string Fulfilment, decimal Total, decimal Balance, int Completion, string NextStep, int Progress, string? AssignedTo);
}
