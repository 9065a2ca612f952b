/*
 * Builds the code-behind for a MudBlazor dialog that shows one purchase order and lets the user
 * print it or export it as CSV. Printing renders the order as a self-contained HTML document and a
 * plain-text summary, then sends both to the print dispatch API client. It falls back to the
 * posPrint JavaScript browser print when dispatch fails or when the dispatch result asks for
 * browser printing. CSV export builds a summary block and an item block and passes the text to a
 * JavaScript download helper. Text fields are HTML-encoded or CSV-quoted on the way out.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class PurchaseOrderDetailDialog
{
    /// <summary>
    /// Cascaded by the dialog host. It is nullable, so Close does nothing when the component is
    /// rendered outside a dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    /// <summary>
    /// Starts as an empty DTO so rendering before the parameter is set does not dereference null.
    /// EditorRequired only raises an editor warning when the parameter is omitted.
    /// </summary>
    [Parameter, EditorRequired] public PurchaseOrderDto PurchaseOrder { get; set; } = new();

    private void Close() => MudDialog?.Close();

    /// <summary>
    /// Builds both the HTML and the text form before dispatch, because the fallback path needs the
    /// HTML even if dispatch fails.
    /// </summary>
    private async Task PrintAsync()
    {
        var html = BuildPrintHtml();

        await DispatchOrPrintInBrowserAsync(
            "Purchase Order",
            $"Purchase Order {PurchaseOrder.PurchaseOrderNumber}",
            html,
            BuildTextSummary(),
            PurchaseOrder.PurchaseOrderNumber,
            PurchaseOrder.OutletId);
    }

    private async Task ExportCsvAsync()
    {
        // The order number is made file-safe first, so "PO/12" downloads as
        // "PO-12-purchase-order.csv".
        await JSRuntime.InvokeVoidAsync(
            "posPrint.downloadText",
            $"{SafeFileName(PurchaseOrder.PurchaseOrderNumber)}-purchase-order.csv",
            BuildCsv(),
            "text/csv;charset=utf-8");
    }

    private string BuildPrintHtml()
    {
        // The whole document is one main element with an inline style block, so it does not depend
        // on the page's stylesheets when printed elsewhere.
        var builder = new StringBuilder();
        builder.Append("<main class=\"purchase-doc-print\">");
        builder.Append(PrintDocumentStyle());
        builder.Append("<header class=\"doc-head\"><div><span class=\"eyebrow\">Purchasing</span><h1>Purchase Order</h1><p>")
            .Append(Html(PurchaseOrder.PurchaseOrderNumber))
            .Append(" | ")
            .Append(Html(PurchaseOrder.OrderDate.ToString("dd MMM yyyy")))
            .Append("</p></div><div class=\"doc-badge\">")
            .Append(Html(PurchaseOrder.Status))
            .Append("</div></header>");

        builder.Append("<section class=\"doc-grid\">");
        builder.Append(PrintBox("Outlet", PurchaseOrder.OutletName));
        builder.Append(PrintBox("Supplier", PurchaseOrder.SupplierName));
        builder.Append(PrintBox("PO Date", PurchaseOrder.OrderDate.ToString("dd MMM yyyy")));
        builder.Append(PrintBox("Items", PurchaseOrder.ItemCount.ToString()));
        builder.Append(PrintBox("Quantity", PurchaseOrder.SuggestedQuantity.ToString()));
        builder.Append(PrintBox("Estimated Value", CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal)));
        builder.Append("</section>");

        builder.Append("<section class=\"doc-section\"><h2>Order Items</h2><table><thead><tr>")
            .Append("<th>Item</th><th>Barcode</th><th>Qty</th><th>Unit Cost</th><th>Total</th></tr></thead><tbody>");
        // Each row puts the category under the item name, shows "-" for a blank barcode and
        // formats both money columns through CurrencyDisplay. Quantity is numeric and is appended
        // without encoding.
        foreach (var line in PurchaseOrder.Lines)
        {
            builder.Append("<tr><td><strong>").Append(Html(line.DisplayName)).Append("</strong><br><small>")
                .Append(Html(line.CategoryName)).Append("</small></td>")
                .Append("<td>").Append(Html(DisplayOrDash(line.Barcode))).Append("</td>")
                .Append("<td>").Append(line.SuggestedQuantity).Append("</td>")
                .Append("<td>").Append(Html(CurrencyDisplay.Format(line.UnitCost))).Append("</td>")
                .Append("<td>").Append(Html(CurrencyDisplay.Format(line.LineTotal))).Append("</td></tr>");
        }
        builder.Append("</tbody></table></section>");

        // The empty div fills the 1fr grid column, which pushes the totals table into the 260px
        // right-hand column.
        builder.Append("<section class=\"doc-total-section\"><div></div><table><tbody>")
            .Append("<tr><td>Total Quantity</td><td>").Append(PurchaseOrder.SuggestedQuantity).Append("</td></tr>")
            .Append("<tr><td>Estimated Total</td><td>").Append(Html(CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal))).Append("</td></tr>")
            .Append("</tbody></table></section>");

        // Notes get a section only when they contain non-whitespace text.
        if (!string.IsNullOrWhiteSpace(PurchaseOrder.Notes))
        {
            builder.Append("<section class=\"doc-section\"><h2>Notes</h2><div class=\"note\">")
                .Append(Html(PurchaseOrder.Notes))
                .Append("</div></section>");
        }

        builder.Append(PrintSignatures("Prepared By", "Supplier Acknowledgement", "Authorized By"));
        // The footer stamp uses the local clock of whichever machine runs this code, not the order
        // date.
        builder.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return builder.ToString();
    }

    private string BuildCsv()
    {
        // Money is written as plain "0.00" numbers here rather than through CurrencyDisplay, so
        // spreadsheet cells hold numbers instead of currency strings.
        var summaryRows = new[]
        {
            ("Purchase Order", PurchaseOrder.PurchaseOrderNumber),
            ("Outlet", PurchaseOrder.OutletName),
            ("Supplier", PurchaseOrder.SupplierName),
            ("Status", PurchaseOrder.Status),
            ("Order Date", PurchaseOrder.OrderDate.ToString("dd MMM yyyy")),
            ("Quantity", PurchaseOrder.SuggestedQuantity.ToString()),
            ("Estimated Total", PurchaseOrder.EstimatedTotal.ToString("0.00"))
        };

        // Rows end with CRLF. For example, a supplier named Acme "North" becomes "Supplier","Acme
        // ""North""".
        var summary = $"Metric,Value\r\n{string.Join("\r\n", summaryRows.Select(row => Csv(row.Item1) + "," + Csv(row.Item2)))}";
        var itemHeader = "Item,Category,Barcode,Qty,Unit Cost,Line Total";
        // The text columns are quoted through Csv, while quantity and the money columns are
        // written bare.
        var itemRows = PurchaseOrder.Lines.Select(line => string.Join(",",
            Csv(line.DisplayName),
            Csv(line.CategoryName),
            Csv(line.Barcode),
            line.SuggestedQuantity.ToString(),
            line.UnitCost.ToString("0.00"),
            line.LineTotal.ToString("0.00")));

        // The layout is summary rows, a blank line, an "Items" caption, the header, then one row
        // per line. With no lines, the output ends with the header followed by a CRLF.
        return $"{summary}\r\n\r\nItems\r\n{itemHeader}\r\n{string.Join("\r\n", itemRows)}";
    }

    private async Task DispatchOrPrintInBrowserAsync(
        string printType,
        string title,
        string html,
        string text,
        string referenceNumber,
        int? outletId)
    {
        // The server-side dispatcher gets the first attempt, with the order number as reference
        // and the outlet used for routing.
        var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
        {
            OutletId = outletId,
            PrintType = printType,
            Title = title,
            HtmlContent = html,
            TextContent = text,
            ReferenceNumber = referenceNumber
        });

        // When the call fails or returns no data, this warns with the API's error or a default
        // message. It then prints in the browser without dispatch options.
        if (!dispatch.IsSuccess || dispatch.Data is null)
        {
            Snackbar.Add(dispatch.ErrorMessage ?? "Print dispatch is unavailable. Opening browser print fallback.", Severity.Warning);
            await PrintInBrowserAsync(title, html);
            return;
        }

        // The dispatcher handled the job itself, so no browser window opens. The message shows
        // green only when the bridge is online.
        if (!dispatch.Data.RequiresBrowserPrint)
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
            return;
        }

        // The dispatcher asked for browser printing. Its mode, target and copies go to JavaScript,
        // and the result message appears only if the print flow actually started.
        var printed = await PrintInBrowserAsync(title, html, dispatch: dispatch.Data, printType: printType);
        if (printed)
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.Route is null ? Severity.Info : Severity.Success);
        }
    }

    private async Task<bool> PrintInBrowserAsync(string title, string html, PrintJobResultDto? dispatch = null, string printType = "Purchase Order")
    {
        // The two nulls fill positional slots of posPrint.printHtml. The options object, and with
        // it printType, is sent only when a dispatch result exists.
        var printed = await JSRuntime.InvokeAsync<bool>(
            "posPrint.printHtml",
            title,
            html,
            null,
            null,
            dispatch is null
                ? null
                : new
                {
                    dispatchMode = dispatch.ExecutionMode,
                    dispatchTarget = dispatch.DispatchTarget,
                    copies = dispatch.Copies,
                    printType
                });

        // A false result gives the user a warning, and the caller then skips its own success
        // message.
        if (!printed)
        {
            Snackbar.Add("The selected print flow could not start. Check the Windows POS printer or allow the browser print window.", Severity.Warning);
        }

        return printed;
    }

    /// <summary>
    /// This is sent as TextContent alongside the HTML. Environment.NewLine makes the separator
    /// depend on the host OS.
    /// </summary>
    private string BuildTextSummary()
    {
        return string.Join(
            Environment.NewLine,
            $"Purchase Order: {PurchaseOrder.PurchaseOrderNumber}",
            $"Outlet: {PurchaseOrder.OutletName}",
            $"Supplier: {PurchaseOrder.SupplierName}",
            $"Status: {PurchaseOrder.Status}",
            $"Qty: {PurchaseOrder.SuggestedQuantity}",
            $"Estimated Total: {CurrencyDisplay.Format(PurchaseOrder.EstimatedTotal)}");
    }

    /// <summary>
    /// The status match ignores case, and any status not listed, such as an unknown value, gets
    /// Warning. The status must be non-null, because Equals is called on it.
    /// </summary>
    private static Color StatusColor(string status) => status.Equals("Received", StringComparison.OrdinalIgnoreCase)
        ? Color.Success
        : status.Equals("Partially Received", StringComparison.OrdinalIgnoreCase)
            ? Color.Info
            : status.Equals("Cancelled", StringComparison.OrdinalIgnoreCase)
                ? Color.Error
                : Color.Warning;

    /// <summary>
    /// Null, empty and whitespace-only values all display as "-".
    /// </summary>
    private static string DisplayOrDash(string? value) => string.IsNullOrWhiteSpace(value) ? "-" : value;
    /// <summary>
    /// Null becomes an empty string, so a missing field renders as an empty cell rather than
    /// failing.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
    /// <summary>
    /// Every value is wrapped in quotes and inner quotes are doubled, so commas and line breaks
    /// stay inside one field. Null gives "".
    /// </summary>
    private static string Csv(string? value) => $"\"{(value ?? string.Empty).Replace("\"", "\"\"")}\"";
    /// <summary>
    /// Each invalid file-name character of the current platform is replaced with '-'. The value
    /// must not be null.
    /// </summary>
    private static string SafeFileName(string value) => string.Concat(value.Select(ch => Path.GetInvalidFileNameChars().Contains(ch) ? '-' : ch));

    /// <summary>
    /// Renders one labelled info card. Both the label and the value are encoded.
    /// </summary>
    private static string PrintBox(string label, string value)
    {
        return $"<div class=\"doc-box\"><span>{Html(label)}</span><strong>{Html(value)}</strong></div>";
    }

    /// <summary>
    /// Each signature column is an empty span, drawn as a rule line by the stylesheet, over an
    /// encoded caption.
    /// </summary>
    private static string PrintSignatures(string first, string second, string third)
    {
        return $"<section class=\"doc-signatures\"><div><span></span><strong>{Html(first)}</strong></div><div><span></span><strong>{Html(second)}</strong></div><div><span></span><strong>{Html(third)}</strong></div></section>";
    }

    /// <summary>
    /// Sets up A4 pages with 10mm margins and three-column grids for the info cards and the
    /// signatures. Header rows are dark with white text, and the last totals row is highlighted.
    /// </summary>
    private static string PrintDocumentStyle()
    {
        return "<style>@page{size:A4;margin:10mm}.purchase-doc-print{font-family:Arial,sans-serif;color:#0f172a;font-size:12px}.doc-head{display:flex;justify-content:space-between;gap:16px;align-items:flex-start;border-bottom:3px solid #0f766e;padding-bottom:12px;margin-bottom:12px}.doc-head h1{margin:2px 0;font-size:24px}.doc-head p{margin:2px 0;color:#475569}.eyebrow{color:#0f766e;font-size:11px;font-weight:800;text-transform:uppercase;letter-spacing:.04em}.doc-badge{padding:8px 14px;border-radius:999px;background:#ecfdf5;color:#0f766e;font-weight:800;border:1px solid #b7e4d6}.doc-grid{display:grid;grid-template-columns:repeat(3,1fr);gap:8px;margin-bottom:12px}.doc-box{border:1px solid #dbe5e1;border-radius:8px;padding:8px;background:#f8fafc}.doc-box span{display:block;color:#64748b;font-size:10px;font-weight:800;text-transform:uppercase}.doc-box strong{display:block;margin-top:4px;font-size:13px}.doc-section{margin-top:12px}.doc-section h2{font-size:14px;margin:0 0 6px;color:#0f766e}table{width:100%;border-collapse:collapse}th{background:#0f172a;color:white;text-align:left;font-size:10px;text-transform:uppercase;padding:7px}td{border:1px solid #e2e8f0;padding:7px;vertical-align:top}.doc-total-section{display:grid;grid-template-columns:1fr 260px;gap:12px;margin-top:12px}.doc-total-section table td:first-child{font-weight:800}.doc-total-section table tr:last-child td{background:#ecfdf5;font-weight:900;color:#0f766e}.note{border:1px solid #b7e4d6;background:#ecfdf5;border-radius:8px;padding:10px;color:#0f766e}.doc-signatures{display:grid;grid-template-columns:repeat(3,1fr);gap:18px;margin-top:36px}.doc-signatures span{display:block;border-top:1px solid #334155;height:1px}.doc-signatures strong{display:block;text-align:center;margin-top:8px;font-size:11px;color:#475569}footer{margin-top:20px;padding-top:8px;border-top:1px solid #e2e8f0;color:#64748b;font-size:10px;text-align:right}</style>";
    }
}
