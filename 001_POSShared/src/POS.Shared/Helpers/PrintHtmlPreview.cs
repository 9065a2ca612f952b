/*
 * Wraps an already-rendered invoice or jobsheet HTML fragment in a complete printable page whose
 * inline stylesheet is themed with an accent colour and limited to a paper width. Both builders
 * read an optional data-theme attribute from the fragment through ExtractOption and turn it into a
 * colour through AccentFor. They then splice the accent, width and fragment into a raw string
 * literal. A stylesheet embedded in the assembly is loaded once, shared by both builders, and
 * placed after their own rules.
 */
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace POS.Shared.Helpers;

/// <summary>
/// Builds the receipt-width wrapper used by the browser print preview.
/// </summary>
public static class PrintHtmlPreview
{
    /// <summary>
    /// Reads the embedded print stylesheet on first use and caches the text for later calls; the
    /// Lazy uses its default thread-safe mode, so concurrent first calls run the loader once. A
    /// missing resource yields an empty string, which is cached too, so the lookup is not retried.
    /// </summary>
    private static readonly Lazy<string> PrintCss = new(() =>
    {
        using var stream = typeof(PrintHtmlPreview).Assembly.GetManifestResourceStream("POS.Shared.Assets.print-document.css");
        if (stream is null)
            return string.Empty;

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    /// <summary>
    /// The accent argument is only a fallback: a recognised data-theme in the fragment replaces it,
    /// so a fragment with data-theme="Ruby Slate" gets #9f1239 whatever was passed, while an
    /// unknown or absent theme keeps the caller's value.
    /// </summary>
    public static string BuildInvoice(string html, string pageWidth, string accent)
    {
        var theme = ExtractOption(html, "theme");
        accent = AccentFor(theme, accent);
        // With three dollar signs the literal interpolates only triple-brace holes, so the single
        // braces of the CSS stay literal text. The second style line follows the base rules and
        // wins at equal specificity, turning the full-width main into a centred block of at most
        // pageWidth on a transparent background; the shared stylesheet comes last, so its rules
        // override both.
        return $$$"""
<!doctype html><html><head><meta charset="utf-8"><style>
*{box-sizing:border-box}html,body{margin:0;background:#fff;font-family:Arial,sans-serif;color:#14251d}body{padding:0}main{width:100%;min-height:100vh;margin:0;padding:7mm;background:#fff}.receipt-print{font-size:10px}.receipt-print__header{display:grid;grid-template-columns:minmax(0,1fr) auto;align-items:start;gap:5mm;padding-bottom:3.5mm;border-bottom:1.2mm solid {{{accent}}}}.receipt-print__brand{display:grid;align-content:start;gap:.8mm;min-width:0}.receipt-print__brand h1{margin:0 0 1mm;font-size:20px}.receipt-print__brand p{margin:0;color:#5f7168;line-height:1.35}.receipt-print__brand-specialization{max-width:135mm;margin-top:1mm!important;padding:1.5mm 2mm;border-left:1mm solid {{{accent}}};background:#f4faf7;color:#314c40!important;font-size:8px}.receipt-print__header-tags{display:grid;justify-items:end;align-content:start;gap:1.3mm;min-width:32mm}.receipt-print__tag{padding:2mm 3mm;border:1px solid #c9d8d1;border-radius:2mm;font-size:8px;font-weight:900;text-transform:uppercase}.receipt-print__header-qr img,.receipt-print__qr img{width:20mm;height:20mm}.receipt-print__header-qr,.receipt-print__qr{display:grid;justify-items:center;gap:.7mm;font-size:6px}.receipt-print__meta{display:grid;grid-template-columns:repeat(3,1fr);gap:2mm 5mm;padding:4mm 0;border-bottom:1px solid #d6e1db}.receipt-print__meta-row{display:flex;justify-content:space-between;gap:3mm}.receipt-print__meta-row span{color:#687a71}.receipt-print__section{margin-top:5mm}.receipt-print__section h2,.receipt-print__section-title{margin:0;padding:2.2mm 3mm;color:#fff;background:{{{accent}}};font-size:9px;text-transform:uppercase}.receipt-print__items,.receipt-print__table{width:100%;border:1px solid #cfddd6;border-collapse:collapse}.receipt-print__item{padding:2.6mm 3mm;border-bottom:1px solid #dce5e0}.receipt-print__item-top,.receipt-print__item-sub{display:flex;justify-content:space-between;gap:5mm}.receipt-print__item-sub{margin-top:1mm;color:#65786e;font-size:8px}.receipt-print__table th,.receipt-print__table td{padding:2mm;border:1px solid #d6e1db;text-align:left}.receipt-print__totals{width:55%;margin-left:auto;padding:3mm;border:1px solid #bfd1c8;background:#f5faf7}.receipt-print__total-row{display:flex;justify-content:space-between;gap:4mm;padding:1.4mm 0;border-bottom:1px solid #dce6e1}.receipt-print__total-row--grand{color:{{{accent}}};font-size:12px;font-weight:900}.receipt-print__total-row--muted{color:#718279;font-size:8px}.receipt-print__settlement-grid{display:grid;grid-template-columns:1fr minmax(62mm,45%);gap:4mm;padding-top:3mm}.receipt-print__settlement-details{display:grid;align-content:start;gap:2.5mm}.receipt-print__settlement .receipt-print__totals{width:100%;margin:0}.receipt-print__settlement-note{display:grid;gap:.8mm;padding:2.5mm;border:1px solid #d9e4de}.receipt-print__settlement-note strong{color:{{{accent}}};font-size:8px;text-transform:uppercase}.receipt-print__payment-qr{display:flex;align-items:center;gap:3mm;padding:2.5mm;border:1px solid #bfd1c8;background:#f5faf7}.receipt-print__payment-qr img{width:22mm;height:22mm;object-fit:contain}.receipt-print__payment-qr span{display:grid;gap:1mm}.receipt-print__payment-qr small{font-size:7px;color:#65786e}.receipt-print__words,.receipt-print__bank,.receipt-print__terms{padding:3mm;border:1px solid #d9e4de}.receipt-print__signatures{display:grid;grid-template-columns:1fr 1fr;gap:20mm;margin-top:14mm}.receipt-print__signatures span{padding-top:2mm;border-top:1px solid #768a80;text-align:center;font-size:8px}.receipt-print__footer{margin-top:5mm;padding-top:3mm;border-top:1px solid #d8e2dd;color:#65766d;text-align:center;font-size:8px}.receipt-print--professional{border-top:2mm solid {{{accent}}}}@media(max-width:600px){main{padding:4mm}.receipt-print__meta{grid-template-columns:1fr 1fr}.receipt-print__settlement-grid{grid-template-columns:1fr}}
html,body{background:transparent}main{width:min(100%,{{{pageWidth}}});margin:0 auto}
{{{SharedPrintCss}}}
</style></head><body>{{{html}}}</body></html>
""";
    }

    public static string BuildJobsheet(string html, string paperProfile, string template)
    {
        var theme = ExtractOption(html, "theme");
        // Resolves the accent in three steps: the fragment's data-theme first, then the template
        // name tried against the same theme list, then #087956. For example, no data-theme and
        // template "Corporate Navy" gives #184e79, while template "Standard" with no theme falls
        // through to #087956.
        var accent = AccentFor(theme, AccentFor(template, "#087956"));
        // Only "A5", after trimming and matched case-sensitively, narrows the document to 148mm;
        // every other profile, null included, gives 210mm, the same value the HalfA4 and
        // Custom210x150 branches return.
        var width = paperProfile?.Trim() switch
        {
            "A5" => "148mm",
            "HalfA4" or "Custom210x150" => "210mm",
            _ => "210mm"
        };
        // The title element takes the template name, or "Jobsheet" when it is null, HTML-encoded
        // so markup characters in the name appear as text.
        var title = WebUtility.HtmlEncode(template ?? "Jobsheet");
        return $$$"""
<!doctype html><html><head><meta charset="utf-8"><title>{{{title}}}</title><style>
*{box-sizing:border-box}html,body{margin:0;background:#fff;font-family:Arial,sans-serif;color:#10271d}body{padding:0}.jobsheet-document{--accent:{{{accent}}};--soft:#edf9f3;width:100%;min-height:100vh;margin:0;padding-bottom:8mm;border-top:2.2mm solid var(--accent);background:#fff;font-size:9px}.jobsheet-document>header{display:flex;justify-content:space-between;gap:8mm;padding:6mm 8mm 5mm;border-bottom:.5mm solid var(--accent)}.jobsheet-document>header small,.jobsheet-document h3{color:var(--accent)}.jobsheet-document>header h1{margin:1mm 0;font-size:18px}.jobsheet-document>header h2{margin:0 0 1mm;font-size:10px}.jobsheet-document>header p{margin:.7mm 0;color:#60736a}.jobsheet-document .qr{width:24mm;height:24mm;object-fit:contain}.document-number{display:flex;justify-content:space-between;margin:4mm 8mm 0;padding:3mm 4mm;color:var(--accent);background:var(--soft);border-block:1px solid var(--accent)}.jobsheet-document h3{margin:0;padding:3mm 8mm 1.5mm;font-size:9px;text-transform:uppercase}.jobsheet-document dl{display:grid;grid-template-columns:27mm 1fr 27mm 1fr;gap:2mm 4mm;margin:0 8mm;padding:2mm 0 4mm;border-bottom:1px solid #d9e3de}.jobsheet-document dt{color:#6a7b72}.jobsheet-document dd{margin:0;font-weight:700}.jobsheet-document>p{margin:0 8mm;padding:2mm 0;line-height:1.45}.jobsheet-document>ol{margin:0 8mm;padding:2mm 0 3mm 6mm;border-bottom:1px solid #d9e3de}.jobsheet-document li{margin:1mm 0;line-height:1.4}.jobsheet-document footer{margin:4mm 8mm 0;color:#65776e;text-align:center}.payment-qr{display:flex;align-items:center;gap:4mm;margin:4mm 8mm;padding:3mm;background:var(--soft);border:1px solid var(--accent)}.payment-qr div{display:grid}.payment-qr small{font-size:7px}@media(max-width:600px){.jobsheet-document dl{grid-template-columns:22mm 1fr}}
html,body{background:transparent}.jobsheet-document{width:min(100%,{{{width}}});margin:0 auto}
{{{SharedPrintCss}}}
</style></head><body>{{{html}}}</body></html>
""";
    }

    private static string SharedPrintCss => PrintCss.Value;

    /// <summary>
    /// Returns the first data-{name}="..." attribute value found anywhere in the fragment, matched
    /// case-insensitively; the value cannot contain a double quote, and single-quoted attributes
    /// are not matched. The captured text is HTML-decoded and trimmed, so data-theme=" Warm Gold "
    /// yields "Warm Gold"; blank input or no match yields an empty string.
    /// </summary>
    private static string ExtractOption(string? html, string name)
    {
        if (string.IsNullOrWhiteSpace(html)) return string.Empty;
        var match = Regex.Match(html, $"data-{Regex.Escape(name)}=\\\"(?<value>[^\\\"]*)\\\"", RegexOptions.IgnoreCase);
        return match.Success ? WebUtility.HtmlDecode(match.Groups["value"].Value).Trim() : string.Empty;
    }

    /// <summary>
    /// Matches the trimmed theme name exactly and case-sensitively against eight named palettes;
    /// null, empty or differently cased names return fallback, so "corporate navy" does not resolve
    /// to #184e79.
    /// </summary>
    private static string AccentFor(string? theme, string fallback) => theme?.Trim() switch
    {
        "Corporate Navy" => "#184e79",
        "Royal Violet" => "#6d28d9",
        "Warm Gold" => "#a16207",
        "Classic Ledger" => "#7c5b32",
        "Modern Graphite" => "#334155",
        "Service Teal" => "#0f766e",
        "Ruby Slate" => "#9f1239",
        "Premium Emerald" => "#087956",
        _ => fallback
    };
}
