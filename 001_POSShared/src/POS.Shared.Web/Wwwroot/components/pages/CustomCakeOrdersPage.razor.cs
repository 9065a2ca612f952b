/*
 * Code-behind for a Blazor page that edits one outlet's custom-cake ordering settings and builds
 * the order, production, calendar and insight views from Orders, _settings and _report. Each save
 * runs through WithLoader, which drops a call while another is running and clears the busy flags
 * when it ends. A save copies the current _settings record with the edited fields replaced, sends
 * it through Api.SaveSettingsAsync, and on success adopts the record the server returns. Photo
 * cleanup takes two steps: PreviewStorage stores a storage snapshot with its cutoff, and
 * CleanupPhotosCore only removes photos against that stored cutoff once the user confirms.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Globalization;
using POS.Shared.Components.Layout;
using static MudBlazor.Icons;

namespace POS.Shared.Components.Pages;

public partial class CustomCakeOrdersPage : ComponentBase
{
    /// <summary>
    /// On failure, or when no settings come back, the error is shown and the previous _settings
    /// stay in place, so the edited limits remain unsaved in the fields.
    /// </summary>
    private async Task SaveUploadLimits() => await WithLoader(async () =>
    {
        if (_settings is null || _outletId is not { } outlet) return;
        var result = await Api.SaveSettingsAsync(outlet, _settings with { MaxPhotos=_maxPhotos,MaxOriginalPhotoMb=_maxOriginalMb }); if (!result.IsSuccess || result.Data is null) { Snackbar.Add(result.ErrorMessage??"Unable to save upload limits", Severity.Error); return; } _settings=result.Data;Snackbar.Add("Upload limits saved for this outlet",Severity.Success);
    });
    /// <summary>
    /// Only the distance beyond the free radius is charged. For example, 8 km with a 5 km radius at
    /// 1.5 per km gives 3 × 1.5 = 4.50, and any distance inside the radius gives 0.
    /// </summary>
    private decimal DeliveryExample => decimal.Round(Math.Max(0,_exampleDistance-_ruleRadius)*_ruleFee,2);

    private async Task SaveRules() => await WithLoader(SaveRulesCore);
    private async Task SaveDraft() => await WithLoader(SaveDraftCore);
    private async Task SaveBillingProduct() => await WithLoader(SaveBillingProductCore);
    private async Task SaveFlavours() => await WithLoader(SaveFlavoursCore);
    private async Task SaveCakeSizes() => await WithLoader(SaveCakeSizesCore);
    private async Task SavePhotoRetention() => await WithLoader(SavePhotoRetentionCore);
    private async Task CleanupPhotos() => await WithLoader(CleanupPhotosCore);

    /// <summary>
    /// A second call made while one is running returns at once and is dropped, not queued. The
    /// finally block also clears _savingDraft and _storageBusy, so the busy state ends even when
    /// the action throws.
    /// </summary>
    private async Task WithLoader(Func<Task> action)
    { if (_mutating) return;_mutating=true;try{await action();}finally{_mutating=false;_savingDraft=false;_storageBusy=false;} }

    /// <summary>
    /// The price is parsed with the invariant culture, so "12.50" is accepted but "12,50" is not.
    /// An empty or unparseable value removes that weight's price instead of storing zero.
    /// </summary>
    private void SetWeightPrice(FlavourEditor row,decimal weight,ChangeEventArgs e)
    { if(decimal.TryParse(e.Value?.ToString(),NumberStyles.Number,CultureInfo.InvariantCulture,out var price)) row.Weights[weight]=price; else row.Weights.Remove(weight); }
    /// <summary>
    /// Clearing the day and the search text leaves the chosen status as the only filter.
    /// </summary>
    private void OpenInbox(string status) { _statusFilter=status; _selectedDay=null; _search=""; }
    /// <summary>
    /// The display label "Home delivery" maps to the "HomeDelivery" code and anything else maps to
    /// "Pickup". The paid amount is total minus balance. Weight is read after stripping " kg", so
    /// "1.5 kg" becomes 1.5, and an unparseable weight becomes 0.
    /// </summary>
    private CustomOrderSummary WorkspaceOrder => new(_selectedOrder.Id,_selectedOrder.Number,_selectedOrder.Source,_selectedOrder.Status,_selectedOrder.Customer,_selectedOrder.Phone,_selectedOrder.Title,_selectedOrder.PromiseAt.ToUniversalTime(),_selectedOrder.Fulfilment == "Home delivery" ? "HomeDelivery":"Pickup",_selectedOrder.Total,_selectedOrder.Total-_selectedOrder.Balance,_selectedOrder.Balance,"Pending",_selectedOrder.AssignedTo,_selectedOrder.Flavour,decimal.TryParse(_selectedOrder.Weight.Replace(" kg",""),out var w)?w:0,_selectedOrder.Servings,_selectedOrder.Message);
    /// <summary>
    /// Weight prices are matched to each flavour by name, ignoring case. If one flavour has two
    /// prices for the same weight, ToDictionary throws an ArgumentException.
    /// </summary>
    private void LoadFlavourRows() { _flavourRows=(_settings?.Flavours ?? []).Select(x=>new FlavourEditor { Name=x,Price=ConfiguredPrice(x),Weights=(_settings?.WeightPrices ?? []).Where(p=>p.Flavour.Equals(x,StringComparison.OrdinalIgnoreCase)).ToDictionary(p=>p.WeightKg,p=>p.Price)}).ToList(); }

    /// <summary>
    /// A missing stored value counts as 24 hours. PreviewStorage refuses to run while this is true,
    /// so a preview always reflects the saved policy.
    /// </summary>
    private bool RetentionDirty => _settings is not null && (_settings.PhotoRetentionHours ?? 24) != _retentionHours;
    /// <summary>
    /// Clearing the snapshot and the confirmation means cleanup cannot run against a cutoff
    /// computed for an earlier setting or section.
    /// </summary>
    private void ResetStoragePreview() { _storage = null; _confirmCleanup = false; _storageMessage = ""; }
    private void RetentionChanged() { ResetStoragePreview(); }
    private void SelectSettings(string key) { _settingsSection = key; ResetStoragePreview(); }
    /// <summary>
    /// Values below 1 MiB are shown in KB. For example, 1536 gives "1.5 KB" and 3145728 gives "3.0
    /// MB".
    /// </summary>
    private static string FormatBytes(long value) => value < 1048576 ? $"{value/1024m:0.0} KB" : $"{value/1048576m:0.0} MB";
    /// <summary>
    /// The cutoff is now minus the retention hours, so 24 hours previews photos older than one day.
    /// If the user switched outlet during the await, the result is discarded so it is not shown for
    /// the wrong outlet.
    /// </summary>
    private async Task PreviewStorage()
    { if (_outletId is not { } outlet || RetentionDirty) return; _storageBusy = true; _confirmCleanup = false; var result = await Api.StorageAsync(outlet, DateTime.UtcNow.AddHours(-_retentionHours)); _storageBusy = false; if (_outletId != outlet) return; _storage = result.Data; _storageMessage = result.IsSuccess ? "Preview ready. No photos have been removed." : result.ErrorMessage ?? "Unable to load storage."; }
    /// <summary>
    /// The preview is reset first because its cutoff depends on the retention hours. The saved
    /// hours are then read back from the server response.
    /// </summary>
    private async Task SavePhotoRetentionCore()
    { if (_settings is null || _outletId is not { } outlet) return; ResetStoragePreview(); var result = await Api.SaveSettingsAsync(outlet,_settings with { PhotoRetentionHours=_retentionHours }); if (!result.IsSuccess||result.Data is null){Snackbar.Add(result.ErrorMessage??"Unable to save photo retention policy",Severity.Error);return;} _settings=result.Data;_retentionHours=result.Data.PhotoRetentionHours??24;Snackbar.Add("Photo retention policy saved for this outlet",Severity.Success); }
    /// <summary>
    /// This needs both a preview and an explicit confirmation. It reuses the preview's CutoffUtc
    /// instead of recomputing it, so it removes exactly what was previewed. Clearing _storage
    /// afterwards forces a new preview before another batch can be removed.
    /// </summary>
    private async Task CleanupPhotosCore()
    { if (_outletId is not { } outlet || _storage is null || !_confirmCleanup) return; _storageBusy=true; var result=await Api.CleanupImagesAsync(outlet,_storage.CutoffUtc); _storageBusy=false; _confirmCleanup=false; if (_outletId!=outlet) return; _storage=null; _storageMessage=result.IsSuccess?$"Removed {result.Data!.RemovedImages} photos; released {FormatBytes(result.Data.ReleasedBytes)}. Preview again to check for another batch.":result.ErrorMessage??"Cleanup failed. You can retry."; }

    /// <summary>
    /// Copies the settings into the editable fields. Null values fall back to 24 hours of
    /// retention, 4 photos and 3 MB per original photo.
    /// </summary>
    private void LoadRules()
    {
        if (_settings is null) return;
        _ruleLead=_settings.MinimumLeadHours;_ruleCapacity=_settings.DailyCapacity;_ruleAdvance=_settings.MinimumAdvancePercent;
        _ruleRadius=_settings.FreeDeliveryRadiusKm;_ruleFee=_settings.DeliveryFeePerKm;_ruleProof=_settings.ProofApprovalRequired;
        _ruleActive=_settings.IsActive;_rulePickup=_settings.AllowPickup;_ruleDelivery=_settings.AllowHomeDelivery;_retentionHours=_settings.PhotoRetentionHours??24;_maxPhotos=_settings.MaxPhotos??4;_maxOriginalMb=_settings.MaxOriginalPhotoMb??3;
    }

    /// <summary>
    /// After a successful save, LoadRules refreshes the editors from the settings the server
    /// returned.
    /// </summary>
    private async Task SaveRulesCore()
    {
        if (_settings is null || _outletId is not { } id) return;
        var result=await Api.SaveSettingsAsync(id,_settings with{MinimumLeadHours=_ruleLead,DailyCapacity=_ruleCapacity,
            MinimumAdvancePercent=_ruleAdvance,FreeDeliveryRadiusKm=_ruleRadius,DeliveryFeePerKm=_ruleFee,
            ProofApprovalRequired=_ruleProof,IsActive=_ruleActive,AllowPickup=_rulePickup,AllowHomeDelivery=_ruleDelivery});
        if (!result.IsSuccess) { Snackbar.Add(result.ErrorMessage??"Unable to save settings",Severity.Error);return; }
        _settings=result.Data;LoadRules();Snackbar.Add("Outlet ordering rules saved",Severity.Success);
    }

    /// <summary>
    /// The comparison uses local DateTime.Now, and completed or cancelled orders never count as
    /// overdue.
    /// </summary>
    private int OverdueCount => Orders.Count(x => x.PromiseAt < DateTime.Now && x.Status is not "Completed" and not "Cancelled");
    private IEnumerable<CakeOrder> CalendarOrders => Orders.Where(x => x.PromiseAt.Date >= _calendarStart && x.PromiseAt.Date < _calendarStart.AddDays(7) && x.Status != "Cancelled");
    /// <summary>
    /// The insights and settings tabs always show a count of 0.
    /// </summary>
    private (string Key, string Label, string Icon, int Count)[] Views => [("orders","Orders","receipt_long",Orders.Count),("production","Production board","view_kanban",ProductionTasks.Count()),("calendar","Calendar","calendar_month",DueThisWeek.Count),("insights","Sales & insights","insights",0),("settings","Order settings","settings",0)];
    /// <summary>
    /// Covers seven days starting today. Today is labelled "TODAY" and other days use the
    /// upper-cased short weekday name.
    /// </summary>
    private (DateTime Day,string Name,string Date,int Count,bool Selected)[] Days => Enumerable.Range(0,7).Select(i=>DateTime.Today.AddDays(i)).Select(d=>(d,d==DateTime.Today?"TODAY":d.ToString("ddd").ToUpperInvariant(),d.ToString("dd MMM"),Orders.Count(x=>x.PromiseAt.Date==d),_selectedDay==d)).ToArray();
    /// <summary>
    /// Each status's share of quoted sales is truncated to a whole percent, so 250 of 1000 gives
    /// 25. A divisor of at least 1 avoids division by zero when nothing is quoted.
    /// </summary>
    private (string Status,int Percent)[] RevenueBars => (_report?.SalesByStatus ?? new Dictionary<string, decimal>()).Select(x => (x.Key, (int)(x.Value*100/Math.Max(1,_report?.QuotedSales ?? 0)))).ToArray();
    /// <summary>
    /// Shows the top five flavours by order count as truncated percentages of all orders. For
    /// example, 3 of 8 orders gives 37.
    /// </summary>
    private (string Flavour,int Percent)[] PopularChoices => Orders.GroupBy(x=>x.Flavour).OrderByDescending(x=>x.Count()).Take(5).Select(x=>(x.Key,x.Count()*100/Math.Max(1,Orders.Count))).ToArray();
    private (string Key,string Name,string Detail,bool Done)[] OnboardingItems => [("brand","Brand & customer page","Logo, colours and customer-facing copy",_settings?.BrandProfileReady==true),("rules","Ordering rules","Lead time, capacity and advance",_settings?.OrderingRulesReady==true),("delivery","Pickup & delivery","Zones, fees and handover policy",_settings?.DeliveryReady==true),("payment","Payments & accounts","Methods, liability and revenue mapping",_settings?.PaymentsReady==true),("team","Team permissions","Assign production and approval access",_settings?.TeamPermissionsReady==true),("notice","Customer notifications","Connect SMS and WhatsApp templates",_settings?.NotificationsReady==true),("test","Test order & go live","Run the end-to-end readiness check",_settings?.TestOrderReady==true)];
    private int SetupCount => OnboardingItems.Count(x=>x.Done);
    /// <summary>
    /// Integer division over the seven onboarding items means 3 completed items shows 42.
    /// </summary>
    private int SetupPercent => SetupCount*100/7;
    /// <summary>
    /// Only active statuses reach the board. Any outstanding balance marks the task as "risk".
    /// </summary>
    private IEnumerable<ProductionTask> ProductionTasks => Orders.Where(x=>x.Status is "Confirmed" or "ProofApproval" or "Production" or "QualityCheck" or "Ready" or "OutForDelivery").Select(x=>new ProductionTask(StageLane(x.Status),x,x.Promise,string.IsNullOrWhiteSpace(x.AssignedTo)?"Unassigned":x.AssignedTo,x.NextStep,x.Balance>0?"risk":"normal"));
    private List<CakeOrder> DueToday => Orders.Where(x=>x.PromiseAt.Date==DateTime.Today).ToList();
    private List<CakeOrder> DueThisWeek => Orders.Where(x=>x.PromiseAt.Date>=DateTime.Today && x.PromiseAt.Date<DateTime.Today.AddDays(7)).ToList();
    /// <summary>
    /// The percentage is rounded, and it is 0 when there are no quoted sales.
    /// </summary>
    private int CollectionPercent => _report is {QuotedSales:>0} ? (int)Math.Round(_report.PaymentsReceived*100/_report.QuotedSales) : 0;
    /// <summary>
    /// Returns 0 when no default product is set or that product is not in _products.
    /// </summary>
    private decimal DefaultTaxRate => _products.FirstOrDefault(x=>x.Id==_settings?.DefaultProductId)?.TaxRate ?? 0;

    /// <summary>
    /// Each day's load is non-cancelled orders × 100 / daily capacity, capped at 100. With capacity
    /// 12, 9 orders give 75 and 15 orders give 100. Capacity defaults to 12 without settings, and a
    /// capacity of 0 is treated as 1.
    /// </summary>
    private CapacityDay[] CapacityDays => Enumerable.Range(0, 7).Select(offset => _calendarStart.AddDays(offset)).Select(day => new CapacityDay(
        day.ToString("ddd").ToUpperInvariant(), day.ToString("dd"), Math.Min(100, Orders.Count(x => x.PromiseAt.Date == day.Date && x.Status != "Cancelled") * 100 / Math.Max(1, _settings?.DailyCapacity ?? 12)), day.Date == DateTime.Today,
        Orders.Where(x => x.PromiseAt.Date == day.Date && x.Status != "Cancelled").Select(x => new CapacityItem(x.PromiseAt.ToString("h:mm tt"), x, x.Fulfilment == "Home delivery" ? "local_shipping" : "storefront")).ToArray())).ToArray();

    /// <summary>
    /// An empty status matches every order. "Enquiry" also matches "Awaiting outlet sync". The
    /// search ignores case and checks number, customer, phone and title together, and results are
    /// sorted by promise time.
    /// </summary>
    private IEnumerable<CakeOrder> FilteredOrders => Orders.Where(o => (_selectedDay is null || o.PromiseAt.Date == _selectedDay) && (_statusFilter.Length == 0 || o.Status == _statusFilter || (_statusFilter == "Enquiry" && o.Status == "Awaiting outlet sync")) && (string.IsNullOrWhiteSpace(_search) || $"{o.Number} {o.Customer} {o.Phone} {o.Title}".Contains(_search, StringComparison.OrdinalIgnoreCase))).OrderBy(o=>o.PromiseAt);

    /// <summary>
    /// Any view not listed, including "orders" and "insights", falls through to the default text.
    /// </summary>
    private string ViewKicker => _view switch { "production"=>"LIVE PRODUCTION QUEUE", "calendar"=>"PROMISE CALENDAR", "settings"=>"CUSTOM ORDER CONFIGURATION", _=>"UPCOMING PROMISES" };
    private string ViewTitle => _view switch { "production"=>"Production board", "calendar"=>"Delivery calendar", "settings"=>"Order settings", _=>"Custom orders" };
    private string ViewDescription => _view switch { "production"=>"Prioritise baking, layering, finishing and packing work.", "calendar"=>"Plan capacity around every pickup and delivery promise.", "settings"=>"Control pricing, advance rules, lead times and customer booking.", _=>$"{FilteredOrders.Count()} orders · sorted by required date and time" };
}
