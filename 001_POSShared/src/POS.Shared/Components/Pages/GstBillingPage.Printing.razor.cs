/*
 * Builds printable HTML for the billing page's current invoice or estimate and hands it to a
 * browser print function through JS interop. PrintAsync looks up the selected outlet and customer
 * and calls BuildDocumentHtml. That method switches to the compact thermal receipt layout when the
 * effective paper name starts with "Thermal". Otherwise it builds a full tax document with
 * per-line and per-rate GST tables, totals, and optional bank, amount-in-words and UPI QR
 * sections. EnsureAccountingReadyAsync separately asks the invoices API whether the outlet's
 * accounts can take the payment methods for the document date. Everything reads page state shared
 * across the partial class, such as _lines, _receiptTemplate, _documentDate and totals like
 * Taxable, Tax and GrandTotal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Helpers;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class GstBillingPage
{
    /// <summary>
    /// Selected outlet and customer ids; null means nothing is selected. PrintAsync then passes
    /// null records and the builders fall back to placeholder text, while the accounting check
    /// refuses to run without an outlet.
    /// </summary>
    private int? _outletId;
    private int? _customerId;
    /// <summary>
    /// Amount already received against the document, used for the advance and balance rows and to
    /// work out the outstanding amount in the payment QR.
    /// </summary>
    private decimal _advance;
    /// <summary>
    /// Status flags owned by EnsureAccountingReadyAsync: the first is true only while its API call
    /// is running, and the second is cleared at the start of each check.
    /// </summary>
    private bool _accountingCheckInProgress;
    private bool _accountingReady;

    /// <summary>
    /// Returns true only when the API call succeeds and reports IsReady; every other path shows an
    /// error snackbar and returns false. _accountingReady is reset before the call, so a failed or
    /// throwing check never leaves an earlier true in place.
    /// </summary>
    private async Task<bool> EnsureAccountingReadyAsync()
    {
        if (_outletId is not { } outletId) return false;
        _accountingCheckInProgress = true;
        _accountingReady = false;
        try
        {
            // The methods come from BuildInvoicePayments, so the check covers the same payment
            // methods that saving would use; repeated methods are passed as they are.
            var methods = BuildInvoicePayments().Select(payment => payment.Method).ToList();
            // With no document date chosen, readiness is checked against today's date.
            var readiness = await InvoicesApiClient.GetAccountingReadinessAsync(
                outletId,
                _documentDate ?? DateTime.Today,
                methods);
            if (!readiness.IsSuccess || readiness.Data?.IsReady != true)
            {
                // Message precedence: the server's own error list joined with spaces, then the
                // call's ErrorMessage, then a generic text. When Data is null the count comparison
                // is false, so the fallbacks apply.
                var message = readiness.Data?.Errors.Count > 0
                    ? string.Join(" ", readiness.Data.Errors)
                    : readiness.ErrorMessage ?? "Accounts could not be verified.";
                Snackbar.Add(message, Severity.Error);
                return false;
            }

            _accountingReady = true;
            return true;
        }
        finally
        {
            // Runs even when the API call throws, so the in-progress flag cannot stay set.
            _accountingCheckInProgress = false;
        }
    }

    /// <summary>
    /// The print job title is the title and number joined by a space. Per-document print route
    /// settings override the receipt template; when no route is set, the defaults are density 3,
    /// font scale 100, 32 characters per line and a safe width of 0.
    /// </summary>
    private async Task PrintAsync(string title, string? number = null)
    {
        var outlet = _outlets.FirstOrDefault(x => x.Id == _outletId);
        var customer = _customers.FirstOrDefault(x => x.Id == _customerId);
        var html = BuildDocumentHtml(title, number, outlet, customer);
        await JSRuntime.InvokeAsync<bool>("posPrint.printHtml",
            $"{title} {number}", html,
            EffectivePaper,
            new
            {
                PrintTemplate = DocumentPrintRoute?.PrintTemplate ?? _receiptTemplate.PrintTemplate,
                PrintDensity = DocumentPrintRoute?.PrintDensity ?? 3,
                FontScale = DocumentPrintRoute?.FontScale ?? 100,
                LineWidthChars = DocumentPrintRoute?.LineWidthChars ?? 32,
                SafeWidthMm = DocumentPrintRoute?.SafeWidthMm ?? 0,
                ContentStyle = _receiptTemplate.ContentStyle
            });
    }

    private string BuildDocumentHtml(string title, string? number, OutletDto? outlet, CustomerDto? customer)
    {
        // Thermal paper takes a separate short layout; everything below builds the full-page
        // document.
        if (EffectivePaper.StartsWith("Thermal", StringComparison.OrdinalIgnoreCase))
            return BuildThermalInvoiceHtml(title, number, outlet, customer);

        // Exact, case-sensitive comparison, so only the type value "Estimate" gets estimate
        // titles, terms, validity and advance rows.
        var isEstimate = _documentType == "Estimate";
        var placeOfSupply = customer?.PlaceOfSupply?.Trim();
        var outletState = outlet?.State?.Trim();
        // Supply is inter-state for any SEZ customer, or when both place of supply and outlet
        // state are present and differ ignoring case. For example, a blank place of supply counts
        // as intra-state and splits tax into CGST plus the second local tax.
        var isInterstate = string.Equals(customer?.GstRegistrationType, "SEZ", StringComparison.OrdinalIgnoreCase)
            || (!string.IsNullOrWhiteSpace(placeOfSupply)
                && !string.IsNullOrWhiteSpace(outletState)
                && !string.Equals(placeOfSupply, outletState, StringComparison.OrdinalIgnoreCase));
        var rows = string.Join(string.Empty, _lines.Select((x, i) =>
        {
            var taxable = LineTaxable(x);
            // Spreads the bill-level discount over lines in proportion to their taxable value.
            // Example: a line of 400 on a pre-bill taxable of 1000 with net Taxable 900 gets 400 ×
            // 900 / 1000 = 360. A zero pre-bill total yields 0 instead of dividing by zero.
            var billShare = PreBillTaxable <= 0 ? 0 : taxable * Taxable / PreBillTaxable;
            // Line tax is charged on the discounted share. At 18% on 360 this gives 64.80, shown
            // as 9% / 32.40 in each of the two local columns. The second half is written as the
            // remainder so the halves add back to the line tax.
            var t = billShare * x.Product.TaxRate / 100m;
            var c = x.Product.TaxRate / 2m;
            var cAmount = t / 2m;
            // Effective discount as a percentage of the line's gross value, including the bill
            // share. Example: a gross of 450 reduced to a share of 360 shows "Disc 20%". Row
            // amounts stay unrounded and are only formatted to two decimals.
            var discountRate = LineGross(x) <= 0 ? 0 : (LineGross(x) - billShare) * 100m / LineGross(x);
            var rowTotal = billShare + t;
            return $"<tr><td>{i + 1}</td><td><b>{EncodeHtml(x.Product.Name)}</b><small>{EncodeHtml(x.Product.ProductCode)}</small></td><td>{EncodeHtml(x.Product.HsnCode)}</td><td>{x.Quantity:N2}</td><td>{EncodeHtml(x.Product.Uom)}</td><td>{x.Rate:N2}<small>Disc {discountRate:0.##}%</small></td><td>{billShare:N2}</td>" +
                   (isInterstate
                       ? $"<td>—</td><td>—</td><td>{x.Product.TaxRate:0.##}%<br><b>{t:N2}</b></td>"
                       : $"<td>{c:0.##}%<br><b>{cAmount:N2}</b></td><td>{c:0.##}%<br><b>{t - cAmount:N2}</b></td><td>—</td>") +
                   $"<td><b>{rowTotal:N2}</b></td></tr>";
        }));
        // Each optional block becomes an empty string when its template flag is off, so the final
        // template can always interpolate it.
        var billTo = _receiptTemplate.ShowBuyerAddress ? $"<div>{EncodeHtml(customer?.Address)}</div>" : string.Empty;
        var gstin = _receiptTemplate.ShowBuyerGstin ? $"<div>GSTIN: {EncodeHtml(customer?.Gstin ?? "Unregistered")}</div>" : string.Empty;
        var reference = _receiptTemplate.ShowOrderDetails ? $"<div>Order / reference: {EncodeHtml(_reference)}</div>" : string.Empty;
        var vehicle = _receiptTemplate.ShowVehicleDetails ? $"<div>Vehicle no.: {EncodeHtml(_vehicleNo)}</div>" : string.Empty;
        // With the breakdown enabled, total Tax is shown as IGST or as two equal halves; otherwise
        // as a single Tax line.
        var taxSummary = _receiptTemplate.ShowTaxBreakdown
            ? (isInterstate ? $"<div><span>IGST</span><b>{Tax:N2}</b></div>" : $"<div><span>CGST</span><b>{Tax / 2:N2}</b></div><div><span>SGST</span><b>{Tax / 2:N2}</b></div>")
            : $"<div><span>Tax</span><b>{Tax:N2}</b></div>";
        // One summary row per distinct tax rate, in ascending order. Unlike the item rows, the
        // share and tax here are rounded to two decimals per group, so the summary can differ by a
        // paisa from the item rows.
        var taxSummaryRows = string.Join(string.Empty, _lines
            .GroupBy(line => line.Product.TaxRate)
            .OrderBy(group => group.Key)
            .Select(group =>
            {
                var taxable = group.Sum(LineTaxable);
                var billShare = PreBillTaxable <= 0 ? 0 : Math.Round(taxable * Taxable / PreBillTaxable, 2);
                var total = Math.Round(billShare * group.Key / 100m, 2);
                if (!isInterstate)
                {
                    var centralRate = group.Key / 2m;
                    var centralAmount = total / 2m;
                    return $"<tr><td>GST {group.Key:0.##}%</td><td>{billShare:N2}</td><td>{centralRate:0.##}%</td><td>{centralAmount:N2}</td><td>{centralRate:0.##}%</td><td>{total - centralAmount:N2}</td><td>{total:N2}</td></tr>";
                }
                // Inter-state rows leave the CGST columns blank and put the full rate and amount
                // in the last rate and amount columns.
                return $"<tr><td>GST {group.Key:0.##}%</td><td>{billShare:N2}</td><td>—</td><td>—</td><td>{group.Key:0.##}%</td><td>{total:N2}</td><td>{total:N2}</td></tr>";
            }));
        // Advance and balance rows appear only on estimates. The balance is clamped at zero when
        // the advance exceeds the total.
        var advanceRow = isEstimate && _receiptTemplate.ShowEstimateAdvance ? $"<div><span>Advance</span><b>{_advance:N2}</b></div>" : string.Empty;
        var balanceRow = isEstimate && _receiptTemplate.ShowEstimateBalance ? $"<div><span>Balance</span><b>{Math.Max(0m, GrandTotal - _advance):N2}</b></div>" : string.Empty;
        // A discount line is shown only when a bill discount was applied.
        var discountRow = BillDiscount > 0 ? $"<div><span>{EncodeHtml(DiscountSummaryLabel)} ({BillDiscountPercent:0.##}%)</span><b>-{BillDiscount:N2}</b></div>" : string.Empty;
        var bank = _receiptTemplate.ShowBankDetails ? $"<section class=\"bank\"><b>Bank details</b><div>{EncodeHtml(_receiptTemplate.BankName)} · {EncodeHtml(_receiptTemplate.BankAccountName)}</div><div>A/C: {EncodeHtml(_receiptTemplate.BankAccountNumber)} · IFSC: {EncodeHtml(_receiptTemplate.BankIfsc)}</div></section>" : string.Empty;
        var terms = isEstimate ? _receiptTemplate.EstimateTermsAndConditions : _receiptTemplate.TermsAndConditions;
        var footer = isEstimate ? _receiptTemplate.EstimateFooterText : _receiptTemplate.FooterText;
        var documentTitle = isEstimate ? _receiptTemplate.EstimateDocumentTitle : _receiptTemplate.DocumentTitle;
        // The validity period is clamped to 1–365 days; for example, a configured 0 prints as 1
        // and 400 prints as 365.
        var validity = isEstimate ? $"<div>Valid for: {Math.Clamp(_receiptTemplate.EstimateValidityDays, 1, 365)} days</div>" : string.Empty;
        // Invoices show the customer signature whenever signature blocks are on; estimates also
        // need ShowCustomerSignature.
        var customerSignature = _receiptTemplate.ShowSignatureBlocks && (!isEstimate || _receiptTemplate.ShowCustomerSignature) ? "<span>Customer signature</span>" : string.Empty;
        var authorisedSignature = _receiptTemplate.ShowSignatureBlocks ? $"<span>For {EncodeHtml(_receiptTemplate.BusinessName)}<br><br>Authorised signatory</span>" : string.Empty;
        // Unsaved documents get a placeholder number; estimates include today's date in theirs.
        var referenceNumber = number ?? (isEstimate ? $"EST-{DateTime.Today:yyMMdd}-DRAFT" : "DRAFT");
        var amountInWords = _receiptTemplate.ShowAmountInWords ? $"<section class=\"words\"><b>Amount in words:</b><span>INR {EncodeHtml(ToIndianCurrencyWords(GrandTotal))}</span></section>" : string.Empty;
        var outstanding = Math.Max(0m, GrandTotal - _advance);
        // The payment QR is limited to invoices, needs both template flags, and needs a UPI id
        // that passes validation.
        var showInvoicePaymentQr = !isEstimate
            && _receiptTemplate.ShowPaymentQr
            && _receiptTemplate.PaymentQrOnInvoice
            && UpiPaymentQr.IsValidUpiId(_receiptTemplate.PaymentQrUpiId);
        // With money still owed, the URI carries the outstanding amount and the expanded note. A
        // fully paid invoice gets a hand-built URI with no amount parameter; its payee name falls
        // back to the business name and its note to "Payment reference" plus the number.
        var invoicePaymentQrPayload = showInvoicePaymentQr
            ? outstanding > 0
                ? UpiPaymentQr.BuildUri(
                    _receiptTemplate.PaymentQrUpiId!,
                    _receiptTemplate.PaymentQrPayeeName,
                    outstanding,
                    referenceNumber,
                    UpiPaymentQr.ExpandNote(_receiptTemplate.PaymentQrNote, referenceNumber)!)
                : $"upi://pay?pa={Uri.EscapeDataString(_receiptTemplate.PaymentQrUpiId!.Trim())}&pn={Uri.EscapeDataString(string.IsNullOrWhiteSpace(_receiptTemplate.PaymentQrPayeeName) ? _receiptTemplate.BusinessName : _receiptTemplate.PaymentQrPayeeName!.Trim())}&cu=INR&tr={Uri.EscapeDataString(referenceNumber)}&tn={Uri.EscapeDataString("Payment reference " + referenceNumber)}"
            : string.Empty;
        var invoicePaymentQr = showInvoicePaymentQr
            ? $"<section class=\"payment-qr\"><img src=\"{EncodeHtml(UpiPaymentQr.BuildDataUriFromPayload(invoicePaymentQrPayload, 5))}\" alt=\"UPI payment QR\"><div><b>{(outstanding > 0 ? $"Scan to pay ₹{outstanding:N2}" : "Merchant UPI QR")}</b><small>{(outstanding > 0 ? "Outstanding · " + EncodeHtml(referenceNumber) : "Invoice paid · no amount pre-filled · " + EncodeHtml(referenceNumber))}</small></div></section>"
            : string.Empty;
        // A configured QR value may contain "{document}", replaced case-insensitively with the
        // reference number. If the result is blank, a pipe-separated value of reference, business
        // name, two-decimal grand total and ISO date is used instead.
        var configuredQrValue = (_receiptTemplate.QrCodeValue ?? string.Empty).Replace("{document}", referenceNumber, StringComparison.OrdinalIgnoreCase).Trim();
        var qrValue = string.IsNullOrWhiteSpace(configuredQrValue)
            ? $"GaldaNo Invoice|{referenceNumber}|{_receiptTemplate.BusinessName}|{GrandTotal:0.00}|{(_documentDate == null ? DateTime.Today : _documentDate.Value.Date):yyyy-MM-dd}"
            : configuredQrValue;
        // Overrides that shrink the base layout; most rules use !important so they win over the
        // head stylesheet. The .top rule sets position:relative, which anchors the absolutely
        // positioned .document-qr block in the header.
        var compactCss = "<style>@page{margin:6mm}.doc{min-height:0!important}.top{position:relative;padding:3mm 4mm!important;border-top-width:2mm!important}.brand{font-size:20px!important}.meta{display:block!important;padding-right:23mm;text-align:right}.meta h2{margin:1mm 0}.special{margin-top:1mm!important}.box{min-height:0!important;padding:2mm!important;font-size:8px!important}.items{min-height:0!important;height:auto!important;font-size:7px!important}.items th,.items td,.tax-summary th,.tax-summary td{padding:.8mm 1mm!important}.tax-summary,.summary,.terms,.signatures,.footer{break-inside:avoid;page-break-inside:avoid}.bank,.words,.payment-qr{padding:1.3mm 2mm!important;font-size:8px!important}.payment-qr{gap:2mm!important}.payment-qr img{width:17mm!important;height:17mm!important}.totals div{padding:1mm 1.5mm!important;font-size:8px!important}.grand{font-size:11px!important}.terms{padding:1.4mm 2mm!important;font-size:8px!important}.signatures{min-height:9mm!important;padding:1.5mm 2mm!important;font-size:8px!important}.footer{padding:1mm!important;font-size:7px!important}.document-qr{position:absolute;right:4mm;top:3mm;display:grid;justify-items:center;gap:.4mm}.document-qr img{width:18mm;height:18mm}.document-qr small{max-width:22mm;font-size:6px;text-align:center}</style>";
        // The document QR is dropped only for estimates with ShowQrCode off; invoices show it
        // regardless of that flag.
        var qrBlock = isEstimate && !_receiptTemplate.ShowQrCode
            ? string.Empty
            : $"<div class=\"document-qr\"><img src=\"{EncodeHtml(BuildQrDataUri(qrValue))}\" alt=\"Invoice QR\"><small>{EncodeHtml(string.IsNullOrWhiteSpace(_receiptTemplate.QrCodeMode) ? "Verify invoice" : _receiptTemplate.QrCodeMode)}</small></div>";
        // The validity string is interpolated inside the header's meta block, so appending here
        // places the compact CSS and QR block there. This happens for invoices too, where validity
        // starts empty.
        validity += compactCss + qrBlock;

        // CSS braces are doubled because this is an interpolated string. Template and customer
        // text goes through EncodeHtml, while numbers and the fragments built above are inserted
        // as they are. The document date falls back to today wherever it is printed.
        return $"<!doctype html><html><head><meta charset=\"utf-8\"><style>@page{{margin:7mm}}*{{box-sizing:border-box}}body{{font-family:Arial,sans-serif;color:#17251f;margin:0}}.doc{{border:1px solid #294f40;min-height:190mm}}.top{{display:flex;justify-content:space-between;padding:5mm;border-top:3mm solid #087b52;border-bottom:1px solid #294f40}}.brand{{font-size:23px;font-weight:900;color:#075c40}}.meta{{text-align:right}}.tag{{font-size:12px;text-transform:uppercase;font-weight:900;color:#087b52}}.special{{font-size:9px;max-width:115mm;margin-top:2mm}}.info{{display:grid;grid-template-columns:1.2fr 1.2fr 1fr}}.box{{border-right:1px solid #294f40;border-bottom:1px solid #294f40;padding:3mm;min-height:29mm;font-size:9px}}.box:last-child{{border-right:0}}.box small{{display:block;color:#087b52;font-weight:900;letter-spacing:.06em;margin-bottom:1mm}}.items,.tax-summary{{width:100%;border-collapse:collapse;font-size:7.5px}}.items{{min-height:70mm}}.items th,.items td,.tax-summary th,.tax-summary td{{border:1px solid #769487;padding:1.2mm;vertical-align:top}}.items th,.tax-summary th{{background:#e5f3ed;color:#164b38;text-align:center;font-weight:900}}.items td:nth-child(n+4){{text-align:right}}.items td small{{display:block;color:#64776e;margin-top:.5mm}}.tax-summary{{margin:0}}.summary{{display:grid;grid-template-columns:1fr 68mm;border-top:1px solid #294f40}}.settlement-details{{display:grid;align-content:start}}.bank,.words,.payment-qr{{padding:2.5mm;font-size:9px;border-bottom:1px solid #9bb0a6}}.words{{display:grid;gap:1mm}}.payment-qr{{display:flex;align-items:center;gap:3mm}}.payment-qr img{{width:22mm;height:22mm}}.totals{{border-left:1px solid #294f40}}.totals div{{display:flex;justify-content:space-between;border-bottom:1px solid #9bb0a6;padding:1.8mm;font-size:9px}}.grand{{font-size:13px!important;font-weight:900;background:#eaf7f1;color:#075c40}}.terms{{border-top:1px solid #294f40;padding:2.5mm;font-size:9px;white-space:pre-line}}.signatures{{display:flex;justify-content:space-between;min-height:17mm;align-items:end;padding:3mm;font-size:9px}}.footer{{border-top:1px solid #294f40;padding:2mm;font-size:8px;text-align:center}}</style></head><body><section class=\"doc\"><header class=\"top\"><div><div class=\"brand\">{EncodeHtml(_receiptTemplate.BusinessName)}</div><strong>{EncodeHtml(outlet?.Name)}</strong><div>{EncodeHtml(_receiptTemplate.AddressLine1)} {EncodeHtml(_receiptTemplate.AddressLine2)}</div><div>{EncodeHtml(_receiptTemplate.PhoneNumber)} · {EncodeHtml(_receiptTemplate.Email)}</div><div>{EncodeHtml(_receiptTemplate.TaxNumberLabel)}: {EncodeHtml(_receiptTemplate.TaxNumber)}</div><div class=\"special\">{EncodeHtml(_receiptTemplate.BusinessSpecialization)}</div></div><div class=\"meta\"><div class=\"tag\">{EncodeHtml(documentTitle)}</div><h2>{EncodeHtml(referenceNumber)}</h2><div>Original for Recipient</div><div>{(_documentDate == null ? DateTime.Today : _documentDate.Value.Date):dd MMM yyyy}</div>{validity}</div></header><section class=\"info\"><div class=\"box\"><small>DETAILS OF RECIPIENT (BILLED TO)</small><b>{EncodeHtml(customer?.LegalName ?? customer?.Name ?? "Walk-in Customer")}</b>{billTo}{gstin}<div>Phone: {EncodeHtml(customer?.PhoneNumber)}</div></div><div class=\"box\"><small>DETAILS OF CONSIGNEE (SHIPPED TO)</small><b>{EncodeHtml(customer?.LegalName ?? customer?.Name ?? "Walk-in Customer")}</b><div>{EncodeHtml(customer?.ShippingAddress)}</div><div>{EncodeHtml(customer?.ShippingCity)} {EncodeHtml(customer?.ShippingState)} {EncodeHtml(customer?.ShippingPostalCode)}</div></div><div class=\"box\"><small>INVOICE & SUPPLY</small><div><b>Invoice date:</b> {(_documentDate == null ? DateTime.Today : _documentDate.Value.Date):dd/MM/yyyy}</div><div><b>Invoice no.:</b> {EncodeHtml(referenceNumber)}</div><div><b>Place of supply:</b> {EncodeHtml(customer?.PlaceOfSupply ?? outlet?.State)}</div><div><b>Supply:</b> {(isInterstate ? "Inter-State · IGST" : "Intra-State · CGST + " + SecondLocalTaxLabel)}</div>{reference}{vehicle}</div></section><table class=\"items\"><thead><tr><th>S.No</th><th>Part No / Description</th><th>HSN/SAC</th><th>Qty</th><th>UOM</th><th>Unit Price</th><th>Taxable</th><th>CGST</th><th>{SecondLocalTaxLabel}</th><th>IGST</th><th>Total</th></tr></thead><tbody>{rows}</tbody></table><table class=\"tax-summary\"><thead><tr><th>Tax rate</th><th>Taxable value</th><th>CGST rate / amount</th><th>CGST amount</th><th>{(isInterstate ? "IGST rate" : SecondLocalTaxLabel + " rate")}</th><th>{(isInterstate ? "IGST amount" : SecondLocalTaxLabel + " amount")}</th><th>Total tax</th></tr></thead><tbody>{taxSummaryRows}</tbody></table><section class=\"summary\"><div class=\"settlement-details\">{bank}{amountInWords}{invoicePaymentQr}</div><div class=\"totals\"><div><span>Gross taxable</span><b>{PreBillTaxable:N2}</b></div>{discountRow}<div><span>Net taxable</span><b>{Taxable:N2}</b></div>{taxSummary}<div><span>Total tax</span><b>{Tax:N2}</b></div><div><span>Round off</span><b>{RoundOff:N2}</b></div><div class=\"grand\"><span>{(isEstimate ? "Total estimate" : "Bill total")}</span><b>₹{GrandTotal:N2}</b></div>{advanceRow}{balanceRow}</div></section><section class=\"terms\"><b>Terms & conditions</b><br>{EncodeHtml(terms)}</section><section class=\"signatures\">{customerSignature}{authorisedSignature}</section><footer class=\"footer\">{EncodeHtml(footer)} · {EncodeHtml(_receiptTemplate.PromotionFooter)}</footer></section></body></html>";
    }

    /// <summary>
    /// Short receipt layout: no tax split, QR or terms. Paid and balance always appear here,
    /// whatever the document type, and the number falls back to "DRAFT".
    /// </summary>
    private string BuildThermalInvoiceHtml(string title, string? number, OutletDto? outlet, CustomerDto? customer)
    {
        // The header name falls back from the template's business name to the outlet name and then
        // to the literal "Business".
        var business = !string.IsNullOrWhiteSpace(_receiptTemplate.BusinessName)
            ? _receiptTemplate.BusinessName
            : outlet?.Name ?? "Business";
        // Each item shows its line total and GST rate. Quantity is printed unformatted, and HSN is
        // added only when enabled and present.
        var lineItems = string.Join(string.Empty, _lines.Select(x => $"<article class=\"receipt-print__item\"><div class=\"receipt-print__item-top\"><strong>{EncodeHtml(x.Product.Name)}</strong><strong>₹{LineTotal(x):N2}</strong></div><div class=\"receipt-print__item-sub\"><span>{x.Quantity} x ₹{x.Rate:N2}</span><span>GST {x.Product.TaxRate:0.##}%{(_receiptTemplate.ShowHsnCode && !string.IsNullOrWhiteSpace(x.Product.HsnCode) ? " · HSN " + EncodeHtml(x.Product.HsnCode) : "")}</span></div></article>"));
        var customerBlock = _receiptTemplate.ShowCustomerName
            ? $"<div><span>Customer</span><strong>{EncodeHtml(customer?.LegalName ?? customer?.Name ?? "Walk-in Customer")}</strong></div>"
            : string.Empty;
        return $"<main class=\"receipt-print\"><header class=\"receipt-print__header\"><div class=\"receipt-print__brand\"><h1>{EncodeHtml(business)}</h1><p>{EncodeHtml(outlet?.Name)}</p></div><div class=\"receipt-print__header-tags\"><span class=\"receipt-print__tag\">{EncodeHtml(EffectivePaper)}</span></div></header><section class=\"receipt-print__meta\"><div><span>Invoice</span><strong>{EncodeHtml(number ?? "DRAFT")}</strong></div><div><span>Date</span><strong>{(_documentDate == null ? DateTime.Today : _documentDate.Value.Date):dd MMM yyyy}</strong></div>{customerBlock}</section><section class=\"receipt-print__section\"><h2>Items</h2><div class=\"receipt-print__items\">{lineItems}</div></section><section class=\"receipt-print__section\"><h2>Totals</h2><div class=\"receipt-print__totals\"><div><span>Taxable</span><strong>₹{Taxable:N2}</strong></div><div><span>GST</span><strong>₹{Tax:N2}</strong></div><div class=\"receipt-print__total--grand\"><span>Grand total</span><strong>₹{GrandTotal:N2}</strong></div><div><span>Paid</span><strong>₹{_advance:N2}</strong></div><div><span>Balance</span><strong>₹{Math.Max(0m, GrandTotal - _advance):N2}</strong></div></div></section><footer class=\"receipt-print__footer\">{EncodeHtml(_receiptTemplate.FooterText)}<br><span class=\"receipt-print__promotion\">{EncodeHtml(_receiptTemplate.PromotionFooter)}</span></footer></main>";
    }

    /// <summary>
    /// Encodes the value as a QR code with error-correction level Q, renders it as PNG at 4 pixels
    /// per module, and returns it as a base64 data URI for an img tag.
    /// </summary>
    private static string BuildQrDataUri(string value)
    {
        using var generator = new QRCoder.QRCodeGenerator();
        using var data = generator.CreateQrCode(value, QRCoder.QRCodeGenerator.ECCLevel.Q);
        var png = new QRCoder.PngByteQRCode(data).GetGraphic(4);
        return "data:image/png;base64," + Convert.ToBase64String(png);
    }

    /// <summary>
    /// Works on the absolute value, so a negative amount prints without a sign. The whole part
    /// becomes rupees and the remainder is rounded half away from zero to paise. Example: 1234.50
    /// gives 1234 rupees and 50 paise, so the words name both parts. A zero rupee part reads
    /// "Zero", and zero paise ends with "Rupees Only".
    /// </summary>
    private static string ToIndianCurrencyWords(decimal amount)
    {
        var rupees = (long)Math.Floor(Math.Abs(amount));
        var paise = (int)Math.Round((Math.Abs(amount) - rupees) * 100m, MidpointRounding.AwayFromZero);
        var words = rupees == 0 ? "Zero" : NumberWords(rupees);
        return paise == 0 ? words + " Rupees Only" : words + " Rupees and " + NumberWords(paise) + " Paise Only";
    }

}
