/*
 * Runs a page where staff find a repair jobsheet, load its workflow, record how the device is
 * handed over (cash, online, refund, outstanding or bargain), collect any later outstanding
 * amount, and print the jobsheet. A search result goes to OpenSelected, which calls Open. Open
 * replaces _flow and rebuilds _request, copying the saved delivery when there is one. The computed
 * Balance and payment-state properties read both fields. Deliver posts _request and replaces _flow
 * with the server's reply, and CollectOutstanding reopens the jobsheet afterwards. Print may
 * create a payment order in _paymentOrder before BuildDeliveryPrintHtml reads it, so that order of
 * steps matters.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Helpers;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;
/// <summary>Mobile-friendly device care handover workspace.</summary>
public partial class JobsheetDeliveryPage : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
    [Inject] private PaymentProvidersApiClient PaymentProvidersApiClient { get; set; } = null!;
    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = null!;
    [Inject] private OwnerAdminApiClient AdminApi { get; set; } = null!;
    /// <summary>
    /// Read from the "id" query value; OnInitializedAsync opens the jobsheet only when it is
    /// positive.
    /// </summary>
    [SupplyParameterFromQuery(Name = "id")] public int? Id { get; set; }
    [Inject] private JobsheetsApiClient Api { get; set; } = null!;
    /// <summary>
    /// Null means no jobsheet is loaded, and most actions return early in that case.
    /// </summary>
    private JobsheetWorkflowDto? _flow;
    /// <summary>
    /// Holds the form state for a delivery. Open replaces it on every load, so unsaved edits are
    /// lost when another jobsheet is opened.
    /// </summary>
    private JobsheetDeliveryRequestDto _request = new();
    /// <summary>
    /// Set by Print just before the HTML is built, and reset to null there each time so an earlier
    /// order's payload is not reused.
    /// </summary>
    private PaymentOrderDto? _paymentOrder;
    private JobsheetDto? _selectedSearchResult;
    private bool _searchingRepairs;
    private bool _loadingRepair;
    private bool _savingDelivery;
    private bool _collectingOutstanding;
    /// <summary>
    /// Raised on each search so that only the newest search clears the busy flag.
    /// </summary>
    private int _searchVersion;
    /// <summary>
    /// Exact string comparison, so any other spelling or casing counts as not cancelled.
    /// </summary>
    private bool IsCancelled => _flow?.Jobsheet.Status == "Cancelled";
    /// <summary>
    /// Before delivery on a live job, the balance is TotalDue 1000 minus cash 600 minus online 300
    /// plus return 0, which gives 100 still due; a negative value means overpaid. On a cancelled
    /// job it is advance 500 plus verified gateway 200 minus return 700, which gives 0. Once a
    /// delivery exists, the server's OutstandingBalance is used.
    /// </summary>
    private decimal Balance => _flow is null
        ? 0
        : _flow.Delivery is null
            ? IsCancelled
                ? _flow.Jobsheet.AdvanceAmount + _flow.VerifiedGatewayPayments - _request.ReturnAmount
                : _flow.TotalDue - _request.CashAmount - _request.OnlineAmount + _request.ReturnAmount
            : _flow.OutstandingBalance;

    /// <summary>
    /// Shows the total minus any saved bargain, floored at zero.
    /// </summary>
    private decimal DisplayTotalDue => _flow is null
        ? 0
        : Math.Max(0, _flow.TotalDue - (_flow.Delivery?.BargainAmount ?? 0));
    /// <summary>
    /// Before delivery the state is ready when the local balance is within one hundredth of zero;
    /// after delivery it follows the server's IsPaymentDue flag.
    /// </summary>
    private bool PaymentStateReady => _flow?.Delivery is null
        ? Math.Abs(Balance) <= .01m
        : !_flow.IsPaymentDue;
    private string PaymentStateLabel => _flow?.Delivery is null
        ? PaymentStateReady ? "SETTLED" : "PAYMENT DUE"
        : _flow.IsPaymentDue ? "PAYMENT DUE" : "PAYMENT SETTLED";
    /// <summary>
    /// Needs at least one item, every quantity, unit price and line total above zero, and a
    /// positive parts total. Deliver checks this only for jobs that are not cancelled.
    /// </summary>
    private bool HasValidRepairItems => _flow is not null
        && _flow.RepairItems.Count > 0
        && _flow.RepairItems.All(x => x.Quantity > 0 && x.UnitPrice > 0 && x.LineTotal > 0)
        && _flow.PartsTotal > 0;
    /// <summary>
    /// The first message appears only when the loaded item list is empty. With no flow, the
    /// comparison is false and the second message is shown.
    /// </summary>
    private string RepairValidationMessage => _flow?.RepairItems.Count == 0
        ? "Add at least one repaired item from Repair Tracking before delivery."
        : "Every repaired item quantity and amount, and the total repair amount, must be greater than zero.";
    private string CurrencySymbol => CurrencyDisplay.Current.CurrencySymbol;
    private string Money(decimal amount) => CurrencyDisplay.Format(amount);
    private static string StatusTone(string status) => JobsheetStatusTheme.Tone(status);

    protected override async Task OnInitializedAsync()
    {
        // Loads currency settings before opening a jobsheet so that Money formats with the right
        // symbol.
        await CurrencyDisplay.LoadAsync();
        if (Id is > 0) await Open(Id.Value);
    }

    /// <summary>
    /// Puts the whole TotalDue into one channel and clears every other mode. For example, TotalDue
    /// 1500 with cash gives CashAmount 1500 and OnlineAmount 0, which leaves a pre-delivery Balance
    /// of 0.
    /// </summary>
    private void QuickPay(bool cash)
    {
        if (_flow is null) return;
        _request.CashAmount = cash ? _flow.TotalDue : 0;
        _request.OnlineAmount = cash ? 0 : _flow.TotalDue;
        _request.ReturnAmount = 0;
        _request.IsOutstanding = false;
        _request.IsBargain = false;
        _request.BargainAmount = 0;
    }
    /// <summary>
    /// Zeroes every amount so that the full total stays as the balance carried to outstanding.
    /// </summary>
    private void SelectOutstanding()
    {
        _request.CashAmount = 0;
        _request.OnlineAmount = 0;
        _request.ReturnAmount = 0;
        _request.BargainAmount = 0;
        _request.IsBargain = false;
        _request.IsOutstanding = true;
    }
    /// <summary>
    /// Zeroes the amounts and the bargain value here; Deliver works out the actual BargainAmount
    /// from the remaining Balance.
    /// </summary>
    private void SelectBargain()
    {
        _request.CashAmount = 0;
        _request.OnlineAmount = 0;
        _request.ReturnAmount = 0;
        _request.BargainAmount = 0;
        _request.IsOutstanding = false;
        _request.IsBargain = true;
    }
    private void ClearPayment()
    {
        _request.CashAmount = _request.OnlineAmount = _request.ReturnAmount = 0;
        _request.IsOutstanding = false;
        _request.IsBargain = false;
        _request.BargainAmount = 0;
    }
    /// <summary>
    /// Blank input returns no results without calling the API. Results are kept only for four
    /// statuses and capped at 20.
    /// </summary>
    private async Task<IEnumerable<JobsheetDto>> SearchRepairs(string value, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(value)) return [];
        var version = ++_searchVersion;
        _searchingRepairs = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            var result = await Api.GetAsync(value.Trim(), null, token);
            if (result.IsSuccess == false)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to search repairs.", Severity.Warning);
                return [];
            }
            return (result.Data ?? []).Where(x => x.Status is "Ready for Delivery" or "Delivered" or "Repairing" or "Cancelled").Take(20);
        }
        finally
        {
            // A slower, older search that finishes after a newer one leaves the busy flag to the
            // newer search.
            if (version == _searchVersion)
            {
                _searchingRepairs = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
    /// <summary>
    /// Joins the key fields with a middle dot for the autocomplete text. A null item gives an empty
    /// label.
    /// </summary>
    private static string RepairSearchLabel(JobsheetDto item) => item is null ? string.Empty
        : $"{item.JobsheetNumber} · {item.CustomerName} · {item.Mobile} · {item.Brand} {item.ModelName}";
    private async Task OpenSelected(JobsheetDto item)
    {
        _selectedSearchResult = item;
        if (item is not null) await Open(item.Id);
    }

    /// <summary>
    /// Clears _flow first so the page shows the loading state. On failure _flow stays null and a
    /// warning is shown.
    /// </summary>
    private async Task Open(int id)
    {
        _loadingRepair = true;
        _flow = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            var result = await Api.GetWorkflowAsync(id);
            if (result.IsSuccess == false || result.Data is null)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to open repair delivery.", Severity.Warning);
                return;
            }
            _flow = result.Data;
            _selectedSearchResult = _flow.Jobsheet;
            _request = new() { JobsheetId = id };
            // A cancelled job with no delivery prefills the refund as advance plus verified
            // gateway payments, which brings Balance to zero.
            if (IsCancelled && _flow.Delivery is null)
                _request.ReturnAmount = _flow.Jobsheet.AdvanceAmount + _flow.VerifiedGatewayPayments;
            // For an existing delivery, the form mirrors the saved values; the bargain mode is
            // inferred from a saved bargain amount above zero.
            if (_flow.Delivery is not null)
            {
                _request.CashAmount = _flow.Delivery.CashAmount;
                _request.OnlineAmount = _flow.Delivery.OnlineAmount;
                _request.ReturnAmount = _flow.Delivery.ReturnAmount;
                _request.BargainAmount = _flow.Delivery.BargainAmount;
                _request.IsBargain = _flow.Delivery.BargainAmount > 0;
                _request.IsOutstanding = _flow.Delivery.IsOutstanding;
                _request.Comment = _flow.Delivery.Comment;
            }
        }
        finally
        {
            _loadingRepair = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task Deliver()
    {
        // Stops a second submit while a save is still running.
        if (_savingDelivery) return;
        // Cancelled jobs skip the repair-item check because only a refund is recorded.
        if (!IsCancelled && !HasValidRepairItems)
        {
            Snackbar.Add(RepairValidationMessage, Severity.Warning);
            return;
        }
        // With bargain mode on, whatever balance remains becomes the bargain. After SelectBargain
        // with TotalDue 800, BargainAmount is 800; with cash 500 entered, it is 300. A negative
        // balance is clamped to 0, and bargain mode off sends 0.
        _request.BargainAmount = _request.IsBargain ? Math.Max(0, Balance) : 0;
        _savingDelivery = true;
        try
        {
            var result = await Api.DeliverAsync(_request);
            if (result.IsSuccess)
            {
                // The server's returned workflow replaces _flow, so the IsCancelled check in the
                // message reads the returned status.
                _flow = result.Data;
                Snackbar.Add(IsCancelled ? "Advance refund recorded in the outlet account."
                    : _request.IsOutstanding ? "Device delivered and repair balance added to borrow / outstanding."
                    : "Device delivered and payment recorded.", Severity.Success);
            }
            else
            {
                Snackbar.Add(result.ErrorMessage ?? "Delivery failed.", Severity.Warning);
            }
        }
        finally
        {
            _savingDelivery = false;
        }
    }

    private async Task CollectOutstanding()
    {
        // Acts only when a payment is due and no collection is already running.
        if (_flow is null || !_flow.IsPaymentDue || _collectingOutstanding) return;

        var parameters = new DialogParameters<InvoiceSettlementDialog>
        {
            { d => d.InvoiceNumber, _flow.Jobsheet.JobsheetNumber },
            { d => d.CustomerName, _flow.Jobsheet.CustomerName },
            { d => d.OutstandingAmount, _flow.OutstandingBalance },
            { d => d.IsRefund, false },
            { d => d.SourceLabel, "Repair jobsheet" }
        };
        var dialog = await DialogService.ShowAsync<InvoiceSettlementDialog>("Collect Repair Payment", parameters,
            new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        var value = await dialog.Result;
        // Proceeds only when the dialog returns a CollectInvoicePaymentDto; a closed or cancelled
        // dialog does nothing.
        if (value is null || value.Canceled || value.Data is not CollectInvoicePaymentDto collection) return;

        _collectingOutstanding = true;
        try
        {
            var result = await Api.CollectOutstandingAsync(new JobsheetReceivablePaymentDto
            {
                JobsheetId = _flow.Jobsheet.Id,
                Amount = collection.Amount,
                Method = collection.Method.ToString(),
                ReferenceNumber = collection.ReferenceNumber ?? string.Empty
            });
            if (!result.IsSuccess)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to collect repair payment.", Severity.Warning);
                return;
            }
            // Reopens the jobsheet to reload balances. This also rebuilds _request from the saved
            // delivery.
            await Open(_flow.Jobsheet.Id);
            Snackbar.Add("Repair payment collected. Outstanding balance and accounts were refreshed.", Severity.Success);
        }
        finally
        {
            _collectingOutstanding = false;
        }
    }

    private async Task Print()
    {
        if (_flow is null) return;
        var job = _flow.Jobsheet;
        // Falls back to default template settings when no template data is returned.
        var template = (await Api.GetTemplateAsync(job.OutletId)).Data
            ?? new JobsheetTemplateSettingsDto();
        var paymentTemplate = (await AdminApi.GetReceiptTemplateSettingsAsync(job.OutletId)).Data
            ?? new ReceiptTemplateSettingsDto();
        _paymentOrder = null;
        // Uses the outstanding balance after delivery and the total before it, never below zero.
        var paymentDue = Math.Max(0, _flow.Delivery is not null ? _flow.OutstandingBalance : _flow.TotalDue);
        // Creates an online payment order only when both QR settings are on and money is due. A
        // failed order leaves _paymentOrder null, so the HTML falls back to the configured UPI id.
        if (paymentTemplate.ShowPaymentQr && paymentTemplate.PaymentQrOnJobsheet && paymentDue > 0)
        {
            var order = await PaymentProvidersApiClient.CreateOrderAsync(new()
            {
                OutletId = job.OutletId,
                DocumentType = "Jobsheet",
                DocumentId = job.Id,
                DocumentNumber = job.JobsheetNumber,
                Amount = paymentDue
            });
            _paymentOrder = order.IsSuccess ? order.Data : null;
        }
        var delivery = _flow.Delivery;
        var nl = Environment.NewLine;
        // A plain-text version sent as TextContent alongside the HTML. Its Balance line uses the
        // same rule as BuildDeliveryPrintHtml.
        var text = string.Join(nl, template.BusinessName, template.HeaderTitle, template.Address,
            "Phone: " + template.PhoneNumber + "  WhatsApp: " + template.WhatsAppNumber, string.Empty,
            "JOBSHEET: " + job.JobsheetNumber, $"DATE: {job.ReceivedAt.ToLocalTime():dd MMM yyyy hh:mm tt}",
            "Customer: " + job.CustomerName, "Mobile: " + job.Mobile,
            $"Device: {job.DeviceType} - {job.Brand} {job.ModelName}", "Serial / IMEI: " + job.SerialOrImei,
            "Reported fault: " + job.ReportedFault, "Other fault: " + job.OtherFault,
            "Estimate: " + Money(job.EstimatedAmount), "Repair parts: " + Money(_flow.PartsTotal),
            "Advance: " + Money(job.AdvanceAmount), "Status: " + job.Status,
            string.Empty, "PAYMENT SUMMARY",
            "Cash: " + Money(delivery?.CashAmount ?? 0),
            "Online / card: " + Money(delivery?.OnlineAmount ?? 0),
            "Refund: " + Money(delivery?.ReturnAmount ?? 0),
            "Balance: " + Money(delivery is not null ? _flow.OutstandingBalance : IsCancelled ? job.AdvanceAmount : _flow.TotalDue),
            string.Empty, template.TermsAndConditions, string.Empty, template.FooterText);
        var renderedHtml = BuildDeliveryPrintHtml(job, template, paymentTemplate);
        // The route may be missing; the confirm dialog then shows browser print, an unconfigured
        // paper profile and the template theme.
        var route = (await AdminApi.ResolvePrintRouteAsync(job.OutletId, "Jobsheet")).Data;
        var confirmation = await DialogService.ShowAsync<JobsheetPrintConfirmDialog>(string.Empty,
            new DialogParameters<JobsheetPrintConfirmDialog>
            {
                { p => p.JobsheetNumber, job.JobsheetNumber },
                { p => p.CustomerName, job.CustomerName },
                { p => p.Device, (job.Brand + " " + job.ModelName).Trim() },
                { p => p.OutletName, job.OutletName },
                { p => p.PrinterName, route?.PrinterName ?? "Browser print" },
                { p => p.PaperProfile, route?.PaperProfile ?? "Not configured" },
                { p => p.PrintTemplate, route?.PrintTemplate ?? template.Theme },
                { p => p.HtmlContent, renderedHtml }
            },
            new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
        var confirmed = await confirmation.Result;
        // Printing continues only when the dialog returns true.
        if (confirmed is null || confirmed.Canceled || confirmed.Data is not true) return;

        // A new GUID in the idempotency key makes each confirmed print a separate dispatch job.
        var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
        {
            OutletId = job.OutletId,
            PrintType = "Jobsheet",
            Title = "Jobsheet " + job.JobsheetNumber,
            HtmlContent = renderedHtml,
            TextContent = text,
            ReferenceNumber = job.JobsheetNumber,
            IdempotencyKey = $"jobsheet:{job.Id}:delivery-print:{Guid.NewGuid():N}"
        });
        if (!dispatch.IsSuccess || dispatch.Data is null)
        {
            Snackbar.Add(dispatch.ErrorMessage ?? "Jobsheet print dispatch is unavailable.", Severity.Warning);
            return;
        }
        // Some routes need the browser to print; otherwise the dispatch result is only reported.
        if (dispatch.Data.RequiresBrowserPrint)
        {
            // The JS helper returns whether printing started. Paper defaults to A5 when the route
            // gives none.
            var printed = await JS.InvokeAsync<bool>("posPrint.printHtml", "Jobsheet " + job.JobsheetNumber,
                renderedHtml, dispatch.Data.Route?.PaperProfile ?? "A5", new { }, new
                {
                    ExecutionMode = dispatch.Data.ExecutionMode,
                    Destination = dispatch.Data.DispatchTarget,
                    Copies = dispatch.Data.Copies,
                    JobType = "Jobsheet"
                });
            Snackbar.Add(printed ? dispatch.Data.Message : "The selected print workflow is unavailable on this device.",
                printed ? Severity.Success : Severity.Warning);
        }
        else
        {
            // Shows success only when the print bridge reported itself online.
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
        }
    }

    /// <summary>
    /// Builds the printable jobsheet. Every dynamic value goes through Encode, which turns null
    /// into an empty string before HTML-encoding.
    /// </summary>
    private string BuildDeliveryPrintHtml(JobsheetDto job, JobsheetTemplateSettingsDto template,
        ReceiptTemplateSettingsDto paymentTemplate)
    {
        static string Encode(string? value) => System.Net.WebUtility.HtmlEncode(value ?? string.Empty);
        var delivery = _flow?.Delivery;
        var cash = delivery?.CashAmount ?? 0;
        var online = delivery?.OnlineAmount ?? 0;
        var refund = delivery?.ReturnAmount ?? 0;
        // After delivery the balance is the outstanding amount, a cancelled job without delivery
        // shows its advance, and otherwise the total due is shown. With no flow loaded the balance
        // is 0.
        var balance = delivery is not null ? _flow!.OutstandingBalance : IsCancelled ? job.AdvanceAmount : _flow?.TotalDue ?? 0;
        var terms = ParseTerms(template.TermsAndConditions);
        var termItems = string.Join(string.Empty, terms.Select(term => "<li>" + Encode(term) + "</li>"));
        // Shows the jobsheet's own status QR image when the template enables it and the job has
        // one.
        var logo = template.ShowQrCode && !string.IsNullOrWhiteSpace(job.QrCodeDataUri)
            ? "<img class=\"qr\" src=\"" + Encode(job.QrCodeDataUri) + "\" alt=\"Repair status QR\">" : string.Empty;
        var upiId = _paymentOrder?.UpiUri;
        // Adds a payment QR only for a job that is not cancelled, has both settings on and a
        // positive balance, and has either an order payload or a valid configured UPI id. The
        // order's payload is preferred; otherwise a QR is built from the configured id with the
        // balance and jobsheet number.
        var qr = !IsCancelled && paymentTemplate.ShowPaymentQr && paymentTemplate.PaymentQrOnJobsheet && balance > 0
            && (upiId is not null || UpiPaymentQr.IsValidUpiId(paymentTemplate.PaymentQrUpiId))
            ? $"<section class=\"payment-qr\"><img class=\"qr\" src=\"{Encode(upiId is null ? UpiPaymentQr.BuildDataUri(paymentTemplate.PaymentQrUpiId, paymentTemplate.PaymentQrPayeeName, balance, job.JobsheetNumber, UpiPaymentQr.ExpandNote(paymentTemplate.PaymentQrNote, job.JobsheetNumber), 5) : UpiPaymentQr.BuildDataUriFromPayload(upiId, 5))}\" alt=\"UPI payment QR\"><div><b>Scan to pay {Encode(Money(balance))}</b><small>UPI · {Encode(job.JobsheetNumber)}</small></div></section>"
            : string.Empty;
        var whatsApp = string.IsNullOrWhiteSpace(template.WhatsAppNumber) ? string.Empty : " &middot; WhatsApp: " + Encode(template.WhatsAppNumber);
        var header = string.IsNullOrWhiteSpace(template.HeaderText) ? string.Empty : "<p>" + Encode(template.HeaderText) + "</p>";
        return $@"<!doctype html><html><body><main class=""jobsheet-document"" data-theme=""{Encode(template.Theme)}"" data-layout=""{Encode(template.ContentLayout)}""><header><div>" +
            $"<small>GaldaNo Device Care</small><h1>{Encode(template.HeaderTitle)}</h1><h2>{Encode(template.BusinessName)}</h2><p>{Encode(template.Address)}</p><p>Phone: {Encode(template.PhoneNumber)}{whatsApp}</p>{header}</div>{logo}</header>" +
            $"<section class=\"document-number\"><b>{Encode(job.JobsheetNumber)}</b><span>{job.ReceivedAt.ToLocalTime():dd MMM yyyy hh:mm tt}</span></section>" +
            $"<h3>Customer &amp; device</h3><dl><dt>Customer</dt><dd>{Encode(job.CustomerName)}</dd><dt>Mobile</dt><dd>{Encode(job.Mobile)}</dd><dt>Device</dt><dd>{Encode(job.DeviceType + " - " + job.Brand + " " + job.ModelName)}</dd><dt>Serial / IMEI</dt><dd>{Encode(job.SerialOrImei)}</dd><dt>Accessories</dt><dd>{Encode(job.Accessories)}</dd></dl>" +
            $"<h3>Reported fault</h3><p>{Encode(job.ReportedFault)}</p><p>{Encode(job.OtherFault)}</p>" +
            $"<h3>Estimate &amp; delivery</h3><dl><dt>Estimate</dt><dd>{Encode(Money(job.EstimatedAmount))}</dd><dt>Repair parts</dt><dd>{Encode(Money(_flow?.PartsTotal ?? 0))}</dd><dt>Advance</dt><dd>{Encode(Money(job.AdvanceAmount))}</dd><dt>Status</dt><dd>{Encode(job.Status)}</dd><dt>Received by</dt><dd>{Encode(job.ReceivedBy)}</dd></dl>" +
            $"<h3>Payment summary</h3><dl><dt>Cash paid</dt><dd>{Encode(Money(cash))}</dd><dt>Online / card</dt><dd>{Encode(Money(online))}</dd><dt>Refund</dt><dd>{Encode(Money(refund))}</dd><dt>Balance</dt><dd>{Encode(Money(balance))}</dd></dl>{qr}" +
            $"<h3>Terms &amp; conditions</h3><ol>{termItems}</ol><footer>{Encode(template.FooterText)}</footer></main></body></html>";
    }
    /// <summary>
    /// Splits the terms into lines, trims them and strips a leading number or bullet marker. For
    /// example, "1. Warranty 30 days" becomes "Warranty 30 days" and "- No refund" becomes "No
    /// refund"; blank lines are dropped.
    /// </summary>
    private static List<string> ParseTerms(string? value) => (value ?? string.Empty)
        .Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(term => Regex.Replace(term, @"^\s*(?:\d+[.)]|[-*•])\s*", string.Empty))
        .Where(term => !string.IsNullOrWhiteSpace(term)).ToList();
}
