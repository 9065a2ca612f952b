/*
 * Backs a dialog that shows one purchase return and lets the user close it, print it or export it
 * as CSV. Printing builds an HTML document and a short text summary, sends both to the print
 * dispatch client, and then either reports the dispatch result or hands the HTML to the
 * browser-side posPrint.printHtml function. CSV export builds a metrics block and an item table,
 * then passes the text to posPrint.downloadText. Every output reads only the PurchaseReturn
 * parameter, and small static helpers encode values for HTML and CSV.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

public partial class PurchaseReturnDetailDialog
{
    /// <summary>
    /// Holds only the inner SVG elements, in the form MudBlazor icon strings use, without an
    /// enclosing svg element.
    /// </summary>
    private const string ExportCsvIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private PrintDispatchApiClient PrintDispatchApiClient { get; set; } = null!;

    [Inject]
    private CurrencyDisplayService CurrencyDisplay { get; set; } = null!;

    /// <summary>
    /// Starts as an empty DTO, so the builders below have an object to read before the caller
    /// supplies the real return.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public PurchaseReturnDto PurchaseReturn { get; set; } = new();

    /// <summary>
    /// Comes from the MudBlazor dialog host; Close needs it to dismiss this dialog.
    /// </summary>
    [CascadingParameter]
    private IMudDialogInstance MudDialog { get; set; } = null!;

    private void Close()
    {
        MudDialog.Close();
    }

    private async Task PrintAsync()
    {
        var html = BuildPrintHtml();
        // Sends the same return in two forms, HTML and plain text, and uses the return number as
        // the job's reference.
        await DispatchOrPrintInBrowserAsync("Purchase Return", $"Purchase Return {PurchaseReturn.ReturnNumber}", html, BuildTextSummary(), PurchaseReturn.ReturnNumber);
    }

    private async Task ExportCsvAsync()
    {
        // Builds the download name from the return number; for example "PR/001" becomes
        // "PR-001-purchase-return.csv", because SafeFileName replaces characters the platform
        // forbids in file names.
        await JSRuntime.InvokeVoidAsync("posPrint.downloadText", $"{SafeFileName(PurchaseReturn.ReturnNumber)}-purchase-return.csv", BuildCsv(), "text/csv;charset=utf-8");
    }

    private string BuildPrintHtml()
    {
        var body = new StringBuilder();
        // The style block sits inside the main element so the printed HTML carries its own CSS,
        // and every DTO string goes through Html before it is inserted.
        body.Append("<main class=\"purchase-doc-print\">")
            .Append(PrintDocumentStyle())
            .Append("<header class=\"doc-head\"><div><span class=\"eyebrow\">Purchasing</span><h1>Purchase Return Note</h1><p>")
            .Append(Html(PurchaseReturn.ReturnNumber))
            .Append(" | Against GRN ")
            .Append(Html(PurchaseReturn.GrnNumber))
            .Append("</p><p>")
            .Append(Html(PurchaseReturn.ReturnDate.ToString("dd MMM yyyy HH:mm")))
            .Append("</p></div><div class=\"doc-badge warning\">")
            .Append(Html(PurchaseReturn.Reason))
            .Append("</div></header>");

        body.Append("<section class=\"doc-grid\">");
        body.Append(PrintBox("Outlet", PurchaseReturn.OutletName));
        body.Append(PrintBox("Supplier", PurchaseReturn.SupplierName));
        body.Append(PrintBox("GRN", PurchaseReturn.GrnNumber));
        body.Append(PrintBox("Items", PurchaseReturn.ItemCount.ToString()));
        // Sums the quantities of all lines, so lines of 3 and 2 show 5, while the Items box shows
        // the DTO's own ItemCount.
        body.Append(PrintBox("Quantity", PurchaseReturn.Lines.Sum(line => line.QuantityReturned).ToString()));
        body.Append(PrintBox("Return Amount", CurrencyDisplay.Format(PurchaseReturn.TotalAmount)));
        body.Append("</section>");

        body.Append("<section class=\"doc-section\"><h2>Returned Items</h2><table><thead><tr><th>Item</th><th>Qty Returned</th><th>Unit Cost</th><th>Total</th></tr></thead><tbody>");
        foreach (var line in PurchaseReturn.Lines)
        {
            body.Append("<tr><td>")
                .Append(Html(LineName(line)))
                .Append("</td><td>")
                .Append(line.QuantityReturned)
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(line.UnitCost)))
                .Append("</td><td>")
                .Append(Html(CurrencyDisplay.Format(line.LineTotal)))
                .Append("</td></tr>");
        }

        body.Append("</tbody></table></section>");
        body.Append("<section class=\"doc-total-section\"><div></div><table><tbody>")
            .Append("<tr><td>Total Quantity</td><td>")
            .Append(PurchaseReturn.Lines.Sum(line => line.QuantityReturned))
            .Append("</td></tr>")
            .Append("<tr><td>Return Amount</td><td>")
            .Append(Html(CurrencyDisplay.Format(PurchaseReturn.TotalAmount)))
            .Append("</td></tr>")
            .Append("</tbody></table></section>");

        // Adds the Notes section only when the notes contain something other than whitespace.
        if (!string.IsNullOrWhiteSpace(PurchaseReturn.Notes))
        {
            body.Append("<section class=\"doc-section\"><h2>Notes</h2><div class=\"note\">")
                .Append(Html(PurchaseReturn.Notes))
                .Append("</div></section>");
        }

        body.Append(PrintSignatures("Prepared By", "Supplier Acknowledgement", "Authorized By"));
        // The footer stamps the local time at which the document is built, which is separate from
        // ReturnDate.
        body.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return body.ToString();
    }

    private string BuildCsv()
    {
        // Holds the metric rows as label and value pairs; the amount uses the "0.00" format, not
        // the currency formatter, so 1234.5 is written as 1234.50 with no currency symbol.
        var fields = new[]
        {
            ("Return Number", PurchaseReturn.ReturnNumber),
            ("GRN", PurchaseReturn.GrnNumber),
            ("Outlet", PurchaseReturn.OutletName),
            ("Supplier", PurchaseReturn.SupplierName),
            ("Reason", PurchaseReturn.Reason),
            ("Return Date", PurchaseReturn.ReturnDate.ToString("dd MMM yyyy HH:mm")),
            ("Total Amount", PurchaseReturn.TotalAmount.ToString("0.00"))
        };

        // Each metric cell is quoted through Csv, and rows are separated by CRLF.
        var metrics = "Metric,Value\r\n" + string.Join("\r\n", fields.Select(row => $"{Csv(row.Item1)},{Csv(row.Item2)}"));
        var lineHeader = "Item,Qty,Unit Cost,Line Total";
        // Only the item name is quoted, because it may contain commas; the numeric columns are
        // written bare.
        var lines = PurchaseReturn.Lines.Select(line => string.Join(",",
            Csv(LineName(line)),
            line.QuantityReturned.ToString(),
            line.UnitCost.ToString("0.00"),
            line.LineTotal.ToString("0.00")));

        // Output layout: the metrics block, a blank line, an "Items" row, the column header, then
        // one row per line. With no lines, the text ends right after the header and its CRLF.
        return metrics + "\r\n\r\nItems\r\n" + lineHeader + "\r\n" + string.Join("\r\n", lines);
    }

    private async Task DispatchOrPrintInBrowserAsync(string printType, string title, string html, string text, string referenceNumber)
    {
        var dispatch = await PrintDispatchApiClient.DispatchAsync(new PrintJobRequestDto
        {
            PrintType = printType,
            Title = title,
            HtmlContent = html,
            TextContent = text,
            ReferenceNumber = referenceNumber
        });

        // A failed dispatch, or one without data, shows the server's error or a default warning.
        // It then prints in the browser with no dispatch options, so printHtml receives null
        // settings.
        if (!dispatch.IsSuccess || dispatch.Data is null)
        {
            Snackbar.Add(dispatch.ErrorMessage ?? "Print dispatch is unavailable. Opening browser print fallback.", Severity.Warning);
            await PrintInBrowserAsync(title, html, printType: "Purchase Return");
            return;
        }

        // When the dispatcher handles the job itself, only its message is shown: Success if the
        // bridge is online, Warning if not.
        if (!dispatch.Data.RequiresBrowserPrint)
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.IsBridgeOnline ? Severity.Success : Severity.Warning);
            return;
        }

        // The confirmation appears only when the browser print starts; if it does not,
        // PrintInBrowserAsync has already shown the warning.
        if (await PrintInBrowserAsync(title, html, dispatch.Data, printType))
        {
            Snackbar.Add(dispatch.Data.Message, dispatch.Data.Route == null ? Severity.Info : Severity.Success);
        }
    }

    private async Task<bool> PrintInBrowserAsync(string title, string html, PrintJobResultDto? dispatch = null, string printType = "Purchase Return")
    {
        // The two nulls fill positional arguments of printHtml. The anonymous options object
        // passes the dispatcher's mode, target and copy count along with the print type.
        var result = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", title, html, null, null,
            dispatch is null ? null : new { mode = dispatch.ExecutionMode, target = dispatch.DispatchTarget, copies = dispatch.Copies, printType });
        if (!result)
        {
            Snackbar.Add("The selected print flow could not start. Check the Windows POS printer or allow the browser print window.", Severity.Warning);
        }

        return result;
    }

    /// <summary>
    /// Joins the lines with the platform's line separator; the quantity is the same sum over lines
    /// used in the printout.
    /// </summary>
    private string BuildTextSummary()
        => string.Join(Environment.NewLine,
            $"Purchase Return: {PurchaseReturn.ReturnNumber}",
            $"GRN: {PurchaseReturn.GrnNumber}",
            $"Supplier: {PurchaseReturn.SupplierName}",
            $"Outlet: {PurchaseReturn.OutletName}",
            $"Qty: {PurchaseReturn.Lines.Sum(line => line.QuantityReturned)}",
            $"Amount: {CurrencyDisplay.Format(PurchaseReturn.TotalAmount)}");

    /// <summary>
    /// For example, product "Shirt" with variant "Blue" gives "Shirt - Blue", and a blank variant
    /// gives just "Shirt".
    /// </summary>
    private static string LineName(PurchaseReturnLineDto line)
        => string.IsNullOrWhiteSpace(line.VariantName) ? line.ProductName : $"{line.ProductName} - {line.VariantName}";

    /// <summary>
    /// Treats null as an empty string, so missing DTO fields print as nothing instead of failing.
    /// </summary>
    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Always wraps the value in quotes and doubles any inner quotes, so He said "hi" becomes "He
    /// said ""hi""" and embedded commas stay in one cell.
    /// </summary>
    private static string Csv(string? value)
    {
        var text = value ?? string.Empty;
        return "\"" + text.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Replaces each character that is invalid in a file name with a hyphen, one for one, so the
    /// length does not change.
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string(value.Select(ch => invalid.Contains(ch) ? '-' : ch).ToArray());
    }

    /// <summary>
    /// Encodes both the label and the value; callers pass raw text and must not encode it first.
    /// </summary>
    private static string PrintBox(string label, string value)
        => "<div class=\"doc-box\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";

    /// <summary>
    /// Each signature block has an empty span whose top border, set in PrintDocumentStyle, draws
    /// the signing line above the encoded caption.
    /// </summary>
    private static string PrintSignatures(string first, string second, string third)
        => "<section class=\"doc-signatures\"><div><span></span><strong>" + Html(first) + "</strong></div><div><span></span><strong>" + Html(second) + "</strong></div><div><span></span><strong>" + Html(third) + "</strong></div></section>";

    /// <summary>
    /// Sets an A4 page with 10mm margins and styles the purchase document classes used by
    /// BuildPrintHtml; renaming a class in either place breaks the layout.
    /// </summary>
    private static string PrintDocumentStyle()
        => "<style>@page{size:A4;margin:10mm}.purchase-doc-print{font-family:Arial,sans-serif;color:#0f172a;font-size:12px}.doc-head{display:flex;justify-content:space-between;gap:16px;align-items:flex-start;border-bottom:3px solid #ea580c;padding-bottom:12px;margin-bottom:12px}.doc-head h1{margin:2px 0;font-size:24px}.doc-head p{margin:2px 0;color:#475569}.eyebrow{color:#ea580c;font-size:11px;font-weight:800;text-transform:uppercase;letter-spacing:.04em}.doc-badge{padding:8px 14px;border-radius:999px;background:#fff7ed;color:#9a3412;font-weight:800;border:1px solid #fed7aa}.doc-grid{display:grid;grid-template-columns:repeat(3,1fr);gap:8px;margin-bottom:12px}.doc-box{border:1px solid #dbe5e1;border-radius:8px;padding:8px;background:#f8fafc}.doc-box span{display:block;color:#64748b;font-size:10px;font-weight:800;text-transform:uppercase}.doc-box strong{display:block;margin-top:4px;font-size:13px}.doc-section{margin-top:12px}.doc-section h2{font-size:14px;margin:0 0 6px;color:#ea580c}table{width:100%;border-collapse:collapse}th{background:#0f172a;color:white;text-align:left;font-size:10px;text-transform:uppercase;padding:7px}td{border:1px solid #e2e8f0;padding:7px;vertical-align:top}.doc-total-section{display:grid;grid-template-columns:1fr 260px;gap:12px;margin-top:12px}.doc-total-section table td:first-child{font-weight:800}.doc-total-section table tr:last-child td{background:#fff7ed;font-weight:900;color:#9a3412}.note{border:1px solid #fed7aa;background:#fff7ed;border-radius:8px;padding:10px;color:#9a3412}.doc-signatures{display:grid;grid-template-columns:repeat(3,1fr);gap:18px;margin-top:36px}.doc-signatures span{display:block;border-top:1px solid #334155;height:1px}.doc-signatures strong{display:block;text-align:center;margin-top:8px;font-size:11px;color:#475569}footer{margin-top:20px;padding-top:8px;border-top:1px solid #e2e8f0;color:#64748b;font-size:10px;text-align:right}</style>";
}
