/*
 * Runs the custom cake order page: choosing an outlet reloads its orders, a 30-day report, its
 * settings or intake catalogue, tax rules and active products. After each await the code checks
 * that the outlet is still the selected one, so a late reply for an outlet the user has left is
 * dropped. Settings live in _settings as an immutable record: edits build a copy with `with`, send
 * it to SaveSettingsAsync, and take the returned copy on success. OpenNewOrder clears the intake
 * form and loads the catalogue, and SaveDraftCore validates the form, creates the order and
 * reloads the list.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class CustomCakeOrdersPage : ComponentBase
{
    private async Task OpenNewOrder()
    {
        // A fresh id per opened form is sent as the create request's first value, so repeated
        // saves from the same open form send the same id.
        _draftCommand = Guid.NewGuid();
        _newCustomer = "";
        _newMobile = "";
        _newMessage = "";
        _newPrice = 0;
        _newAdvance = 0;
        _newDeliveryFee = 0;
        _newDeliveryRecipient = "";
        _newDeliveryMobile = "";
        _newDeliveryAddress = "";
        _newDeliveryCity = "";
        _newDeliveryState = "";
        _newDeliveryPostalCode = "";
        _newAttachments.Clear();
        // The fields are reset before this check, so with no outlet the form is cleared but never
        // shown.
        if (_outletId is not { } outlet) return;
        var result = await Api.IntakeCatalogueAsync(outlet);
        if (!result.IsSuccess || result.Data is null)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to load cake catalogue", Severity.Error);
            return;
        }
        _settings = result.Data;
        _newFlavour = (_settings.Flavours ?? Array.Empty<string>()).FirstOrDefault() ?? "";
        // Keeps the current weight if a size has exactly that weight, else takes the first size;
        // e.g. weight 1.5 with sizes 0.5 and 1 picks 0.5.
        var size = (_settings.CakeSizes ?? Array.Empty<CustomOrderCakeSizeOption>()).FirstOrDefault(x => x.WeightKg == _newWeight) ?? _settings.CakeSizes?.FirstOrDefault();
        if (size is not null) IntakeSizeChanged(size);
        _showNewOrder = true;
    }

    private void CloseNewOrder() => _showNewOrder = false;

    private string BookingLink => _settings is null
        ? "Complete setup to create link"
        : $"{Navigation.BaseUri}cake-order?key={_settings.ChannelId:D}";

    private void OpenBookingPage()
    {
        if (_settings is null) { Snackbar.Add("Complete custom-order setup first", Severity.Warning); return; }
        Snackbar.Add("GaldaNo customer booking link ready to share", Severity.Success);
        // forceLoad makes the browser do a full page load instead of in-app routing.
        Navigation.NavigateTo($"/cake-order?key={_settings.ChannelId:D}", forceLoad: true);
    }

    private async Task ChangeOutlet(ChangeEventArgs e)
    {
        // Values that don't parse or don't match a listed outlet are ignored, so _outletId only
        // ever takes a known outlet's id.
        if (int.TryParse(e.Value?.ToString(), out var id) && _outlets.Any(x => x.Id == id))
        {
            _outletId = id;
            _selectedOrder = null;
            _showNewOrder = false;
            await LoadOutlet();
        }
    }

    private async Task LoadOutlet()
    {
        // Old outlet data is cleared first so none of it shows while the new calls run.
        ResetStoragePreview();
        _newAttachments.Clear();
        Orders.Clear();
        _report = null;
        _settings = null;
        _products = new List<ProductDto>();
        if (_outletId is not { } outlet) return;
        await LoadOrdersAsync();
        // The outlet was captured before the await; if the user switched meanwhile, this load
        // stops and leaves state to the newer load.
        if (outlet != _outletId) return;
        // Users with settings access get full settings, others the intake catalogue; either result
        // fills _settings.
        var result = _canSettings
            ? await Api.SettingsAsync(outlet)
            : await Api.IntakeCatalogueAsync(outlet);
        if (outlet != _outletId) return;
        _settings = result.Data;
        LoadRules(); LoadFlavourRows(); _defaultProductId = _settings?.DefaultProductId;
        _selectedTaxRuleId = _settings?.DefaultTaxRuleId ?? 0;
        var rules = await AdminApi.GetTaxRulesAsync();
        if (outlet != _outletId) return;
        _taxRules = rules.Data ?? new List<TaxRuleDto>();
        _flavourOptions = string.Join(Environment.NewLine, _settings?.Flavours ?? Array.Empty<string>());
        _cakeSizeOptions = FormatCakeSizes(_settings?.CakeSizes ?? Array.Empty<CustomOrderCakeSizeOption>());
        // The editable rows are copies, so edits stay local until SaveCakeSizesCore sends them.
        _sizeRows = (_settings?.CakeSizes ?? Array.Empty<CustomOrderCakeSizeOption>())
            .Select(x => new SizeEditor
            {
                Label = x.Label,
                Weight = x.WeightKg,
                Servings = x.SuggestedServings,
                Description = x.Description
            }).ToList();
        var prodResult = await ProductsApi.GetAllAsync(outletId: outlet);
        if (outlet != _outletId) return;
        _products = (prodResult.Data ?? new()).Where(x => x.IsActive).ToList();
    }

    private async Task LoadOrdersAsync()
    {
        if (_outletId is not { } outlet) return;
        var result = await Api.ListAsync(outlet);
        if (outlet != _outletId) return;
        if (!result.IsSuccess)
        {
            Snackbar.Add(result.ErrorMessage ?? "Unable to load custom orders", Severity.Error);
            return;
        }
        Orders.Clear();
        Orders.AddRange((result.Data ?? new()).Select(Map));
        // Finds the selected order again by Id in the new list; it becomes null if that order is
        // gone.
        if (_selectedOrder is not null)
            _selectedOrder = Orders.FirstOrDefault(x => x.Id == _selectedOrder.Id);
        // The report covers 30 days back to one day ahead in UTC; a failed report leaves _report
        // as it was.
        var report = await Api.ReportAsync(outlet, DateTime.UtcNow.AddDays(-30), DateTime.UtcNow.AddDays(1));
        if (outlet == _outletId && report.IsSuccess) _report = report.Data;
    }

    private async Task ToggleOnboarding(string key)
    {
        if (_settings is null || _outletId is not { } outlet) return;
        // Flips one readiness flag; an unknown key leaves settings unchanged but they are still
        // saved.
        _settings = key switch
        {
            "brand" => _settings with { BrandProfileReady = !_settings.BrandProfileReady },
            "rules" => _settings with { OrderingRulesReady = !_settings.OrderingRulesReady },
            "delivery" => _settings with { DeliveryReady = !_settings.DeliveryReady },
            "payment" => _settings with { PaymentsReady = !_settings.PaymentsReady },
            "team" => _settings with { TeamPermissionsReady = !_settings.TeamPermissionsReady },
            "notice" => _settings with { NotificationsReady = !_settings.NotificationsReady },
            "test" => _settings with { TestOrderReady = !_settings.TestOrderReady },
            _ => _settings
        };
        var result = await Api.SaveSettingsAsync(outlet, _settings);
        if (result.IsSuccess) _settings = result.Data; else Snackbar.Add(result.ErrorMessage ?? "Unable to save setup", Severity.Error);
    }

    private async Task SaveDraftCore()
    {
        // Stops a second submit while a create is running and any save from a closed form.
        if (_savingDraft || !_showNewOrder) return;
        if (_outletId is not { } outlet || string.IsNullOrWhiteSpace(_newCustomer) || !IsValidMobile(_newMobile))
        { Snackbar.Add("Customer and a valid 10-digit Indian mobile are required", Severity.Warning); return; }
        if (_newFulfilment == "HomeDelivery" &&
            (string.IsNullOrWhiteSpace(_newDeliveryAddress) ||
             string.IsNullOrWhiteSpace(_newDeliveryState) ||
             string.IsNullOrWhiteSpace(_newDeliveryCity) ||
             !IsValidPostalCode(_newDeliveryPostalCode) ||
             !IsValidMobile(_newDeliveryMobile)))
        { Snackbar.Add("Delivery address, state, city, 6-digit PIN and valid recipient mobile are required", Severity.Warning); return; }
        // The advance may not exceed price plus tax at DefaultTaxRate plus delivery fee; e.g.
        // price 1000, tax 5, fee 100 allows up to 1150.
        if (string.IsNullOrWhiteSpace(_newFlavour) || IntakeSize is null || _newPrice < 0 || _newAdvance < 0 ||
            _newAdvance > _newPrice * (1 + (DefaultTaxRate / 100m)) + _newDeliveryFee)
        { Snackbar.Add("Choose a flavour and weight, and check the order price and advance.", Severity.Warning); return; }
        // Servings come from the chosen size, not from user input.
        _newServings = IntakeSize.SuggestedServings;
        // Most details are fixed placeholders; the cake is a single "Custom cake" line at quantity
        // 1 and _newPrice, and the promised time is sent as UTC.
        var request = new CustomOrderCreateRequest(_draftCommand, _newCustomer, _newMobile, "",
            _occasion, "Custom " + _occasion + " cake", _newFlavour, "Round", "To confirm", "To confirm", "",
            _newMessage, "", _newWeight, _newServings, _newPromise.ToUniversalTime(), _newFulfilment, _newDeliveryRecipient, _newDeliveryMobile, _newDeliveryAddress, "", _newDeliveryLandmark, _newDeliveryCity, _newDeliveryState, _newDeliveryPostalCode, 0, _newDeliveryFee, _newDeliveryWindow, _newDeliveryInstructions, "", 0, _newAdvance, 0, "",
            new[] { new CustomOrderLineInput("Custom cake", 1, _newPrice, DefaultTaxRate, _settings?.DefaultProductId) },
            _newAttachments, null, "Counter");
        _savingDraft = true;
        var result = await Api.CreateAsync(outlet, request);
        _savingDraft = false;
        if (!result.IsSuccess) { Snackbar.Add(result.ErrorMessage ?? "Unable to save custom order", Severity.Error); return; }
        // The success text uses _newCustomer, which still holds the name because only OpenNewOrder
        // resets it.
        _showNewOrder = false; await LoadOrdersAsync();
        Snackbar.Add("Draft created for " + _newCustomer, Severity.Success);
    }

    private async Task SaveBillingProductCore()
    {
        if (_outletId is not { } outlet || _settings is null) return;
        var result = await Api.SaveSettingsAsync(outlet, _settings with
        { DefaultProductId = _defaultProductId, DefaultTaxRuleId = _selectedTaxRuleId });
        if (!result.IsSuccess) Snackbar.Add(result.ErrorMessage ?? "Unable to save billing product", Severity.Error);
        else { _settings = result.Data; Snackbar.Add("GST and billing product saved", Severity.Success); }
    }

    private async Task SaveFlavoursCore()
    {
        if (_outletId is not { } outlet || _settings is null) return;
        // Rows with blank names are dropped; duplicates are found after trimming and ignoring
        // case, so "Vanilla" and " vanilla" are rejected.
        var rows = _flavourRows.Where(x => !string.IsNullOrWhiteSpace(x.Name)).ToList();
        if (rows.Select(x => x.Name.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).Count() != rows.Count)
        {
            Snackbar.Add("Flavour names must be unique.", Severity.Warning);
            return;
        }
        // WeightPrices gets one entry per flavour per weight; FlavourPrices only covers rows with
        // a price, and the uniqueness check above keeps ToDictionary from meeting a duplicate key.
        var result = await Api.SaveSettingsAsync(outlet, _settings with
        {
            Flavours = rows.Select(x => x.Name.Trim()).ToArray(),
            WeightPrices = rows.SelectMany(x => x.Weights.Select(p => new CustomOrderWeightPrice(x.Name.Trim(), p.Key, p.Value))).ToArray(),
            FlavourPrices = rows.Where(x => x.Price is not null).ToDictionary(x => x.Name.Trim(), x => x.Price!.Value)
        });
        if (!result.IsSuccess) Snackbar.Add(result.ErrorMessage ?? "Unable to save flavours", Severity.Error);
        else { _settings = result.Data; LoadFlavourRows(); Snackbar.Add("Flavours saved", Severity.Success); }
    }

    private async Task SaveCakeSizesCore()
    {
        if (_outletId is not { } outlet || _settings is null) return;
        // Weight prices whose weight no longer matches any size are dropped; e.g. removing the 2
        // kg size drops every 2 kg price.
        var sizes = _sizeRows.Select(x => new CustomOrderCakeSizeOption(x.Label, x.Weight, x.Servings, x.Description)).ToList();
        var result = await Api.SaveSettingsAsync(outlet, _settings with
        {
            CakeSizes = sizes,
            WeightPrices = (_settings.WeightPrices ?? Array.Empty<CustomOrderWeightPrice>())
                .Where(p => sizes.Any(s => s.WeightKg == p.WeightKg)).ToArray()
        });
        if (!result.IsSuccess) Snackbar.Add(result.ErrorMessage ?? "Unable to save cake sizes", Severity.Error);
        else { _settings = result.Data; LoadFlavourRows(); Snackbar.Add("Cake sizes saved", Severity.Success); }
    }

    /// <summary>
    /// One line per size as "Label | weight | servings | description", weight in invariant culture
    /// with up to three decimals: 1.25 gives "1.25", 2 gives "2".
    /// </summary>
    private static string FormatCakeSizes(IEnumerable<CustomOrderCakeSizeOption> sizes) =>
        string.Join(Environment.NewLine, sizes.Select(x =>
            $"{x.Label} | {x.WeightKg.ToString("0.###", CultureInfo.InvariantCulture)} | {x.SuggestedServings} | {x.Description}"));

    /// <summary>
    /// Only digits, spaces, parentheses, plus and hyphen are allowed. A 12-digit number starting 91
    /// loses that prefix, and the rest must be 10 digits starting 6 to 9: "+91 98765 43210" passes,
    /// "5123456789" fails.
    /// </summary>
    private static bool IsValidMobile(string value)
    {
        if (string.IsNullOrWhiteSpace(value) ||
            value.Any(c => !char.IsAsciiDigit(c) && c is not (' ' or '(' or ')' or '+' or '-')))
            return false;
        var digits = new string((value ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 12 && digits.StartsWith("91"))
            digits = digits[2..];
        return digits.Length == 10 && digits[0] is >= '6' and <= '9';
    }

    /// <summary>
    /// Null when there are no settings, no price map, or no exact key for the flavour.
    /// </summary>
    private decimal? ConfiguredPrice(string flavour) =>
        _settings?.FlavourPrices?.TryGetValue(flavour, out var price) == true ? price : null;

    private void SetConfiguredPrice(string flavour, ChangeEventArgs e)
    {
        if (_settings is null) return;
        // Copies the map so the previous settings record's dictionary is left unchanged.
        var prices = new Dictionary<string, decimal>(_settings.FlavourPrices ?? new Dictionary<string, decimal>());
        // Text that doesn't parse as a decimal in the current culture, including empty input,
        // removes the flavour's price.
        if (decimal.TryParse(e.Value?.ToString(), out var price)) prices[flavour] = price;
        else prices.Remove(flavour);
        _settings = _settings with { FlavourPrices = prices };
    }

    /// <summary>
    /// Names are stored upper-cased with invariant rules.
    /// </summary>
    private void CustomerNameChanged(ChangeEventArgs e) =>
        _newCustomer = (e.Value?.ToString() ?? "").ToUpperInvariant();

    /// <summary>
    /// Matches weight exactly; null when no size has the current weight.
    /// </summary>
    private CustomOrderCakeSizeOption? IntakeSize =>
        _settings?.CakeSizes?.FirstOrDefault(x => x.WeightKg == _newWeight);

    private DateTime? IntakeDate => _newPromise.Date;

    private TimeSpan? IntakeTime => _newPromise.TimeOfDay;

    /// <summary>
    /// A null date is ignored; the time of day is kept and only the date is replaced.
    /// </summary>
    private void IntakeDateChanged(DateTime? date)
    {
        if (date is not null)
            _newPromise = date.Value.Date + _newPromise.TimeOfDay;
    }

    /// <summary>
    /// Keeps the date and replaces only the time; a null time is ignored.
    /// </summary>
    private void IntakeTimeChanged(TimeSpan? time)
    {
        if (time is not null)
            _newPromise = _newPromise.Date + time.Value;
    }

    /// <summary>
    /// A blank search returns every flavour; otherwise it matches substrings ignoring case.
    /// </summary>
    private Task<IEnumerable<string>> SearchIntakeFlavours(string value, CancellationToken ct) =>
        Task.FromResult(
            (_settings?.Flavours ?? Array.Empty<string>())
            .Where(x => string.IsNullOrWhiteSpace(value) ||
                x.Contains(value, StringComparison.OrdinalIgnoreCase)));
}
