/*
 * Appends one report section to a StringBuilder: an h2 title, a header row, and one table row per
 * cell array. Every text value is HTML-encoded and null becomes empty. Cell counts are not checked
 * against the headers.
 */
using System.Net;
using System.Text;

namespace POS.Shared.Utilities;

public static class ReportHtmlTableBuilder
{
    public static void AppendTable(StringBuilder builder, string title, string[] headers, IEnumerable<string[]> rows)
    {
        builder.Append("<section class=\"section\"><h2>").Append(Html(title)).Append("</h2><table><thead><tr>");
        foreach (var header in headers) builder.Append("<th>").Append(Html(header)).Append("</th>");
        builder.Append("</tr></thead><tbody>");
        foreach (var cells in rows)
        {
            builder.Append("<tr>");
            foreach (var cell in cells) builder.Append("<td>").Append(Html(cell)).Append("</td>");
            builder.Append("</tr>");
        }
        builder.Append("</tbody></table></section>");
    }

    private static string Html(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
}
