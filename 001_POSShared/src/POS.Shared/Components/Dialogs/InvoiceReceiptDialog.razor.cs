/*
 * Builds, previews and prints the receipt for one invoice inside a MudBlazor dialog. On
 * initialization it loads the user's role, currency settings, the outlet's receipt template, the
 * client tax profile and the outlet's invoice print route, and may create a payment order whose
 * UPI link feeds the payment QR. The paper profile, taken from the route or the template, chooses
 * between a thermal layout and a professional layout. BuildPrintHtml renders either layout, or the
 * GST legal detailed document, while BuildTextSummary renders a fixed 32-column plain-text copy.
 * PrintAsync sends both to the print dispatch service and falls back to the JavaScript print
 * helper, and AutoPrint triggers this once after initialization finishes.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Helpers;
using POS.Shared.Services;
using QRCoder;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace POS.Shared.Components.Dialogs;

public partial class InvoiceReceiptDialog : ComponentBase
{
    /// <summary>
    /// Cascaded dialog instance; Close and the auto-print path use it to dismiss the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    /// <summary>
    /// Every builder in this class reads from this invoice; the default instance keeps members
    /// non-null before parameters are assigned.
    /// </summary>
    [Parameter, EditorRequired] public InvoiceDetailDto Invoice { get; set; } = new();
    // Web users see the exact receipt document first. Physical print remains available in the footer.
    private bool _showExactPreview = true;
    /// <summary>
    /// Read only during initialization, to decide whether the reminder action is offered.
    /// </summary>
    [Inject] private IClientAuthService SmsAuth { get; set; } = null!;
    [Inject] private SmsApiClient SmsApi { get; set; } = null!;
    [Inject] private CustomerDocumentsApiClient CustomerDocuments { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// Calls the page's posPrint helper functions: copyText, printHtml and getLastError.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    /// <summary>
    /// Used only to create a payment order whose UPI link replaces the template's static payment
    /// QR.
    /// </summary>
    [Inject] private PaymentProvidersApiClient PaymentProvidersApiClient { get; set; } = null!;
    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = null!;
    /// <summary>
    /// Supplies the receipt template, the tax profile and the invoice print route for this outlet.
    /// </summary>
    [Inject] private OwnerAdminApiClient OwnerAdminApiClient { get; set; } = null!;
    /// <summary>
    /// Formats every money value in the HTML and text outputs; LoadAsync runs during initialization
    /// before these are built.
    /// </summary>
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;
    /// <summary>
    /// Created once per dialog instance and embedded in the idempotency key, so every dispatch from
    /// this dialog carries the same key, while a new dialog for the same invoice gets a different
    /// one.
    /// </summary>
    private readonly string _printDialogKey = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Text shown after a print attempt; PrintAsync clears it at the start of each attempt and
    /// SetPrintStatus fills it.
    /// </summary>
    private string _printStatusMessage = string.Empty;
    [Parameter] public bool AutoPrint { get; set; }
    /// <summary>
    /// Honoured only on the auto-print path, and only when that print reports success.
    /// </summary>
    [Parameter] public bool CloseAfterAutoPrint { get; set; }
    /// <summary>
    /// When true, status tags read "Reprint" in place of the payment status.
    /// </summary>
    [Parameter] public bool IsReprint { get; set; }
    /// <summary>
    /// True for users whose role code is OWNER or whose user type is SuperAdmin, compared without
    /// case.
    /// </summary>
    private bool _canRemind;
    /// <summary>
    /// True while a reminder request is awaiting its result.
    /// </summary>
    private bool _reminding;
    /// <summary>
    /// Ensures auto-print runs once, although OnAfterRenderAsync runs after every render.
    /// </summary>
    private bool _autoPrintStarted;
    /// <summary>
    /// Set only at the end of OnInitializedAsync, so auto-print never runs before the template, tax
    /// profile and route are loaded.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Guard that makes a second PrintAsync call return false while one is still running.
    /// </summary>
    private bool _isPrinting;
    private bool _printStatusIsSuccess;
    /// <summary>
    /// Holds defaults until the template response arrives, so builders can run before data loads.
    /// </summary>
    private ReceiptTemplateSettingsDto _receiptTemplate = new();
    private ClientTaxProfileDto _taxProfile = new();
    /// <summary>
    /// Stays null unless a payment order was created successfully; payment QR builders then fall
    /// back to the template UPI details.
    /// </summary>
    private PaymentOrderDto? _paymentOrder;
    /// <summary>
    /// Null when no invoice print route resolves for the outlet; the template's paper profile and
    /// print template apply then.
    /// </summary>
    private PrintRouteDto? _receiptRoute;
    /// <summary>
    /// Every GST-specific column, row and section below depends on this flag.
    /// </summary>
    private bool GstEnabled => _taxProfile.IsGstRegistered;
    /// <summary>
    /// Marks the reminder as in progress, asks the SMS API to queue it, then reports success as
    /// info or the API's error (or a fixed message) as a warning.
    /// </summary>
    private async Task QueueReminder()
    {
        _reminding = true;
        var result = await SmsApi.RemindInvoiceAsync(Invoice.Id);
        Snackbar.Add(result.IsSuccess ? "Reminder queued. Delivery requires an enabled SMS provider and approved template."
            : result.ErrorMessage ?? "Unable to queue the reminder.", result.IsSuccess ? Severity.Info : Severity.Warning);
        _reminding = false;
    }
    /// <summary>
    /// Needs a successful response with a non-blank link before copying; any exception from the
    /// JavaScript copy call is reported as a warning.
    /// </summary>
    private async Task CopyCustomerLink()
    {
        var link = await CustomerDocuments.InvoiceLinkAsync(Invoice.Id);
        if (!link.IsSuccess || string.IsNullOrWhiteSpace(link.Data))
        {
            Snackbar.Add(link.ErrorMessage ?? "Configure the public website URL before sharing invoices.", Severity.Warning);
            return;
        }
        try
        {
            await JSRuntime.InvokeVoidAsync("posPrint.copyText", link.Data);
            Snackbar.Add("Customer invoice link copied.", Severity.Success);
        }
        catch
        {
            Snackbar.Add("Unable to copy the customer link. Please try again.", Severity.Warning);
        }
    }
    /// <summary>
    /// Any profile not starting with "Thermal" uses the professional layout, e.g. "A5" or "HalfA4";
    /// because the profile is normalized, an unknown setting becomes Thermal80 and so the thermal
    /// layout.
    /// </summary>
    private bool IsProfessionalLayout => !EffectivePaperProfile.StartsWith("Thermal", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Takes the first letter of at most the first two words, upper-cased: "blue river cafe" gives
    /// "BR"; a null name uses "POS", and a blank name, which yields no initials, also returns
    /// "POS".
    /// </summary>
    private string BrandInitials
    {
        get
        {
            var initials = string.Concat((_receiptTemplate.BusinessName ?? "POS")
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Take(2)
                .Select(word => char.ToUpperInvariant(word[0])));
            return string.IsNullOrWhiteSpace(initials) ? "POS" : initials;
        }
    }
    /// <summary>
    /// Reports only the first recorded payment's method, even when several payments exist.
    /// </summary>
    private string PrimaryPaymentMethod => Invoice.Payments.FirstOrDefault()?.Method.ToString() ?? "Not captured";

    /// <summary>
    /// A non-blank route paper profile wins over the template default; both pass through
    /// NormalizePaperProfile.
    /// </summary>
    private string EffectivePaperProfile => NormalizePaperProfile(_receiptRoute?.PaperProfile, _receiptTemplate.DefaultPaperProfile);

    private string ReceiptDialogClass => $"receipt-dialog {ReceiptDialogProfileClass}";

    /// <summary>
    /// Rebuilds the whole print HTML on every read and wraps it in the preview document for the
    /// chosen paper width and theme accent.
    /// </summary>
    private string ExactPrintPreviewDocument => BuildPreviewDocument(BuildPrintHtml());

    /// <summary>
    /// Maps paper profiles onto a smaller set of dialog classes: Thermal60 shares the 58 class,
    /// Thermal82 the 80 class, and the portrait sheet sizes all share the A5 class.
    /// </summary>
    private string ReceiptDialogProfileClass => EffectivePaperProfile switch
    {
        "Thermal58" => "receipt-dialog--thermal58",
        "Thermal60" => "receipt-dialog--thermal58",
        "Thermal76" => "receipt-dialog--thermal76",
        "Thermal80" => "receipt-dialog--thermal80",
        "Thermal82" => "receipt-dialog--thermal80",
        "Thermal112" => "receipt-dialog--thermal112",
        "A5" => "receipt-dialog--a5",
        "A5Landscape" => "receipt-dialog--landscape",
        "A4" => "receipt-dialog--a5",
        "A4Landscape" => "receipt-dialog--landscape",
        "LegalPortrait" => "receipt-dialog--a5",
        "LegalLandscape" => "receipt-dialog--landscape",
        "HalfA4" => "receipt-dialog--a5",
        "Custom210x150" => "receipt-dialog--a5",
        _ => string.Empty
    };

    /// <summary>
    /// With a route, shows printer, connection, paper label and a copies suffix only when copies
    /// exceed one, e.g. 2 copies add " x 2".
    /// </summary>
    private string ReceiptRouteMessage => _receiptRoute is null
        ? "No invoice or compatible receipt printer route is configured for this outlet. The invoice preview remains available."
        : $"Invoice route: {_receiptRoute.PrinterName} ({_receiptRoute.ConnectionType}, {PaperProfileLabel(EffectivePaperProfile)}){(_receiptRoute.Copies > 1 ? $" x {_receiptRoute.Copies}" : string.Empty)}.";

    /// <summary>
    /// Steps run in a fixed order: the template must load before its tax number can be cleared, and
    /// the template and route must load before CanShowPaymentQr and the payment order depend on
    /// them.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var currentUser = await SmsAuth.GetCurrentUserAsync();
        _canRemind = currentUser?.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase) == true
            || currentUser?.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) == true;
        await CurrencyDisplay.LoadAsync();
        var response = await OwnerAdminApiClient.GetReceiptTemplateSettingsAsync(Invoice.OutletId);
        _receiptTemplate = response.Data ?? new ReceiptTemplateSettingsDto();
        var taxResponse = await OwnerAdminApiClient.GetClientTaxProfileAsync();
        _taxProfile = taxResponse.Data ?? new ClientTaxProfileDto();
        // Blanks the template tax number unless the client is GST-registered with a non-blank
        // GSTIN, so no layout prints a tax number then.
        if (!GstEnabled || string.IsNullOrWhiteSpace(_taxProfile.Gstin)) _receiptTemplate.TaxNumber = string.Empty;
        var printRouteResponse = await OwnerAdminApiClient.ResolvePrintRouteAsync(Invoice.OutletId, "Invoice");
        _receiptRoute = printRouteResponse.Data;

        // A payment order is requested only when the payment QR applies, the invoice has been
        // saved (Id above zero) and the outlet id is positive; the order is for the balance due.
        if (CanShowPaymentQr && Invoice.Id > 0 && Invoice.OutletId is > 0)
        {
            var orderResponse = await PaymentProvidersApiClient.CreateOrderAsync(new PaymentOrderCreateDto
            {
                OutletId = Invoice.OutletId.Value,
                DocumentType = "Invoice",
                DocumentId = Invoice.Id,
                DocumentNumber = Invoice.InvoiceNumber,
                Amount = Invoice.BalanceDue
            });
            // A failed order leaves this null, so the QR builders use the static UPI details from
            // the template.
            _paymentOrder = orderResponse.IsSuccess ? orderResponse.Data : null;
        }
        // Set last so that auto-print sees fully loaded settings.
        _initialized = true;
    }

    /// <summary>
    /// Runs after each render; auto-print waits until initialization has completed and never starts
    /// twice.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_initialized || !AutoPrint || _autoPrintStarted)
        {
            return;
        }

        // Set before awaiting the print, so a render during that await cannot start a second
        // print.
        _autoPrintStarted = true;
        var printed = await PrintAsync();
        // The dialog closes only when the print reports success and the caller asked for it.
        if (printed && CloseAfterAutoPrint)
        {
            MudDialog.Close();
        }
    }

    private void Close() => MudDialog.Close();

    /// <summary>
    /// Button handler; the success flag is not needed here because the status message already
    /// reports the outcome.
    /// </summary>
    private async Task PrintFromButtonAsync()
    {
        await PrintAsync();
    }

    /// <summary>
    /// Returns true when the document was printed. A failed dispatch falls back to browser
    /// printing; a dispatch handled without the browser succeeds only when the bridge is online;
    /// otherwise the browser helper prints with the dispatch details.
    /// </summary>
    private async Task<bool> PrintAsync()
    {
        if (_isPrinting)
        {
            return false;
        }

        _isPrinting = true;
        try
        {
            ClearPrintStatus();
            // Built once and reused by both the dispatch request and the browser fallback, so both
            // receive the same document.
            var htmlContent = BuildPrintHtml();
            var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
            {
                OutletId = Invoice.OutletId,
                PrintType = "Invoice",
                Title = "Invoice " + Invoice.InvoiceNumber,
                HtmlContent = htmlContent,
                TextContent = BuildTextSummary(),
                ReferenceNumber = Invoice.InvoiceNumber,
                IdempotencyKey = $"invoice:{Invoice.Id}:dialog:{_printDialogKey}"
            });

            if (!dispatch.IsSuccess || dispatch.Data is null)
            {
                SetPrintStatus(dispatch.ErrorMessage ?? "Print dispatch is unavailable. Invoice preview remains available.", false);
                return await PrintInBrowserAsync("Invoice " + Invoice.InvoiceNumber, htmlContent);
            }

            if (!dispatch.Data.RequiresBrowserPrint)
            {
                SetPrintStatus(dispatch.Data.Message, dispatch.Data.IsBridgeOnline);
                // Returning the bridge state means CloseAfterAutoPrint closes the dialog only when
                // the bridge was online.
                return dispatch.Data.IsBridgeOnline;
            }

            var printed = await PrintInBrowserAsync("Invoice " + Invoice.InvoiceNumber, htmlContent, dispatch.Data);
            if (printed)
            {
                // Shown as success only when the dispatch result names a route.
                SetPrintStatus(dispatch.Data.Message, dispatch.Data.Route is not null);
            }
            return printed;
        }
        finally
        {
            // Released in finally so that an exception during dispatch does not block later
            // prints.
            _isPrinting = false;
        }
    }

    /// <summary>
    /// Hands title, HTML, paper profile, layout options and, when a dispatch result exists, its
    /// execution mode, target and copies to the helper; the helper's boolean result is the outcome.
    /// </summary>
    private async Task<bool> PrintInBrowserAsync(string title, string html, PrintJobResultDto? dispatch = null)
    {
        bool printed;
        try
        {
            printed = await JSRuntime.InvokeAsync<bool>(
                "posPrint.printHtml",
                title,
                html,
                EffectivePaperProfile,
                BuildPrintOptions(),
                dispatch is null
                    ? null
                    : new { executionMode = dispatch.ExecutionMode, dispatchTarget = dispatch.DispatchTarget, copies = dispatch.Copies, documentType = "Invoice" });
        }
        catch (JSException)
        {
            // Raised when the helper function is missing or fails, so it is reported as
            // unavailable.
            SetPrintStatus("Print helper is unavailable. Restart the app and try again.", false);
            return false;
        }

        if (!printed)
        {
            // Reads the helper's last error code to choose a message; the two known codes get
            // specific text, and any other value, including null, is reported as a blocked popup.
            var lastError = await GetPrintHelperErrorAsync();
            var message = lastError == "windows-direct-unavailable"
                ? "Windows Direct printing is available only inside the installed GaldaNo Windows POS. Use Browser or Print Bridge from the web app."
                : lastError == "android-webview-print-unsupported"
                    ? "Android WebView cannot browser-print invoices. Configure an invoice printer route or print from the web/desktop app."
                    : "Browser blocked the print window. Allow popups and try again.";
            SetPrintStatus(message, false);
            return false;
        }

        return true;
    }

    private void ClearPrintStatus()
    {
        _printStatusMessage = string.Empty;
        _printStatusIsSuccess = false;
    }

    private void SetPrintStatus(string message, bool isSuccess)
    {
        _printStatusMessage = message;
        _printStatusIsSuccess = isSuccess;
    }

    /// <summary>
    /// Returns null when the helper call itself fails, which the caller treats as the generic popup
    /// message.
    /// </summary>
    private async Task<string?> GetPrintHelperErrorAsync()
    {
        try
        {
            return await JSRuntime.InvokeAsync<string?>("posPrint.getLastError");
        }
        catch (JSException)
        {
            return null;
        }
    }

    /// <summary>
    /// Route settings win over defaults and are clamped: density 3 in 1 to 5, font scale 100 in 85
    /// to 130 (a route value of 150 becomes 130), line width 32 in 24 to 48 characters, safe width
    /// 0 to 120 mm with 0 when unset.
    /// </summary>
    private object BuildPrintOptions()
    {
        return new
        {
            template = _receiptRoute?.PrintTemplate ?? _receiptTemplate.PrintTemplate,
            contentStyle = _receiptTemplate.ContentStyle,
            density = Math.Clamp(_receiptRoute?.PrintDensity ?? 3, 1, 5),
            fontScale = Math.Clamp(_receiptRoute?.FontScale ?? 100, 85, 130),
            lineWidthChars = Math.Clamp(_receiptRoute?.LineWidthChars ?? 32, 24, 48),
            safeWidthMm = Math.Clamp(_receiptRoute?.SafeWidthMm ?? 0, 0, 120)
        };
    }

    /// <summary>
    /// Copies the same plain-text summary that is sent with print jobs.
    /// </summary>
    private async Task CopyAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("posPrint.copyText", BuildTextSummary());
            Snackbar.Add("Receipt copied.", Severity.Success);
        }
        catch (JSException)
        {
            Snackbar.Add("Copy helper is unavailable. Restart the app and try again.", Severity.Warning);
        }
    }

    /// <summary>
    /// Returns the GST legal detailed document when that template applies; otherwise it builds one
    /// main element whose classes carry the paper profile, layout, theme, density and content style
    /// for the stylesheet.
    /// </summary>
    private string BuildPrintHtml()
    {
        if (UseGstLegalDetailedTemplate) return BuildGstLegalDetailedHtml();
        var stringBuilder = new StringBuilder();
        var theme = _receiptRoute?.PrintTemplate ?? _receiptTemplate.PrintTemplate;
        var density = Math.Clamp(_receiptRoute?.PrintDensity ?? 3, 1, 5);
        // CssToken turns the theme "Corporate Navy" into the class "template-corporate-navy",
        // while the data attributes keep the HTML-encoded raw values.
        stringBuilder.Append("<main class=\"receipt-print ")
            .Append(PrintProfileCssClass(EffectivePaperProfile))
            .Append(IsProfessionalLayout ? " receipt-print--professional" : string.Empty)
            .Append(" template-").Append(CssToken(theme))
            .Append(" paper-").Append(CssToken(EffectivePaperProfile))
            .Append(" density-").Append(density)
            .Append(" content-").Append(CssToken(_receiptTemplate.ContentStyle))
            .Append("\" data-theme=\"").Append(Html(theme)).Append("\" data-layout=\"").Append(Html(_receiptTemplate.ContentStyle)).Append("\">");
        stringBuilder.Append("<header class=\"receipt-print__header\">");
        stringBuilder.Append("<div class=\"receipt-print__brand\">");
        stringBuilder.Append("<h1>").Append(Html(_receiptTemplate.BusinessName)).Append("</h1>");
        // The professional header lists address lines and contact details, skipping blank values;
        // the thermal header shows only the invoice number under the name.
        if (IsProfessionalLayout)
        {
            stringBuilder.Append("<p>")
                .Append(Html(string.Join(", ", new[] { _receiptTemplate.AddressLine1, _receiptTemplate.AddressLine2 }.Where(value => !string.IsNullOrWhiteSpace(value))))).Append("</p>")
                .Append("<p>")
                .Append(Html(string.Join(" · ", new[] { _receiptTemplate.PhoneNumber, _receiptTemplate.Email, _receiptTemplate.Website }.Where(value => !string.IsNullOrWhiteSpace(value)))))
                .Append("</p>");
            if (!string.IsNullOrWhiteSpace(_receiptTemplate.BusinessSpecialization))
            {
                stringBuilder.Append("<p class=\"receipt-print__brand-specialization\"><strong>")
                    .Append(Html(_receiptTemplate.BusinessSpecialization))
                    .Append("</strong></p>");
            }
        }
        else
        {
            stringBuilder.Append("<p>").Append(Html(Invoice.InvoiceNumber)).Append("</p>");
        }
        stringBuilder.Append("</div>");
        // The tag shows the document title on the professional layout and the paper label on the
        // thermal layout.
        stringBuilder.Append("<div class=\"receipt-print__header-tags\">")
            .Append("<span class=\"receipt-print__tag\">").Append(Html(IsProfessionalLayout ? _receiptTemplate.DocumentTitle : PaperProfileLabel(EffectivePaperProfile))).Append("</span>");
        if (IsProfessionalLayout && !string.IsNullOrWhiteSpace(_receiptTemplate.TaxNumber))
        {
            stringBuilder.Append("<small class=\"receipt-print__tax-id\">")
                .Append(Html(_receiptTemplate.TaxNumberLabel + ": " + _receiptTemplate.TaxNumber))
                .Append("</small>");
        }
        // Professional layouts put the invoice QR in the header; the thermal layout places it in
        // its own section near the end, and neither does so in "Payment link" mode.
        if (IsProfessionalLayout && _receiptTemplate.ShowQrCode && _receiptTemplate.QrCodeMode != "Payment link")
        {
            stringBuilder.Append("<span class=\"receipt-print__header-qr\">")
                .Append("<img src=\"").Append(Html(BuildInvoiceQrDataUri())).Append("\" alt=\"Invoice QR code\">")
                .Append("<small>").Append(Html(_receiptTemplate.QrCodeMode == "Custom URL / text" ? "Scan for details" : "Verify invoice")).Append("</small>")
                .Append("</span>");
        }
        // The status tag always appears on thermal, and on professional only for a reprint with
        // the reprint label enabled.
        if (!IsProfessionalLayout || (IsReprint && _receiptTemplate.ShowReprintLabel))
        {
            stringBuilder.Append("<span class=\"receipt-print__tag receipt-print__tag--status\">").Append(Html(IsReprint ? "Reprint" : Invoice.PaymentStatus.ToString())).Append("</span>");
        }
        stringBuilder.Append("</div></header>");

        stringBuilder.Append("<section class=\"receipt-print__meta\">");
        stringBuilder.Append(PrintMetaRow("Invoice", Invoice.InvoiceNumber));
        // The stored date is converted to the device's local time before formatting.
        stringBuilder.Append(PrintMetaRow("Date", Invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy hh:mm tt")));
        if (_receiptTemplate.ShowCustomerName) stringBuilder.Append(PrintMetaRow("Customer", Invoice.CustomerName));
        // GSTIN details appear only with GST enabled and a customer GSTIN; the legal name falls
        // back to the customer name.
        if (GstEnabled && !string.IsNullOrWhiteSpace(Invoice.CustomerGstin))
        {
            stringBuilder.Append(PrintMetaRow("Customer GSTIN", Invoice.CustomerGstin));
            stringBuilder.Append(PrintMetaRow("Legal name", string.IsNullOrWhiteSpace(Invoice.CustomerLegalName) ? Invoice.CustomerName : Invoice.CustomerLegalName));
            stringBuilder.Append(PrintMetaRow("GST document", Invoice.GstDocumentType));
        }
        if (GstEnabled && !string.IsNullOrWhiteSpace(Invoice.PlaceOfSupply))
        {
            stringBuilder.Append(PrintMetaRow("Place of supply", Invoice.PlaceOfSupply));
            stringBuilder.Append(PrintMetaRow("Supply type", Invoice.GstSupplyType));
        }
        if (_receiptTemplate.ShowOutletName) stringBuilder.Append(PrintMetaRow("Outlet", Invoice.OutletName));
        if (_receiptTemplate.ShowServiceMode) stringBuilder.Append(PrintMetaRow("Service", Invoice.ServiceMode));
        stringBuilder.Append(PrintMetaRow("Items", Invoice.ItemCount.ToString()));
        stringBuilder.Append("</section>");

        stringBuilder.Append("<section class=\"receipt-print__section receipt-print__line-items\"><h2>Items</h2>");
        // The professional table numbers rows from 1 and adds the HSN and GST columns only when
        // enabled, keeping header and body columns aligned.
        if (IsProfessionalLayout)
        {
            stringBuilder.Append("<table class=\"receipt-print__table\"><thead><tr><th>#</th><th>Particular</th>");
            if (_receiptTemplate.ShowHsnCode) stringBuilder.Append("<th>HSN</th>");
            stringBuilder.Append("<th>Qty</th><th>Rate</th>");
            if (GstEnabled) stringBuilder.Append("<th>GST</th>");
            stringBuilder.Append("<th>Amount</th></tr></thead><tbody>");
            var counter = 0;
            foreach (var item in Invoice.Items)
            {
                stringBuilder.Append("<tr><td>").Append(++counter).Append("</td><td>").Append(Html(DisplayItemName(item))).Append("</td>");
                if (_receiptTemplate.ShowHsnCode) stringBuilder.Append("<td>").Append(Html(item.HsnCode)).Append("</td>");
                stringBuilder.Append("<td>").Append(item.Quantity).Append("</td><td>").Append(Html(CurrencyDisplay.Format(item.UnitPrice))).Append("</td>");
                // The "0.##" format drops trailing zeros: 18.00 prints as "18", 2.50 as "2.5".
                if (GstEnabled) stringBuilder.Append("<td>").Append(item.TaxRate.ToString("0.##")).Append("%</td>");
                stringBuilder.Append("<td>").Append(Html(CurrencyDisplay.Format(item.LineTotal))).Append("</td></tr>");
            }
            stringBuilder.Append("</tbody></table>");
        }
        else
        {
            // The thermal layout renders each item as a stacked card with name and total on top,
            // and quantity times price, plus the tax line when GST is enabled, below.
            stringBuilder.Append("<div class=\"receipt-print__items\">");
            foreach (var item in Invoice.Items)
            {
                stringBuilder.Append("<article class=\"receipt-print__item\">")
                    .Append("<div class=\"receipt-print__item-top\"><strong>").Append(Html(DisplayItemName(item))).Append("</strong><strong>").Append(Html(CurrencyDisplay.Format(item.LineTotal))).Append("</strong></div>")
                    .Append("<div class=\"receipt-print__item-sub\"><span>").Append(Html($"{item.Quantity} x {CurrencyDisplay.Format(item.UnitPrice)}")).Append("</span>");
                if (GstEnabled) stringBuilder.Append("<span>").Append(Html(TaxLine(item))).Append("</span>");
                stringBuilder.Append("</div></article>");
            }
            stringBuilder.Append("</div>");
        }
        stringBuilder.Append("</section>");

        // Discount is always printed here, unlike the text summary, which prints it only when
        // positive or when a coupon is present.
        stringBuilder.Append("<section class=\"receipt-print__section\"><h2>Totals</h2><div class=\"receipt-print__totals\">")
            .Append(PrintTotalRow("Sub total", CurrencyDisplay.Format(Invoice.SubTotal)))
            .Append(PrintTotalRow("Discount", CurrencyDisplay.Format(Invoice.Discount)));
        if (!string.IsNullOrWhiteSpace(Invoice.CouponCode)) stringBuilder.Append(PrintTotalRow("Coupon", CouponReceiptLabel));
        if (GstEnabled)
        {
            // Professional layouts list each tax component when the breakdown is enabled and
            // exists; otherwise a single Tax row appears, and thermal layouts add a separate GST
            // Split section further down.
            if (IsProfessionalLayout && _receiptTemplate.ShowTaxBreakdown && TaxBreakdownRows.Count > 0)
            {
                foreach (var tax in TaxBreakdownRows)
                {
                    stringBuilder.Append(PrintTotalRow(tax.Label, CurrencyDisplay.Format(tax.Amount)));
                }
            }
            else
            {
                stringBuilder.Append(PrintTotalRow("Tax", CurrencyDisplay.Format(Invoice.Tax)));
            }
        }
        // Paid is the sum of every recorded payment, not a stored total.
        stringBuilder.Append(PrintTotalRow("Grand total", CurrencyDisplay.Format(Invoice.GrandTotal), true))
            .Append(PrintTotalRow("Paid", CurrencyDisplay.Format(Invoice.Payments.Sum(payment => payment.Amount))));
        // Returns skip the balance row; the balance is emphasized only when money is still owed.
        if (!Invoice.IsSalesReturn) stringBuilder.Append(PrintTotalRow("Balance due", CurrencyDisplay.Format(Invoice.BalanceDue), Invoice.BalanceDue > 0));
        stringBuilder.Append(PrintTotalRow("Service mode", Invoice.ServiceMode));
        if (Invoice.IsSalesReturn)
        {
            stringBuilder.Append(PrintTotalRow("Original invoice", Invoice.OriginalInvoiceNumber ?? "Manual return"))
                .Append(PrintTotalRow("Refunded", CurrencyDisplay.Format(Invoice.RefundAmount)))
                .Append(PrintTotalRow("Refund mode", Invoice.RefundMethod?.ToString() ?? "Pending"))
                .Append(PrintTotalRow("Refund status", string.IsNullOrWhiteSpace(Invoice.RefundStatus) ? Invoice.PaymentStatus.ToString() : Invoice.RefundStatus));
        }
        stringBuilder.Append("</div>");
        if (IsProfessionalLayout)
        {
            stringBuilder.Append("<div class=\"receipt-print__settlement-details\">");
            if (_receiptTemplate.ShowAmountInWords)
                stringBuilder.Append("<div class=\"receipt-print__settlement-note\"><strong>Amount in words</strong><span>")
                    .Append(Html(ToIndianCurrencyWords(Invoice.GrandTotal))).Append("</span></div>");
            // The bank block appears when any of bank name, account number or IFSC is non-blank.
            if (_receiptTemplate.ShowBankDetails && new[] { _receiptTemplate.BankName, _receiptTemplate.BankAccountNumber, _receiptTemplate.BankIfsc }.Any(value => !string.IsNullOrWhiteSpace(value)))
                stringBuilder.Append("<div class=\"receipt-print__settlement-note\"><strong>Bank details</strong><span>")
                    .Append(Html(_receiptTemplate.BankName)).Append(" · ").Append(Html(_receiptTemplate.BankAccountName))
                    .Append("</span><span>A/C: ").Append(Html(_receiptTemplate.BankAccountNumber)).Append(" · IFSC: ").Append(Html(_receiptTemplate.BankIfsc)).Append("</span></div>");
            // Uses the payment order's UPI link when one exists, else a QR built from the template
            // UPI id for the balance due.
            if (CanShowPaymentQr)
                stringBuilder.Append("<div class=\"receipt-print__payment-qr\"><img src=\"").Append(Html(BuildPaymentQrDataUri())).Append("\" alt=\"UPI payment QR\"><span><strong>Scan to pay ")
                    .Append(Html(CurrencyDisplay.Format(Invoice.BalanceDue))).Append("</strong><small>UPI · ").Append(Html(Invoice.InvoiceNumber)).Append("</small></span></div>");
            stringBuilder.Append("</div>");
        }
        stringBuilder.Append("</section>");

        if (!IsProfessionalLayout && GstEnabled && TaxBreakdownRows.Count > 0)
        {
            stringBuilder.Append("<section class=\"receipt-print__section\"><h2>GST Split</h2><div class=\"receipt-print__totals\">");
            foreach (var tax in TaxBreakdownRows)
            {
                stringBuilder.Append(PrintTotalRow(tax.Label, CurrencyDisplay.Format(tax.Amount)));
            }
            stringBuilder.Append("</div></section>");
        }

        if (!IsProfessionalLayout && _receiptTemplate.ShowPaymentDetails && Invoice.Payments.Count > 0)
        {
            stringBuilder.Append("<section class=\"receipt-print__section\"><h2>Payments</h2><div class=\"receipt-print__totals\">");
            foreach (var payment in Invoice.Payments)
            {
                stringBuilder.Append(PrintTotalRow(payment.Method.ToString(), CurrencyDisplay.Format(payment.Amount)));
            }
            stringBuilder.Append("</div></section>");
        }

        if (IsProfessionalLayout && !string.IsNullOrWhiteSpace(_receiptTemplate.TermsAndConditions))
        {
            // The terms are HTML-encoded first and newlines are turned into line breaks
            // afterwards, so the inserted breaks stay markup.
            stringBuilder.Append("<section class=\"receipt-print__section receipt-print__terms\"><h2>Terms &amp; conditions</h2><p>")
                .Append(Html(_receiptTemplate.TermsAndConditions).Replace("\n", "<br>"))
                .Append("</p></section>");
        }

        // Thermal counterpart of the header QR that professional layouts use.
        if (_receiptTemplate.ShowQrCode && _receiptTemplate.QrCodeMode != "Payment link" && !IsProfessionalLayout)
        {
            stringBuilder.Append("<section class=\"receipt-print__qr\">")
                .Append("<img src=\"").Append(Html(BuildInvoiceQrDataUri())).Append("\" alt=\"Invoice QR code\">")
                .Append("<span>").Append(Html(_receiptTemplate.QrCodeMode == "Custom URL / text" ? "Scan for details" : "Verify invoice")).Append("</span>")
                .Append("</section>");
        }

        if (!IsProfessionalLayout && CanShowPaymentQr)
        {
            stringBuilder.Append("<section class=\"receipt-print__qr receipt-print__payment-qr\">")
                .Append("<img src=\"").Append(Html(BuildPaymentQrDataUri())).Append("\" alt=\"UPI payment QR\">")
                .Append("<span><strong>Scan to pay ").Append(Html(CurrencyDisplay.Format(Invoice.BalanceDue))).Append("</strong><small>UPI · ")
                .Append(Html(Invoice.InvoiceNumber)).Append("</small></span>")
                .Append("</section>");
        }

        if (IsProfessionalLayout && _receiptTemplate.ShowSignatureBlocks)
        {
            stringBuilder.Append("<section class=\"receipt-print__signatures\"><span>Customer signature</span><span>Authorised signatory</span></section>");
        }

        stringBuilder.Append("<footer class=\"receipt-print__footer\">");
        if (!string.IsNullOrWhiteSpace(_receiptTemplate.FooterText)) stringBuilder.Append(Html(_receiptTemplate.FooterText)).Append("<br>");
        if (!string.IsNullOrWhiteSpace(_receiptTemplate.PromotionFooter))
            stringBuilder.Append("<span class=\"receipt-print__promotion\">").Append(Html(_receiptTemplate.PromotionFooter)).Append("</span><br>");
        // The printed timestamp uses the current local time, so two builds of the same invoice
        // differ in this line.
        stringBuilder.Append("Printed ").Append(Html(DateTime.Now.ToString("dd MMM yyyy hh:mm tt"))).Append("</footer></main>");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Applies only when all hold: professional layout, GST enabled, service mode "GST Billing",
    /// and a print template named "GST Legal Detailed" or "GST Detailed", compared without case.
    /// </summary>
    private bool UseGstLegalDetailedTemplate
    {
        get
        {
            var template = _receiptRoute?.PrintTemplate ?? _receiptTemplate.PrintTemplate;
            return IsProfessionalLayout && GstEnabled && string.Equals(Invoice.ServiceMode, "GST Billing", StringComparison.OrdinalIgnoreCase)
                && (string.Equals(template, "GST Legal Detailed", StringComparison.OrdinalIgnoreCase) || string.Equals(template, "GST Detailed", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Produces a self-contained document with its own styles, an item table, a tax slab table and
    /// a totals block; "Inter" anywhere in the supply type, e.g. "Inter-State", selects IGST
    /// columns, while "Intra-State" keeps CGST and SGST.
    /// </summary>
    private string BuildGstLegalDetailedHtml()
    {
        var interstate = Invoice.GstSupplyType.Contains("Inter", StringComparison.OrdinalIgnoreCase);
        // Schema version 2 and above sums the stored taxable amounts; older invoices use grand
        // total minus tax, floored at zero.
        var netTaxable = Invoice.GstSchemaVersion >= 2
            ? Invoice.Items.Sum(item => item.TaxableAmount)
            : Math.Max(0m, Invoice.GrandTotal - Invoice.Tax);
        // Each line's gross after discount, floored at zero, summed as the basis for allocating
        // the taxable amount on older schemas.
        var lineBasis = Invoice.Items.Sum(item => Math.Max(0m, item.Quantity * item.UnitPrice - item.Discount));
        var rows = string.Join("", Invoice.Items.Select((item, index) =>
        {
            var gross = item.Quantity * item.UnitPrice;
            var lineGross = Math.Max(0m, gross - item.Discount);
            // Older schemas allocate netTaxable in proportion to each line: lines of 600 and 400
            // with a basis of 1000 and netTaxable 900 get 540 and 360; a zero basis gives zero.
            var taxable = Invoice.GstSchemaVersion >= 2
                ? item.TaxableAmount
                : lineBasis <= 0 ? 0m : Math.Round(lineGross * netTaxable / lineBasis, 2);
            var tax = item.TaxAmount;
            // Treats the gap between gross and taxable as the discount: gross 1000 and taxable 900
            // show "Disc 10%"; zero gross shows 0.
            var discountPercent = gross <= 0 ? 0m : (gross - taxable) * 100m / gross;
            var head = $"<tr><td>{index + 1}</td><td><b>{Html(DisplayItemName(item))}</b><small>{Html(item.ProductCode)}</small></td><td>{Html(item.HsnCode)}</td><td>{item.Quantity:N2}</td><td>{Html(item.Uom)}</td><td>{item.UnitPrice:N2}<small>Disc {discountPercent:0.##}%</small></td><td>{taxable:N2}</td>";
            // Intrastate rows fill CGST and a state column, which shows the UTGST rate when a
            // UTGST amount exists and the SGST rate otherwise, with SGST and UTGST amounts summed;
            // interstate rows fill only IGST.
            var cells = !interstate
                ? $"<td>{item.CgstRate:0.##}%<br><b>{item.CgstAmount:N2}</b></td><td>{(item.UtgstAmount > 0 ? item.UtgstRate : item.SgstRate):0.##}%<br><b>{(item.SgstAmount + item.UtgstAmount):N2}</b></td><td>—</td>"
                : $"<td>—</td><td>—</td><td>{item.IgstRate:0.##}%<br><b>{item.IgstAmount:N2}</b></td>";
            // The line total is taxable value plus the item's stored tax amount.
            return head + cells + $"<td><b>{(taxable + tax):N2}</b></td></tr>";
        }));
        // Groups items by tax rate in ascending order; intrastate rows show half the rate in both
        // columns (18 gives 9% and 9%), interstate rows show the full rate under IGST. Taxable
        // values here come from the stored item amounts for every schema version.
        var slabRows = string.Join("", Invoice.Items.GroupBy(item => item.TaxRate).OrderBy(group => group.Key).Select(group =>
        {
            var tax = group.Sum(item => item.TaxAmount);
            var taxableGroup = group.Sum(item => item.TaxableAmount);
            var cgst = group.Sum(item => item.CgstAmount);
            var state = group.Sum(item => item.SgstAmount + item.UtgstAmount);
            var igst = group.Sum(item => item.IgstAmount);
            return !interstate
                ? $"<tr><td>GST {group.Key:0.##}%</td><td>{taxableGroup:N2}</td><td>{group.Key / 2:0.##}%</td><td>{cgst:N2}</td><td>{group.Key / 2:0.##}%</td><td>{state:N2}</td><td>{tax:N2}</td></tr>"
                : $"<tr><td>GST {group.Key:0.##}%</td><td>{taxableGroup:N2}</td><td>—</td><td>—</td><td>{group.Key:0.##}%</td><td>{igst:N2}</td><td>{tax:N2}</td></tr>";
        }));
        var qr = BuildInvoiceQrDataUri();
        // The merchant QR does not require a balance, so a paid invoice still shows a QR whose
        // caption says the amount is not pre-filled.
        var paymentQr = CanShowMerchantUpiQr
            ? $"<section class=\"legal-payment\"><img src=\"{Html(BuildLegalPaymentQrDataUri())}\" alt=\"UPI payment QR\"><span><b>{(Invoice.BalanceDue > 0 ? "Scan to pay " + Html(CurrencyDisplay.Format(Invoice.BalanceDue)) : "Merchant UPI QR")}</b><small>{(Invoice.BalanceDue > 0 ? "Outstanding · " + Html(Invoice.InvoiceNumber) : "Paid invoice · amount not pre-filled · " + Html(Invoice.InvoiceNumber))}</small></span></section>"
            : string.Empty;
        var recipient = string.IsNullOrWhiteSpace(Invoice.CustomerLegalName) ? Invoice.CustomerName : Invoice.CustomerLegalName;
        // Each address joins only its non-blank parts with commas.
        var billingAddress = string.Join(", ", new[] { Invoice.CustomerAddress, Invoice.CustomerBillingAddressLine2, Invoice.CustomerBillingCity, Invoice.CustomerBillingState, Invoice.CustomerBillingPostalCode, Invoice.CustomerBillingCountry }.Where(value => !string.IsNullOrWhiteSpace(value)));
        var shippingAddress = string.Join(", ", new[] { Invoice.CustomerShippingAddress, Invoice.CustomerShippingCity, Invoice.CustomerShippingState, Invoice.CustomerShippingPostalCode }.Where(value => !string.IsNullOrWhiteSpace(value)));
        var partyCode = string.Join(" · ", new[] { Invoice.CustomerCode, Invoice.CustomerType }.Where(value => !string.IsNullOrWhiteSpace(value)));
        var contactNumbers = string.Join(" / ", new[] { Invoice.CustomerPhoneNumber, Invoice.CustomerAlternatePhoneNumber }.Where(value => !string.IsNullOrWhiteSpace(value)));
        var recipientDetails = string.Join("", new[]
        {
            string.IsNullOrWhiteSpace(partyCode) ? string.Empty : "<div><b>Code / type:</b> " + Html(partyCode) + "</div>",
            string.IsNullOrWhiteSpace(Invoice.CustomerContactPerson) ? string.Empty : "<div><b>Contact:</b> " + Html(Invoice.CustomerContactPerson) + "</div>",
            string.IsNullOrWhiteSpace(billingAddress) ? string.Empty : "<div><b>Address:</b> " + Html(billingAddress) + "</div>",
            string.IsNullOrWhiteSpace(contactNumbers) ? string.Empty : "<div><b>Phone:</b> " + Html(contactNumbers) + "</div>",
            string.IsNullOrWhiteSpace(Invoice.CustomerEmail) ? string.Empty : "<div><b>Email:</b> " + Html(Invoice.CustomerEmail) + "</div>",
            "<div><b>GSTIN:</b> " + Html(string.IsNullOrWhiteSpace(Invoice.CustomerGstin) ? "Unregistered" : Invoice.CustomerGstin) + "</div>"
        });
        // The consignee uses the billing address whenever the shipping address line is blank, even
        // if other shipping fields are set.
        var consigneeAddress = string.IsNullOrWhiteSpace(Invoice.CustomerShippingAddress) ? billingAddress : shippingAddress;
        var consigneeDetails = string.Join("", new[]
        {
            string.IsNullOrWhiteSpace(consigneeAddress) ? string.Empty : "<div><b>Address:</b> " + Html(consigneeAddress) + "</div>",
            string.IsNullOrWhiteSpace(contactNumbers) ? string.Empty : "<div><b>Phone:</b> " + Html(contactNumbers) + "</div>",
            string.IsNullOrWhiteSpace(Invoice.CustomerEmail) ? string.Empty : "<div><b>Email:</b> " + Html(Invoice.CustomerEmail) + "</div>",
            "<div><b>GSTIN:</b> " + Html(string.IsNullOrWhiteSpace(Invoice.CustomerGstin) ? "Unregistered" : Invoice.CustomerGstin) + "</div>"
        });
        // Paid is summed from the recorded payments, as on the other layouts.
        var paid = Invoice.Payments.Sum(payment => payment.Amount);
        // Doubled braces are literal CSS braces inside the interpolated string. Intrastate totals
        // split the invoice tax evenly, e.g. 180 prints CGST 90 and SGST 90, while interstate
        // prints CGST 0 and the whole tax as IGST. Only the bill total uses the currency
        // formatter; other amounts use "N2".
        return $@"<style>@page{{margin:7mm}}*{{box-sizing:border-box}}.gst-legal{{font-family:Arial,sans-serif;color:#17251f;border:1px solid #294f40;min-height:190mm}}.gst-legal header{{position:relative;display:flex;justify-content:space-between;padding:4mm;border-top:3mm solid #087b52;border-bottom:1px solid #294f40}}.gst-legal h1{{margin:0;color:#075c40;font-size:22px}}.gst-legal header p{{margin:.5mm 0;font-size:9px}}.legal-meta{{padding-right:25mm;text-align:right}}.legal-meta h2{{margin:1mm 0}}.legal-doc-qr{{position:absolute;right:4mm;top:3mm;text-align:center}}.legal-doc-qr img{{display:block;width:18mm;height:18mm}}.legal-doc-qr small{{font-size:6px}}.legal-info{{display:grid;grid-template-columns:1.2fr 1.2fr 1fr}}.legal-box{{min-height:25mm;padding:2mm;border-right:1px solid #294f40;border-bottom:1px solid #294f40;font-size:8px}}.legal-box:last-child{{border-right:0}}.legal-box small{{display:block;color:#087b52;font-weight:900}}.legal-table,.legal-tax{{width:100%;border-collapse:collapse;font-size:7px}}.legal-table th,.legal-table td,.legal-tax th,.legal-tax td{{padding:1mm;border:1px solid #769487;vertical-align:top}}.legal-table th,.legal-tax th{{background:#e5f3ed;color:#164b38;text-align:center}}.legal-table td:nth-child(n+4){{text-align:right}}.legal-table td small{{display:block}}.legal-summary{{display:grid;grid-template-columns:1fr 68mm}}.legal-settlement>section,.legal-note{{padding:2mm;border-bottom:1px solid #9bb0a6;font-size:8px}}.legal-payment{{display:flex;align-items:center;gap:2mm}}.legal-payment img{{width:20mm;height:20mm}}.legal-payment span{{display:grid}}.legal-totals{{border-left:1px solid #294f40}}.legal-totals div{{display:flex;justify-content:space-between;padding:1.3mm;border-bottom:1px solid #9bb0a6;font-size:8px}}.legal-grand{{font-size:11px!important;font-weight:900;background:#eaf7f1;color:#075c40}}.legal-terms{{min-height:14mm;padding:2mm;border-top:1px solid #294f40;font-size:8px}}.legal-sign{{display:flex;justify-content:space-between;align-items:end;min-height:12mm;padding:2mm;font-size:8px}}.legal-footer{{padding:1mm;border-top:1px solid #294f40;text-align:center;font-size:7px}}</style><main class=""gst-legal""><header><div><h1>{Html(_receiptTemplate.BusinessName)}</h1><b>{Html(Invoice.OutletName)}</b><p>{Html(_receiptTemplate.AddressLine1)} {Html(_receiptTemplate.AddressLine2)}</p><p>{Html(_receiptTemplate.PhoneNumber)} · {Html(_receiptTemplate.Email)}</p><p>{Html(_receiptTemplate.TaxNumberLabel)}: {Html(_receiptTemplate.TaxNumber)}</p></div><div class=""legal-meta""><b>{Html(_receiptTemplate.DocumentTitle)}</b><h2>{Html(Invoice.InvoiceNumber)}</h2><div>Original for Recipient</div><div>{Invoice.InvoiceDate.ToLocalTime():dd MMM yyyy}</div></div><div class=""legal-doc-qr""><img src=""{Html(qr)}"" alt=""Invoice QR""><small>VERIFY INVOICE</small></div></header><section class=""legal-info""><div class=""legal-box""><small>DETAILS OF RECIPIENT (BILLED TO)</small><b>{Html(recipient)}</b>{recipientDetails}</div><div class=""legal-box""><small>DETAILS OF CONSIGNEE (SHIPPED TO)</small><b>{Html(recipient)}</b>{consigneeDetails}</div><div class=""legal-box""><small>INVOICE &amp; SUPPLY</small><div><b>Invoice date:</b> {Invoice.InvoiceDate.ToLocalTime():dd/MM/yyyy}</div><div><b>Invoice no.:</b> {Html(Invoice.InvoiceNumber)}</div><div><b>Place of supply:</b> {Html(Invoice.PlaceOfSupply)}</div><div><b>Supply:</b> {Html(interstate ? "Inter-State · IGST" : "Intra-State · CGST + SGST")}</div><div><b>Vehicle no.:</b> {Html(Invoice.CustomerVehicleNumber)}</div></div></section><table class=""legal-table""><thead><tr><th>S.No</th><th>Part No / Description</th><th>HSN/SAC</th><th>Qty</th><th>UOM</th><th>Unit Price</th><th>Taxable</th><th>CGST</th><th>SGST</th><th>IGST</th><th>Total</th></tr></thead><tbody>{rows}</tbody></table><table class=""legal-tax""><thead><tr><th>Tax rate</th><th>Taxable value</th><th>CGST rate</th><th>CGST amount</th><th>{(interstate ? "IGST rate" : "SGST rate")}</th><th>{(interstate ? "IGST amount" : "SGST amount")}</th><th>Total tax</th></tr></thead><tbody>{slabRows}</tbody></table><section class=""legal-summary""><div class=""legal-settlement""><div class=""legal-note""><b>Bank details</b><br>{Html(_receiptTemplate.BankName)} · {Html(_receiptTemplate.BankAccountName)}<br>A/C: {Html(_receiptTemplate.BankAccountNumber)} · IFSC: {Html(_receiptTemplate.BankIfsc)}</div><div class=""legal-note""><b>Amount in words</b><br>INR {Html(ToIndianCurrencyWords(Invoice.GrandTotal))}</div>{paymentQr}</div><div class=""legal-totals""><div><span>Gross taxable</span><b>{Invoice.SubTotal:N2}</b></div><div><span>Discount</span><b>-{Invoice.Discount:N2}</b></div><div><span>Net taxable</span><b>{netTaxable:N2}</b></div><div><span>CGST</span><b>{(interstate ? 0 : Invoice.Tax / 2m):N2}</b></div><div><span>{(interstate ? "IGST" : "SGST")}</span><b>{(interstate ? Invoice.Tax : Invoice.Tax / 2m):N2}</b></div><div><span>Total tax</span><b>{Invoice.Tax:N2}</b></div><div class=""legal-grand""><span>Bill total</span><b>{Html(CurrencyDisplay.Format(Invoice.GrandTotal))}</b></div><div><span>Paid</span><b>{paid:N2}</b></div><div><span>Balance</span><b>{Invoice.BalanceDue:N2}</b></div></div></section><section class=""legal-terms""><b>Terms &amp; conditions</b><br>{Html(_receiptTemplate.TermsAndConditions).Replace("\n", "<br>")}</section><section class=""legal-sign""><span>Customer signature</span><span>For {Html(_receiptTemplate.BusinessName)}<br><br>Authorised signatory</span></section><footer class=""legal-footer"">{Html(_receiptTemplate.FooterText)} · {Html(_receiptTemplate.PromotionFooter)}</footer></main>";
    }

    /// <summary>
    /// Wraps the print HTML in a preview page sized to the paper profile and tinted with the theme
    /// accent.
    /// </summary>
    private string BuildPreviewDocument(string html)
    {
        var theme = _receiptRoute?.PrintTemplate ?? _receiptTemplate.PrintTemplate;
        // Known theme names get their own accent, and every other theme shares the last colour.
        var accent = theme switch
        {
            "Corporate Navy" => "#173e67",
            "Royal Violet" => "#6531ad",
            "Warm Gold" => "#967027",
            "Classic Ledger" => "#504735",
            _ => "#08765d"
        };
        // Portrait A4, HalfA4, the custom size and any unlisted profile all preview at 210mm.
        var width = EffectivePaperProfile switch
        {
            "Thermal58" or "Thermal60" => "58mm",
            "Thermal76" => "76mm",
            "Thermal80" or "Thermal82" => "80mm",
            "Thermal112" => "112mm",
            "A5" => "148mm",
            "A5Landscape" => "210mm",
            "A4Landscape" => "297mm",
            "LegalPortrait" => "216mm",
            "LegalLandscape" => "356mm",
            "Custom210x150" or "HalfA4" => "210mm",
            _ => "210mm"
        };
        return POS.Shared.Helpers.PrintHtmlPreview.BuildInvoice(html, width, accent);
    }

    /// <summary>
    /// Payload precedence is the template's custom QR value trimmed, then a UPI link with payee
    /// name, invoice number and grand total in "Payment link" mode (e.g. am=1180.00), then a
    /// pipe-separated text of a fixed prefix, invoice number, business name and grand total. The
    /// GST legal document calls this in every mode, so the UPI branch can apply there.
    /// </summary>
    private string BuildInvoiceQrDataUri()
    {
        var payload = !string.IsNullOrWhiteSpace(_receiptTemplate.QrCodeValue)
            ? _receiptTemplate.QrCodeValue.Trim()
            : _receiptTemplate.QrCodeMode == "Payment link"
                ? $"upi://pay?pn={Uri.EscapeDataString(_receiptTemplate.BusinessName)}&tn={Uri.EscapeDataString(Invoice.InvoiceNumber)}&am={Invoice.GrandTotal:0.00}"
                : $"GaldaNo Invoice|{Invoice.InvoiceNumber}|{_receiptTemplate.BusinessName}|{Invoice.GrandTotal:0.00}";
        using var generator = new QRCodeGenerator();
        // Uses error correction level Q; the module size is 5 pixels for professional layouts and
        // 4 for thermal.
        using var data = generator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q);
        var pngQrCode = new PngByteQRCode(data);
        var bytes = pngQrCode.GetGraphic(IsProfessionalLayout ? 5 : 4);
        return "data:image/png;base64," + Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Requires the template switches, a non-return invoice, a positive balance and a valid UPI id.
    /// </summary>
    private bool CanShowPaymentQr => _receiptTemplate.ShowPaymentQr
        && _receiptTemplate.PaymentQrOnInvoice
        && !Invoice.IsSalesReturn
        && Invoice.BalanceDue > 0
        && UpiPaymentQr.IsValidUpiId(_receiptTemplate.PaymentQrUpiId);
    /// <summary>
    /// Same as CanShowPaymentQr but without the balance condition, for the legal document's
    /// merchant QR.
    /// </summary>
    private bool CanShowMerchantUpiQr => _receiptTemplate.ShowPaymentQr
        && _receiptTemplate.PaymentQrOnInvoice
        && !Invoice.IsSalesReturn
        && UpiPaymentQr.IsValidUpiId(_receiptTemplate.PaymentQrUpiId);

    /// <summary>
    /// A payment order's UPI link takes precedence; otherwise the QR encodes the template UPI id
    /// and payee, the balance due, the invoice number and the expanded note.
    /// </summary>
    private string BuildPaymentQrDataUri()
        => _paymentOrder is null
            ? UpiPaymentQr.BuildDataUri(
                _receiptTemplate.PaymentQrUpiId,
                _receiptTemplate.PaymentQrPayeeName,
                Invoice.BalanceDue,
                Invoice.InvoiceNumber,
                UpiPaymentQr.ExpandNote(_receiptTemplate.PaymentQrNote, Invoice.InvoiceNumber),
                IsProfessionalLayout ? 5 : 4)
            : UpiPaymentQr.BuildDataUriFromPayload(_paymentOrder.UpiUri, IsProfessionalLayout ? 5 : 4);

    /// <summary>
    /// Tries the payment order first, then an amount-bearing QR while a balance remains; a paid
    /// invoice gets a link without an amount that names the payee (falling back to the business
    /// name), INR currency and the invoice number as reference.
    /// </summary>
    private string BuildLegalPaymentQrDataUri()
    {
        if (_paymentOrder is not null) return UpiPaymentQr.BuildDataUriFromPayload(_paymentOrder.UpiUri, 5);
        if (Invoice.BalanceDue > 0) return UpiPaymentQr.BuildDataUri(_receiptTemplate.PaymentQrUpiId, _receiptTemplate.PaymentQrPayeeName, Invoice.BalanceDue, Invoice.InvoiceNumber, UpiPaymentQr.ExpandNote(_receiptTemplate.PaymentQrNote, Invoice.InvoiceNumber), 5);
        var payee = string.IsNullOrWhiteSpace(_receiptTemplate.PaymentQrPayeeName) ? _receiptTemplate.BusinessName : _receiptTemplate.PaymentQrPayeeName.Trim();
        return UpiPaymentQr.BuildDataUriFromPayload($"upi://pay?pa={Uri.EscapeDataString(_receiptTemplate.PaymentQrUpiId.Trim())}&pn={Uri.EscapeDataString(payee)}&cu=INR&tr={Uri.EscapeDataString(Invoice.InvoiceNumber)}&tn={Uri.EscapeDataString("Payment reference " + Invoice.InvoiceNumber)}", 5);
    }

    /// <summary>
    /// Works on the absolute value, so the sign is not printed; paise round half away from zero.
    /// 1234.50 yields "One Thousand Two Hundred Thirty Four Rupees and Fifty Paise Only", and 0
    /// yields "Zero Rupees Only".
    /// </summary>
    private static string ToIndianCurrencyWords(decimal amount)
    {
        var whole = (long)Math.Floor(Math.Abs(amount));
        var paise = (int)Math.Round((Math.Abs(amount) - whole) * 100m, MidpointRounding.AwayFromZero);
        var value = whole == 0 ? "Zero" : NumberWords(whole);
        return paise <= 0 ? value + " Rupees Only" : value + " Rupees and " + NumberWords(paise) + " Paise Only";
    }
    /// <summary>
    /// Uses Indian grouping of crore, lakh and thousand, recursing on each group's count: 2,500,000
    /// is below a crore, so it becomes NumberWords(25) plus "Lakh", giving "Twenty Five Lakh". Zero
    /// returns an empty string, which is why callers handle zero themselves.
    /// </summary>
    private static string NumberWords(long number)
    {
        string[] ones = ["", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen"];
        string[] tens = ["", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety"];
        // Below 20 maps directly, below 100 joins tens and ones and trims, so 40 gives "Forty",
        // and hundreds recurse on the remainder: 234 gives "Two Hundred Thirty Four".
        string BelowThousand(long value) => value == 0 ? "" : value < 20 ? ones[value] : value < 100 ? (tens[value / 10] + " " + ones[value % 10]).Trim() : (ones[value / 100] + " Hundred " + BelowThousand(value % 100)).Trim();
        var parts = new List<string>();
        foreach (var unit in new[] { (10000000L, "Crore"), (100000L, "Lakh"), (1000L, "Thousand") })
        {
            if (number < unit.Item1) continue;
            parts.Add(NumberWords(number / unit.Item1) + " " + unit.Item2);
            number %= unit.Item1;
        }
        if (number > 0) parts.Add(BelowThousand(number));
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Builds the plain-text receipt at a fixed 32 characters, independent of the route's line
    /// width setting; it serves as the dispatch text content and as the copied receipt.
    /// </summary>
    private string BuildTextSummary()
    {
        var lines = new List<string>
        {
            Center(_receiptTemplate.BusinessName, 32),
            Center(Invoice.OutletName, 32),
            Line(32),
            Pair("Invoice", Invoice.InvoiceNumber, 32),
            Pair("Date", Invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy hh:mm tt"), 32)
        };

        if (_receiptTemplate.ShowCustomerName) lines.Add(Pair("Customer", Invoice.CustomerName, 32));
        if (GstEnabled && !string.IsNullOrWhiteSpace(Invoice.CustomerGstin))
        {
            lines.Add(Pair("Customer GSTIN", Invoice.CustomerGstin, 32));
            lines.Add(Pair("GST document", Invoice.GstDocumentType, 32));
            if (!string.IsNullOrWhiteSpace(Invoice.PlaceOfSupply))
            {
                lines.Add(Pair("Place of supply", Invoice.PlaceOfSupply, 32));
                lines.Add(Pair("Supply type", Invoice.GstSupplyType, 32));
            }
        }
        if (_receiptTemplate.ShowServiceMode) lines.Add(Pair("Service", Invoice.ServiceMode, 32));
        lines.Add(Pair("Items", Invoice.ItemCount.ToString(), 32));
        lines.Add(Line(32));
        lines.Add("ITEMS");
        lines.Add(Line(32));

        foreach (var item in Invoice.Items)
        {
            lines.AddRange(Wrap(DisplayItemName(item), 32));
            // Quantities drop trailing zeros, so 2.00 prints as "2" and 1.50 as "1.5".
            var qtyPrice = $"{item.Quantity:0.##} x {CurrencyDisplay.Format(item.UnitPrice)}";
            lines.Add(Pair(qtyPrice, CurrencyDisplay.Format(item.LineTotal), 32));
            var taxLine = TaxLine(item);
            if (!string.IsNullOrWhiteSpace(taxLine))
            {
                lines.AddRange(Wrap(taxLine, 32));
            }
            lines.Add(string.Empty);
        }

        lines.Add(Line(32));
        lines.Add(Pair("Sub total", CurrencyDisplay.Format(Invoice.SubTotal), 32));
        // The discount line appears only when positive or when a coupon exists; the coupon label
        // is appended to the caption.
        if (Invoice.Discount > 0 || !string.IsNullOrWhiteSpace(Invoice.CouponCode))
        {
            lines.Add(Pair(string.IsNullOrWhiteSpace(Invoice.CouponCode) ? "Discount" : "Discount " + CouponReceiptLabel,
                CurrencyDisplay.Format(Invoice.Discount), 32));
        }
        // The Tax line is printed whether or not GST is enabled.
        lines.Add(Pair("Tax", CurrencyDisplay.Format(Invoice.Tax), 32));
        lines.Add(Pair("GRAND TOTAL", CurrencyDisplay.Format(Invoice.GrandTotal), 32));
        lines.Add(Pair("Paid", CurrencyDisplay.Format(Invoice.Payments.Sum(payment => payment.Amount)), 32));
        lines.Add(Pair("Status", Invoice.PaymentStatus.ToString(), 32));

        if (Invoice.IsSalesReturn)
        {
            lines.Add(Line(32));
            lines.Add("RETURN");
            lines.Add(Pair("Original invoice", Invoice.OriginalInvoiceNumber ?? "Manual return", 32));
            lines.Add(Pair("Refunded", CurrencyDisplay.Format(Invoice.RefundAmount), 32));
            lines.Add(Pair("Refund mode", Invoice.RefundMethod?.ToString() ?? "Pending", 32));
            lines.Add(Pair("Refund status", string.IsNullOrWhiteSpace(Invoice.RefundStatus) ? Invoice.PaymentStatus.ToString() : Invoice.RefundStatus, 32));
        }

        // Reuses the same tax breakdown as the HTML layouts, one line per label and rate.
        if (GstEnabled && TaxBreakdownRows.Count > 0)
        {
            lines.Add(Line(32));
            lines.Add("GST Split:");
            lines.AddRange(TaxBreakdownRows.Select(row => Pair(row.Label, CurrencyDisplay.Format(row.Amount), 32)));
        }

        if (_receiptTemplate.ShowPaymentDetails && Invoice.Payments.Count > 0)
        {
            lines.Add(Line(32));
            lines.Add("PAYMENTS");
            foreach (var payment in Invoice.Payments)
            {
                lines.Add(Pair(payment.Method.ToString(), CurrencyDisplay.Format(payment.Amount), 32));
            }
        }

        if (!string.IsNullOrWhiteSpace(_receiptTemplate.FooterText))
        {
            lines.Add(Line(32));
            lines.AddRange(Wrap(_receiptTemplate.FooterText, 32));
        }

        lines.Add(Line(32));
        lines.Add(Center("Thank you", 32));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// A receipt-specific name overrides everything; otherwise the variant is appended as "Product
    /// - Variant" when present.
    /// </summary>
    private static string DisplayItemName(InvoiceItemDto item)
    {
        if (!string.IsNullOrWhiteSpace(item.ReceiptItemName)) return item.ReceiptItemName;
        return string.IsNullOrWhiteSpace(item.VariantName) ? item.ProductName : item.ProductName + " - " + item.VariantName;
    }

    private sealed record TaxBreakdownRow(string Label, decimal Rate, decimal Amount);

    /// <summary>
    /// Reads "CODE - Name" when the coupon has a name, else just the code, or empty when there is
    /// no code.
    /// </summary>
    private string CouponReceiptLabel => string.IsNullOrWhiteSpace(Invoice.CouponName)
        ? Invoice.CouponCode ?? string.Empty
        : $"{Invoice.CouponCode} - {Invoice.CouponName}";
    /// <summary>
    /// Empty when GST is off; a zero or negative rate reads "GST exempt"; otherwise the type label
    /// (default "GST"), the rate and the formatted tax amount.
    /// </summary>
    private string TaxLine(InvoiceItemDto item)
    {
        if (!GstEnabled) return string.Empty;
        return item.TaxRate <= 0 ? "GST exempt" : $"{TaxTypeLabel(item.GstType)} {item.TaxRate:0.##}% | {CurrencyDisplay.Format(item.TaxAmount)}";
    }

    /// <summary>
    /// Recomputed on every read. Only taxed items are split into components, then grouped by label
    /// and rate and summed, so two items with CGST 9% amounts of 45 and 27 give one "CGST 9%" row
    /// of 72.
    /// </summary>
    private List<TaxBreakdownRow> TaxBreakdownRows =>
        Invoice.Items
            .Where(item => item.TaxAmount > 0)
            .SelectMany(SplitTax)
            .GroupBy(item => new { item.Label, item.Rate })
            .Select(group => new TaxBreakdownRow(group.Key.Label, group.Key.Rate, group.Sum(item => item.Amount)))
            .OrderBy(row => row.Label)
            .ThenBy(row => row.Rate)
            .ToList();

    /// <summary>
    /// Stored component amounts take precedence, and each positive one becomes a row; only when all
    /// are zero is the split inferred from the GST type text.
    /// </summary>
    private IEnumerable<TaxBreakdownRow> SplitTax(InvoiceItemDto item)
    {
        if (item.IgstAmount > 0) yield return new TaxBreakdownRow($"IGST {item.IgstRate:0.##}%", item.IgstRate, item.IgstAmount);
        if (item.CgstAmount > 0) yield return new TaxBreakdownRow($"CGST {item.CgstRate:0.##}%", item.CgstRate, item.CgstAmount);
        if (item.SgstAmount > 0) yield return new TaxBreakdownRow($"SGST {item.SgstRate:0.##}%", item.SgstRate, item.SgstAmount);
        if (item.UtgstAmount > 0) yield return new TaxBreakdownRow($"UTGST {item.UtgstRate:0.##}%", item.UtgstRate, item.UtgstAmount);
        if (item.CessAmount > 0) yield return new TaxBreakdownRow($"CESS {item.CessRate:0.##}%", item.CessRate, item.CessAmount);

        if (item.IgstAmount + item.CgstAmount + item.SgstAmount + item.UtgstAmount + item.CessAmount > 0)
        {
            yield break;
        }

        var gstType = item.GstType ?? string.Empty;
        // A type mentioning IGST puts the whole tax on one IGST row at the full rate.
        if (gstType.Contains("IGST", StringComparison.OrdinalIgnoreCase))
        {
            yield return new TaxBreakdownRow($"IGST {item.TaxRate:0.##}%", item.TaxRate, item.TaxAmount);
            yield break;
        }

        // CGST together with SGST, UGST or UTGST halves the rate and tax; with rate 18 and tax
        // 10.01 the first half rounds to 5.00 and the second takes the remaining 5.01, so the two
        // rows always add up to the item tax.
        if (gstType.Contains("CGST", StringComparison.OrdinalIgnoreCase) &&
            (gstType.Contains("SGST", StringComparison.OrdinalIgnoreCase) ||
             gstType.Contains("UGST", StringComparison.OrdinalIgnoreCase) ||
             gstType.Contains("UTGST", StringComparison.OrdinalIgnoreCase)))
        {
            var halfRate = item.TaxRate / 2m;
            var firstAmount = Math.Round(item.TaxAmount / 2m, 2);
            var secondAmount = item.TaxAmount - firstAmount;
            // SGST is chosen when mentioned; both UGST and UTGST spellings are labelled UTGST.
            var secondLabel = gstType.Contains("SGST", StringComparison.OrdinalIgnoreCase) ? "SGST" : "UTGST";
            yield return new TaxBreakdownRow($"CGST {halfRate:0.##}%", halfRate, firstAmount);
            yield return new TaxBreakdownRow($"{secondLabel} {halfRate:0.##}%", halfRate, secondAmount);
            yield break;
        }

        // Any other type yields one generic GST row at the full rate.
        yield return new TaxBreakdownRow($"GST {item.TaxRate:0.##}%", item.TaxRate, item.TaxAmount);
    }

    private static string TaxTypeLabel(string? gstType) => string.IsNullOrWhiteSpace(gstType) ? "GST" : gstType;
    private static string Line(int width) => new('-', width);

    /// <summary>
    /// Truncates text longer than the width and pads only on the left: "Cafe" at width 32 gets 14
    /// spaces in front, and no trailing spaces are added.
    /// </summary>
    private static string Center(string? value, int width)
    {
        var text = (value ?? string.Empty).Trim();
        if (text.Length >= width) return text[..width];
        var padding = (width - text.Length) / 2;
        return new string(' ', padding) + text;
    }

    /// <summary>
    /// When label, value and one space fit, the value is right-aligned: "Tax" and "18.00" become 3
    /// characters, 24 spaces and 5 characters. A longer pair puts the value on a second line inside
    /// the same string; a label at least as wide as the width is cut to the width and the value is
    /// not printed.
    /// </summary>
    private static string Pair(string? label, string? value, int width)
    {
        var left = (label ?? string.Empty).Trim();
        var right = (value ?? string.Empty).Trim();
        if (left.Length + right.Length + 1 <= width) return left + new string(' ', width - left.Length - right.Length) + right;
        if (left.Length < width) return left + Environment.NewLine + right.PadLeft(Math.Min(right.Length, width));
        return left[..width];
    }

    /// <summary>
    /// Breaks at the last space at or before the width and trims around the break; text with no
    /// usable space is cut hard, so a 40-character unbroken word yields 32 characters and then 8.
    /// </summary>
    private static IEnumerable<string> Wrap(string? value, int width)
    {
        var text = (value ?? string.Empty).Trim();
        if (text.Length == 0) yield break;
        while (text.Length > width)
        {
            var breakAt = text.LastIndexOf(' ', width);
            if (breakAt <= 0) breakAt = width;
            yield return text[..breakAt].TrimEnd();
            text = text[breakAt..].TrimStart();
        }
        if (text.Length > 0) yield return text;
    }

    /// <summary>
    /// Both label and value are HTML-encoded; a null value prints as empty.
    /// </summary>
    private static string PrintMetaRow(string label, string? value)
        => "<div class=\"receipt-print__meta-row\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";

    private static string PrintTotalRow(string label, string? value, bool emphasis = false)
        => "<div class=\"receipt-print__total-row" + (emphasis ? " receipt-print__total-row--grand" : string.Empty) + "\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";

    /// <summary>
    /// Several profiles share a class: both landscape A5 and A4 and legal landscape use the A4
    /// landscape class, while portrait A4, legal portrait and anything unlisted use the A4 class.
    /// </summary>
    private static string PrintProfileCssClass(string? profile) => profile switch
    {
        "Thermal58" => "receipt-print--thermal58",
        "Thermal60" => "receipt-print--thermal60",
        "Thermal76" => "receipt-print--thermal76",
        "Thermal80" => "receipt-print--thermal80",
        "Thermal82" => "receipt-print--thermal82",
        "Thermal112" => "receipt-print--thermal112",
        "A5" => "receipt-print--a5",
        "A5Landscape" => "receipt-print--a4-landscape",
        "A4Landscape" => "receipt-print--a4-landscape",
        "LegalPortrait" => "receipt-print--a4",
        "LegalLandscape" => "receipt-print--a4-landscape",
        "HalfA4" => "receipt-print--half-a4",
        "Custom210x150" => "receipt-print--210x150",
        _ => "receipt-print--a4"
    };

    /// <summary>
    /// Anything unlisted is labelled "Thermal 80mm", matching the normalization fallback.
    /// </summary>
    private static string PaperProfileLabel(string? profile) => profile switch
    {
        "Thermal58" => "Thermal 58mm",
        "Thermal60" => "Thermal 60mm",
        "Thermal76" => "Thermal 76mm",
        "Thermal80" => "Thermal 80mm",
        "Thermal82" => "Thermal 82mm",
        "Thermal112" => "Thermal 112mm",
        "A5" => "Counter / A5",
        "A5Landscape" => "A5 landscape",
        "A4" => "Counter / A4",
        "A4Landscape" => "A4 landscape",
        "LegalPortrait" => "Legal portrait",
        "LegalLandscape" => "Legal landscape",
        "HalfA4" => "Half A4 (21 × 14.8 cm)",
        "Custom210x150" => "Custom 21 × 15 cm",
        _ => "Thermal 80mm"
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "a4", null or an unknown name all become Thermal80,
    /// which also makes the layout thermal.
    /// </summary>
    private static string NormalizePaperProfile(string? routeProfile, string? templateProfile)
    {
        var value = !string.IsNullOrWhiteSpace(routeProfile) ? routeProfile : templateProfile;
        return value switch
        {
            "Thermal58" => "Thermal58",
            "Thermal60" => "Thermal60",
            "Thermal76" => "Thermal76",
            "Thermal80" => "Thermal80",
            "Thermal82" => "Thermal82",
            "Thermal112" => "Thermal112",
            "A5" => "A5",
            "A5Landscape" => "A5Landscape",
            "A4" => "A4",
            "A4Landscape" => "A4Landscape",
            "LegalPortrait" => "LegalPortrait",
            "LegalLandscape" => "LegalLandscape",
            "HalfA4" => "HalfA4",
            "Custom210x150" => "Custom210x150",
            _ => "Thermal80"
        };
    }

    /// <summary>
    /// Null becomes an empty string before encoding, so callers can pass optional fields directly.
    /// </summary>
    private static string Html(string? value)
        => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Null becomes "standard"; the value is lower-cased, each run of other characters becomes one
    /// dash and edge dashes are trimmed, so " Warm  Gold!" gives "warm-gold".
    /// </summary>
    private static string CssToken(string? value)
        => Regex.Replace((value ?? "standard").Trim().ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
}
