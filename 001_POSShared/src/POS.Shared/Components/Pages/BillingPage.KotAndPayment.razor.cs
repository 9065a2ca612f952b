/*
 * Sends kitchen order tickets (KOT) for the current cart and handles tender selection for the
 * billing page. SendKotAsync saves the active order, secures a token, renders the ticket as HTML
 * and as 32-column text, and passes both to the print dispatch API; when the result asks for a
 * browser print, it calls posPrint.printHtml through JS interop. Each successful send stores a
 * per-session quantity snapshot in _sentKotQuantitiesBySessionKey, and
 * HasKitchenQuantityIncreaseSinceLastSent compares against that snapshot. Parked-bill helpers
 * format labels and check table availability before a restore. Payment helpers keep
 * _paymentMethod, _amountPaid and _splitPayments in step and turn them into invoice payment lines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using System.Text;

namespace POS.Shared.Components.Pages;

public partial class BillingPage
{
    /// <summary>
    /// Guards run in a fixed order: re-entry, open shift, a table in dine-in mode, then a non-empty
    /// cart. The order is saved before the token is checked, and the title and HTML are built only
    /// after that, because both read CurrentTokenLabel.
    /// </summary>
    private async Task SendKotAsync()
    {
        // _isPrintingKot stops a second send, such as a double tap, while one is in flight; the
        // finally block always clears it, including on early returns.
        if (_isPrintingKot)
        {
            return;
        }

        if (!EnsureShiftOpen())
        {
            return;
        }

        if (IsDineInMode && string.IsNullOrWhiteSpace(_selectedTableCode))
        {
            Snackbar.Add("Select a table before sending KOT.", Severity.Warning);
            return;
        }

        if (!_cart.Any())
        {
            Snackbar.Add("Add items before sending KOT.", Severity.Warning);
            return;
        }

        _isPrintingKot = true;

        try
        {
            if (IsCounterServiceMode)
            {
                await SaveActiveCounterBillAsync();
            }
            else
            {
                await SaveTableOrderAsync();
            }
            // If no token can be secured, nothing is printed and no snapshot is stored, so the
            // cart still counts as unsent.
            var tokenReady = await EnsureCurrentTokenAsync();
            if (!tokenReady)
            {
                return;
            }
            var kotTitle = CurrentKotTitle;
            var html = BuildCurrentKotHtml();
            // CategoryIds drops zero or negative ids and removes duplicates, so cart categories 3,
            // 3, 0, 5 are sent as [3, 5].
            var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
            {
                OutletId = _selectedOutletId,
                PrintType = "KOT",
                Title = kotTitle,
                HtmlContent = html,
                TextContent = BuildCurrentKotText(),
                ReferenceNumber = CurrentTokenLabel,
                TableCode = _selectedTableCode ?? string.Empty,
                Token = CurrentTokenLabel,
                ServiceMode = _selectedServiceMode,
                CounterName = _currentUser?.UserName ?? string.Empty,
                CategoryIds = _cart.Select(line => line.CategoryId).Where(id => id > 0).Distinct().ToList()
            });

            // On a dispatch failure the sent snapshot is left unchanged, so pending kitchen
            // quantities still show as increases.
            if (!dispatch.IsSuccess || dispatch.Data is null)
            {
                Snackbar.Add(dispatch.ErrorMessage ?? "Print dispatch is unavailable.", Severity.Warning);
                return;
            }

            // Browser path: the JS call returns whether the print flow started. The paper profile
            // falls back to Thermal80 when the route has none.
            if (dispatch.Data.RequiresBrowserPrint)
            {
                var printed = await JSRuntime.InvokeAsync<bool>(
                    "posPrint.printHtml",
                    kotTitle,
                    html,
                    dispatch.Data.Route?.PaperProfile ?? "Thermal80",
                    BuildPrintOptions(dispatch.Data.Route),
                    new
                    {
                        mode = dispatch.Data.ExecutionMode,
                        target = dispatch.Data.DispatchTarget,
                        copies = dispatch.Data.Copies,
                        jobType = "KOT"
                    });
                Snackbar.Add(
                    printed ? dispatch.Data.Message : "The selected print flow could not start. Check the Windows POS printer or allow the browser print window.",
                    printed ? Severity.Info : Severity.Warning);
                // The ticket is marked sent, and a counter order is reset, only when the JS side
                // reports that printing started.
                if (printed)
                {
                    MarkCurrentKotAsSent();
                }
                if (printed && IsCounterServiceMode)
                {
                    await StartFreshCounterOrderAfterKotAsync();
                }
                return;
            }

            // Server-side path: the job was accepted, so the ticket is marked sent whether the
            // bridge is online or not; only the snackbar severity differs.
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
            MarkCurrentKotAsSent();
            if (IsCounterServiceMode)
            {
                await StartFreshCounterOrderAfterKotAsync();
            }
        }
        finally
        {
            _isPrintingKot = false;
        }
    }

    /// <summary>
    /// Replaces any earlier snapshot for the active session, so later comparisons measure only what
    /// was added after this send.
    /// </summary>
    private void MarkCurrentKotAsSent()
        => _sentKotQuantitiesBySessionKey[ActiveWorkSessionKey] = BuildKotQuantitySnapshot();

    /// <summary>
    /// With no baseline for the session, any positive quantity counts as new. With a baseline, a
    /// key missing from it or a larger quantity counts. Decreases never count: sent {A:2, B:1}
    /// against current {A:2} returns false, while current {A:3} returns true.
    /// </summary>
    private bool HasKitchenQuantityIncreaseSinceLastSent()
    {
        var current = BuildKotQuantitySnapshot();
        if (!_sentKotQuantitiesBySessionKey.TryGetValue(ActiveWorkSessionKey, out var sentQuantities))
        {
            return current.Any(pair => pair.Value > 0);
        }

        return current.Any(pair => !sentQuantities.TryGetValue(pair.Key, out var sentQuantity)
            || pair.Value > sentQuantity);
    }

    /// <summary>
    /// Writes a snapshot only when the session has none, so a real sent snapshot is never
    /// overwritten and the current quantities become the comparison baseline.
    /// </summary>
    private void EnsureCurrentKotBaselineExists()
    {
        var sessionKey = ActiveWorkSessionKey;
        if (!_sentKotQuantitiesBySessionKey.ContainsKey(sessionKey))
        {
            _sentKotQuantitiesBySessionKey[sessionKey] = BuildKotQuantitySnapshot();
        }
    }

    /// <summary>
    /// Dine-in titles use the table code, such as "KOT T4". Other modes use the normalized service
    /// mode followed by "KOT" and the token label.
    /// </summary>
    private string CurrentKotTitle
        => IsDineInMode
            ? $"KOT {_selectedTableCode}"
            : $"{NormalizeServiceMode(_selectedServiceMode)} KOT {CurrentTokenLabel}";

    /// <summary>
    /// The token is read before the blank order is started, so the message names the order that was
    /// just sent.
    /// </summary>
    private async Task StartFreshCounterOrderAfterKotAsync()
    {
        var completedToken = CurrentTokenLabel;
        await StartBlankCounterOrderAsync(showMessage: false);
        var serviceName = NormalizeServiceMode(_selectedServiceMode).ToLowerInvariant();
        Snackbar.Add($"{completedToken} sent to kitchen. Ready for the next {serviceName} order.", Severity.Success);
    }

    /// <summary>
    /// Every dynamic value goes through Html before it is inserted. Quantities use the 0.## format,
    /// so 2 prints as "2", 1.5 as "1.5" and 0.125 as "0.13".
    /// </summary>
    private string BuildCurrentKotHtml()
    {
        var builder = new StringBuilder();
        builder.Append("<main class=\"shift-report-print\"><header><div>");
        builder.Append("<h1>KOT</h1>");
        if (IsDineInMode)
        {
            builder.Append($"<p>Table: {Html(_selectedTableCode)} | Outlet: {Html(_selectedOutletName)}</p>");
        }
        else
        {
            builder.Append($"<p>Service: {Html(_selectedServiceMode)} | Outlet: {Html(_selectedOutletName)}</p>");
        }

        builder.Append($"<p>Token: {Html(CurrentTokenLabel)} | Counter: {Html(_currentUser?.DisplayName ?? _currentUser?.UserName)}</p>");
        builder.Append("</div><div class=\"print-badge\">POS</div></header>");
        builder.Append("<section class=\"section\"><h2>Items</h2><table><thead><tr><th>Item x Qty</th></tr></thead><tbody>");
        foreach (var line in _cart)
        {
            builder.Append("<tr>");
            builder.Append($"<td><strong>{Html(CartLineDisplayName(line))} x {line.Quantity:0.##}</strong>");
            // Notes that IsDefaultLineNote treats as the default are left off the ticket; other
            // notes are trimmed.
            if (!IsDefaultLineNote(line.Note))
            {
                builder.Append($"<br><small>Note: {Html(line.Note.Trim())}</small>");
            }
            builder.Append("</td>");
            builder.Append("</tr>");
        }
        builder.Append("</tbody></table></section>");
        builder.Append($"<footer>Printed {Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))}</footer></main>");
        return builder.ToString();
    }

    /// <summary>
    /// Each route value is clamped into a fixed range, with defaults when the route is null. For
    /// example, a FontScale of 150 becomes 130 and a PrintDensity of 0 becomes 1, while safeWidthMm
    /// defaults to 0.
    /// </summary>
    private static object BuildPrintOptions(PrintRouteDto? route)
        => new
        {
            template = route?.PrintTemplate ?? "Kitchen Bold",
            density = Math.Clamp(route?.PrintDensity ?? 4, 1, 5),
            fontScale = Math.Clamp(route?.FontScale ?? 105, 85, 130),
            lineWidthChars = Math.Clamp(route?.LineWidthChars ?? 32, 24, 48),
            safeWidthMm = Math.Clamp(route?.SafeWidthMm ?? 0, 0, 120)
        };

    /// <summary>
    /// Plain-text ticket for 32-column thermal output. The time uses a 12-hour clock without the
    /// year, unlike the 24-hour HTML footer.
    /// </summary>
    private string BuildCurrentKotText()
    {
        var lines = new List<string>
        {
            KotCenter("KITCHEN ORDER", 32),
            KotLine(32),
            "OUTLET"
        };
        lines.AddRange(KotWrap(_selectedOutletName, 32));
        lines.Add(KotLine(32));
        // TrimEnd drops the trailing space when the value is empty, turning "TABLE   : " into
        // "TABLE   :".
        lines.Add(IsDineInMode
            ? $"TABLE   : {_selectedTableCode}".TrimEnd()
            : $"SERVICE : {_selectedServiceMode}".TrimEnd());
        lines.Add($"TOKEN   : {CurrentTokenLabel}".TrimEnd());
        lines.Add($"COUNTER : {_currentUser?.DisplayName ?? _currentUser?.UserName ?? "POS"}".TrimEnd());
        lines.Add($"TIME    : {DateTime.Now:dd MMM hh:mm tt}");
        lines.Add(KotLine(32));
        lines.Add("ITEMS");
        lines.Add(KotLine(32));
        foreach (var item in _cart)
        {
            lines.AddRange(KotWrap($"{CartLineDisplayName(item)} x {item.Quantity:0.##}", 32));
            if (!IsDefaultLineNote(item.Note))
            {
                lines.AddRange(KotWrap($"Note: {item.Note.Trim()}", 32));
            }
            // A blank line after each item and its note keeps items apart on the printed slip.
            lines.Add(string.Empty);
        }
        lines.Add(KotLine(32));
        lines.Add(KotCenter("SEND TO KITCHEN", 32));
        return string.Join(Environment.NewLine, lines);
    }

    private static string KotLine(int width)
        => new('-', width);

    /// <summary>
    /// Centers by left padding only, rounding down: "KITCHEN ORDER" has 13 characters, so at width
    /// 32 it gets (32-13)/2 = 9 spaces. Text at or past the width is cut to the width.
    /// </summary>
    private static string KotCenter(string? value, int width)
    {
        var text = (value ?? string.Empty).Trim();
        if (text.Length >= width)
        {
            return text[..width];
        }

        var padding = (width - text.Length) / 2;
        return new string(' ', padding) + text;
    }

    /// <summary>
    /// Word-wraps at the last space at or before index width. If no usable space exists, it cuts
    /// hard at width. A 40-character string whose last early space is at index 30 yields text[..30]
    /// and then the trimmed remainder. Empty or whitespace input yields no lines, so a blank outlet
    /// name prints nothing under OUTLET.
    /// </summary>
    private static IEnumerable<string> KotWrap(string? value, int width)
    {
        var text = (value ?? string.Empty).Trim();
        if (text.Length == 0)
        {
            yield break;
        }

        while (text.Length > width)
        {
            var breakAt = text.LastIndexOf(' ', width);
            if (breakAt <= 0)
            {
                breakAt = width;
            }

            yield return text[..breakAt].TrimEnd();
            text = text[breakAt..].TrimStart();
        }

        if (text.Length > 0)
        {
            yield return text;
        }
    }

    /// <summary>
    /// ToLocalTime treats Unspecified values as UTC. Ages under a minute, including future times,
    /// read "just now". 90 minutes gives "1h ago" and 59.9 minutes gives "59m ago"; a day or more
    /// shows the local date and time.
    /// </summary>
    private static string FormatParkedAge(DateTime parkedAt)
    {
        var localValue = parkedAt.ToLocalTime();
        var age = DateTime.Now - localValue;
        if (age.TotalMinutes < 1)
        {
            return "just now";
        }

        if (age.TotalHours < 1)
        {
            return $"{Math.Max(1, (int)age.TotalMinutes)}m ago";
        }

        if (age.TotalDays < 1)
        {
            return $"{Math.Max(1, (int)age.TotalHours)}h ago";
        }

        return localValue.ToString("dd MMM hh:mm tt");
    }

    private static string ParkedBillSummary(ParkedBillDto parkedBill)
    {
        // The table segment is added only when a table code exists, so takeaway bills show no
        // empty "Table" part.
        var tablePart = string.IsNullOrWhiteSpace(parkedBill.TableCode) ? string.Empty : $" | Table {parkedBill.TableCode}";
        return $"{parkedBill.CustomerName} | {parkedBill.ServiceMode}{tablePart} | {parkedBill.ItemCount} items | held {FormatParkedAge(parkedBill.ParkedAt)}";
    }

    /// <summary>
    /// Non-retail screens show the raw token. Retail falls back to the first eight hex characters
    /// of the Id, uppercased, when the token is blank, and a "KOT-17" token becomes "Held sale
    /// SALE-17".
    /// </summary>
    private string ParkedBillDisplayReference(ParkedBillDto parkedBill)
    {
        if (!IsRetailExperience)
        {
            return parkedBill.Token;
        }

        var reference = string.IsNullOrWhiteSpace(parkedBill.Token)
            ? parkedBill.Id.ToString("N")[..8].ToUpperInvariant()
            : parkedBill.Token.Trim();

        if (reference.StartsWith("KOT-", StringComparison.OrdinalIgnoreCase))
        {
            reference = $"SALE-{reference[4..]}";
        }

        return $"Held sale {reference}";
    }

    /// <summary>
    /// Any name that starts with "Walk-in Custome", in any case, and any blank name, is shown as
    /// the standard "Walk-in customer".
    /// </summary>
    private static string ParkedBillCustomerName(ParkedBillDto parkedBill)
    {
        var customerName = parkedBill.CustomerName?.Trim();
        return !string.IsNullOrWhiteSpace(customerName) && !customerName.StartsWith("Walk-in Custome", StringComparison.OrdinalIgnoreCase)
            ? customerName
            : "Walk-in customer";
    }

    /// <summary>
    /// Maps the normalized service mode to a CSS modifier; an unknown mode gets only the base chip
    /// class.
    /// </summary>
    private static string ParkedServiceChipClass(ParkedBillDto parkedBill)
        => NormalizeServiceMode(parkedBill.ServiceMode) switch
        {
            DineInMode => "parked-service-chip dine-in",
            TakeawayMode => "parked-service-chip takeaway",
            OnlineMode => "parked-service-chip online",
            _ => "parked-service-chip"
        };

    /// <summary>
    /// Joins the holder, the reason and an expiry flag with " | ", and uses a generic label when
    /// none of them is present.
    /// </summary>
    private static string ParkedBillMeta(ParkedBillDto parkedBill)
    {
        var pieces = new List<string>();
        if (!string.IsNullOrWhiteSpace(parkedBill.HeldByName))
        {
            pieces.Add($"Held by {parkedBill.HeldByName}");
        }

        if (!string.IsNullOrWhiteSpace(parkedBill.HoldReason))
        {
            pieces.Add(parkedBill.HoldReason);
        }

        if (parkedBill.IsExpired)
        {
            pieces.Add("Older than 24h");
        }

        return pieces.Count == 0 ? "Held for later recall" : string.Join(" | ", pieces);
    }

    /// <summary>
    /// Retail bills and bills with no table restore without a lookup. Otherwise the table must
    /// still exist for the bill's outlet, matched by code case-insensitively, and be Blank. On a
    /// pass, the fetched list replaces _posTables; on a failure, _posTables is left unchanged.
    /// </summary>
    private async Task<bool> CanRestoreParkedBillAsync(ParkedBillDto parkedBill)
    {
        if (IsRetailExperience)
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(parkedBill.TableCode))
        {
            return true;
        }

        var tablesResult = await TableOrdersApiClient.GetTablesAsync();
        if (!tablesResult.IsSuccess)
        {
            Snackbar.Add(tablesResult.ErrorMessage ?? "Unable to confirm table availability before restore.", Severity.Warning);
            return false;
        }

        var tables = tablesResult.Data ?? [];
        var table = tables.FirstOrDefault(item =>
            item.OutletId == parkedBill.OutletId &&
            string.Equals(item.Code, parkedBill.TableCode, StringComparison.OrdinalIgnoreCase));

        if (table is null)
        {
            Snackbar.Add($"Table {parkedBill.TableCode} is no longer available for this outlet.", Severity.Warning);
            return false;
        }

        if (table.Status != DiningTableStatus.Blank)
        {
            Snackbar.Add($"Table {parkedBill.TableCode} is already {table.Status}. Clear or move that table before restoring this parked bill.", Severity.Warning);
            return false;
        }

        _posTables = tables;
        return true;
    }

    /// <summary>
    /// Matches by trimmed, case-insensitive prefix, so a reason that begins with
    /// ActiveCounterDraftReason and has extra text still matches.
    /// </summary>
    private static bool IsActiveCounterDraft(ParkedBillDto parkedBill)
        => !string.IsNullOrWhiteSpace(parkedBill.HoldReason)
            && parkedBill.HoldReason.Trim().StartsWith(ActiveCounterDraftReason, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns 0 whenever GST is off. Otherwise it looks in SellableProductLookup first, then in
    /// _products, and uses 0 when neither has the product.
    /// </summary>
    private decimal ProductTaxRate(int productId)
    {
        if (!GstEnabled)
        {
            return 0m;
        }

        return SellableProductLookup.FirstOrDefault(product => product.Id == productId)?.TaxRate
            ?? _products.FirstOrDefault(product => product.Id == productId)?.TaxRate
            ?? 0m;
    }

    /// <summary>
    /// Uses the same lookup order as the tax rate but has no GST gate; an unknown product gives an
    /// empty code.
    /// </summary>
    private string ProductHsnCode(int productId)
        => SellableProductLookup.FirstOrDefault(product => product.Id == productId)?.HsnCode
            ?? _products.FirstOrDefault(product => product.Id == productId)?.HsnCode
            ?? string.Empty;

    /// <summary>
    /// Unknown products give 0, which SendKotAsync leaves out of the dispatch CategoryIds.
    /// </summary>
    private int ProductCategoryId(int productId)
        => SellableProductLookup.FirstOrDefault(product => product.Id == productId)?.CategoryId
            ?? _products.FirstOrDefault(product => product.Id == productId)?.CategoryId
            ?? 0;

    /// <summary>
    /// Appends the variant with " - " only when one is set, such as "Coffee - Large".
    /// </summary>
    private static string CartLineDisplayName(CartLine line)
        => string.IsNullOrWhiteSpace(line.VariantName)
            ? line.ProductName
            : $"{line.ProductName} - {line.VariantName}";

    /// <summary>
    /// A blank source leaves only the token, with no leading space.
    /// </summary>
    private static string SourceLineLabel(CartLine line)
        => string.IsNullOrWhiteSpace(line.Source)
            ? line.SourceToken
            : $"{line.Source} {line.SourceToken}";

    /// <summary>
    /// Under Split, a typed amount replaces the dialog's lines, so the list is cleared while the
    /// method stays Split.
    /// </summary>
    private void ApplyTenderAmount(decimal amount)
    {
        _amountPaid = amount;
        if (_paymentMethod == PaymentMethod.Split)
        {
            _splitPayments.Clear();
        }
    }

    /// <summary>
    /// Choosing the current method again only reopens the split dialog or reruns credit
    /// preparation, with no save. Split becomes active only through the dialog. Any other change
    /// clears the splits, clears the reference for methods other than Card and UPI, and then saves
    /// the table order.
    /// </summary>
    private async Task SetPaymentMethodAsync(PaymentMethod method)
    {
        if (!CanCollectPayment)
        {
            Snackbar.Add("Your role cannot collect payment on POS bills.", Severity.Warning);
            return;
        }

        if (_paymentMethod == method)
        {
            if (method == PaymentMethod.Split)
            {
                await OpenSplitPaymentDialogAsync();
            }

            if (method == PaymentMethod.Credit)
            {
                await PrepareCreditPaymentAsync();
            }

            return;
        }

        if (method == PaymentMethod.Split)
        {
            await OpenSplitPaymentDialogAsync();
            return;
        }

        var previousMethod = _paymentMethod;
        _paymentMethod = method;
        _splitPayments.Clear();
        if (method is not (PaymentMethod.Card or PaymentMethod.Upi))
        {
            _paymentReferenceNumber = string.Empty;
        }

        // Credit starts from zero paid and no reason. If preparation fails, the previous method
        // comes back, but the cleared splits and the zero amount do not.
        if (method == PaymentMethod.Credit)
        {
            _amountPaid = 0m;
            _creditReason = string.Empty;
            var prepared = await PrepareCreditPaymentAsync();
            if (!prepared)
            {
                _paymentMethod = previousMethod;
                return;
            }
        }

        await SaveTableOrderAsync();
    }

    /// <summary>
    /// Only UPI needs a custom label; other methods use their enum names.
    /// </summary>
    private static string PaymentMethodLabel(PaymentMethod method)
        => method switch
        {
            PaymentMethod.Upi => "UPI",
            _ => method.ToString()
        };

    private static string PaymentReferencePlaceholder(PaymentMethod method)
        => method switch
        {
            PaymentMethod.Card => "Card reference / last 4 digits",
            PaymentMethod.Upi => "UPI transaction id",
            _ => "Reference"
        };

    /// <summary>
    /// Returns inner SVG markup for each method's icon; unknown methods get the same markup as
    /// Cash.
    /// </summary>
    private static string PaymentMethodIcon(PaymentMethod method)
        => method switch
        {
            PaymentMethod.Cash =>
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>",
            PaymentMethod.Card =>
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>",
            PaymentMethod.Upi =>
                "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><path d=\"M15,21h-2v-2h2V21z M13,14h-2v5h2V14z M21,12h-2v4h2V12z M19,10h-2v2h2V10z M7,12H5v2h2V12z M5,10H3v2h2V10z M12,5h2V3h-2V5 z M4.5,4.5v3h3v-3H4.5z M9,9H3V3h6V9z M4.5,16.5v3h3v-3H4.5z M9,21H3v-6h6V21z M16.5,4.5v3h3v-3H16.5z M21,9h-6V3h6V9z M19,19v-3 l-4,0v2h2v3h4v-2H19z M17,12l-4,0v2h4V12z M13,10H7v2h2v2h2v-2h2V10z M14,9V7h-2V5h-2v4L14,9z M6.75,5.25h-1.5v1.5h1.5V5.25z M6.75,17.25h-1.5v1.5h1.5V17.25z M18.75,5.25h-1.5v1.5h1.5V5.25z\"/>",
            PaymentMethod.Credit =>
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M21 18v1c0 1.1-.9 2-2 2H5c-1.11 0-2-.9-2-2V5c0-1.1.89-2 2-2h14c1.1 0 2 .9 2 2v1h-9c-1.11 0-2 .9-2 2v8c0 1.1.89 2 2 2h9zm-9-2h10V8H12v8zm4-2.5c-.83 0-1.5-.67-1.5-1.5s.67-1.5 1.5-1.5 1.5.67 1.5 1.5-.67 1.5-1.5 1.5z\"/>",
            PaymentMethod.Split =>
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 4l2.29 2.29-2.88 2.88 1.42 1.42 2.88-2.88L20 10V4zm-4 0H4v6l2.29-2.29 4.71 4.7V20h2v-8.41l-5.29-5.3z\"/>",
            _ =>
                "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 14V6c0-1.1-.9-2-2-2H3c-1.1 0-2 .9-2 2v8c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2zm-9-1c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm13-6v11c0 1.1-.9 2-2 2H4v-2h17V7h2z\"/>"
        };

    private async Task OpenSplitPaymentDialogAsync()
    {
        // Rounds away from zero, so a total of 10.005 becomes 10.01 before the dialog sees it.
        var total = decimal.Round(GrandTotal, 2, MidpointRounding.AwayFromZero);
        if (total <= 0)
        {
            Snackbar.Add("Add items before splitting payment.", Severity.Info);
            return;
        }

        // The dialog gets a copy of the split list, so edits reach _splitPayments only after the
        // dialog is confirmed.
        var parameters = new DialogParameters<SplitPaymentDialog>
        {
            { dialog => dialog.TotalAmount, total },
            { dialog => dialog.Payments, _splitPayments.ToList() }
        };

        var reference = await DialogService.ShowAsync<SplitPaymentDialog>(string.Empty, parameters);
        var result = await reference.Result;
        if (result is null || result.Canceled || result.Data is not List<CreateInvoicePaymentDto> payments)
        {
            return;
        }

        // Zero-amount lines are dropped, and the amount paid becomes the sum of the kept lines.
        _splitPayments.Clear();
        _splitPayments.AddRange(payments.Where(payment => payment.Amount > 0));
        _amountPaid = _splitPayments.Sum(payment => payment.Amount);
        _paymentMethod = PaymentMethod.Split;

        await SaveTableOrderAsync();
    }

    /// <summary>
    /// Under Split, amountPaid is spread over collected-tender lines in list order, each capped at
    /// its own amount. For example, Cash 300 and Card 500 with amountPaid 600 give Cash 300 and
    /// Card 300. Credit lines are skipped, and the loop stops once nothing remains.
    /// </summary>
    private List<CreateInvoicePaymentDto> BuildInvoicePayments(
        InvoiceCompletionMode completionMode,
        decimal amountPaid)
    {
        if (_paymentMethod == PaymentMethod.Split)
        {
            var remainingTender = amountPaid;
            var allocatedPayments = new List<CreateInvoicePaymentDto>();

            foreach (var payment in _splitPayments.Where(payment => payment.Amount > 0 && IsCollectedTender(payment.Method)))
            {
                var allocatedAmount = Math.Min(payment.Amount, remainingTender);
                if (allocatedAmount <= 0)
                {
                    break;
                }

                allocatedPayments.Add(new CreateInvoicePaymentDto
                {
                    Amount = allocatedAmount,
                    Method = payment.Method,
                    ReferenceNumber = payment.ReferenceNumber
                });

                remainingTender -= allocatedAmount;
            }

            return allocatedPayments;
        }

        // A single-method bill gets no payment line when nothing was paid or the method is not a
        // collected tender, such as Credit.
        if (amountPaid <= 0 || !IsCollectedTender(_paymentMethod))
        {
            return [];
        }

        return
        [
            new CreateInvoicePaymentDto
            {
                // A blank reference is sent as null; any other reference is trimmed.
                Amount = amountPaid,
                Method = _paymentMethod,
                ReferenceNumber = string.IsNullOrWhiteSpace(_paymentReferenceNumber) ? null : _paymentReferenceNumber.Trim()
            }
        ];
    }

    /// <summary>
    /// Only Cash, Card and UPI count as money collected at the till; Credit and Split do not.
    /// </summary>
    private static bool IsCollectedTender(PaymentMethod method)
        => method is PaymentMethod.Cash or PaymentMethod.Card or PaymentMethod.Upi;
}
