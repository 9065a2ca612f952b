/*
 * Renders a Blazor panel that fetches a sync coverage report through the injected hub API client
 * and shows it as a count, timestamp, problem alerts and a filterable table. LoadAsync fills the
 * shared _loading, _error and _report fields, and BuildRenderTree reads them on each render to
 * pick one view. LoadAsync runs once when the component initializes and again whenever the Refresh
 * coverage button is clicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public class OutletSyncCoveragePanel : ComponentBase
{
    [Inject] private OutletHubManagementApiClient HubApi { get; set; } = default!;
    /// <summary>
    /// Null until a load succeeds; a later failed load leaves the previous report here, but the
    /// error branch hides it.
    /// </summary>
    private OutletSyncCoverageDto? _report;
    /// <summary>
    /// Starts empty so the first render lists every table.
    /// </summary>
    private string _search = "";
    private bool _loading;
    private string? _error;

    /// <summary>
    /// The branches are checked in order (loading, then error, then report), so a pending request
    /// hides both an old error and an old report. Sequence numbers are fixed literals so render
    /// diffing can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "coverage-panel");
        builder.AddMarkupContent(2, "<h2>Database sync coverage</h2>\r\n    ");
        builder.AddMarkupContent(3, "<p>This inventory describes the Cloud database's table contracts and live feature triggers. Business replay coverage is declared here; it does not prove every direct SQL edit is captured. Primary writes use the Hub, and shared configuration uses Cloud.</p>");
        if (_loading)
        {
            // ComponentBase re-renders when the awaited request yields, so this message shows
            // while the call is pending.
            builder.AddMarkupContent(4, "<p>Checking table contracts and capture protection…</p>");
        }
        else if (_error != null)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "role", "alert");
            builder.AddContent(7, "Coverage unavailable: ");
            builder.AddContent(8, _error);
            builder.CloseElement();
        }
        else if (_report != null)
        {
            builder.OpenElement(9, "p");
            // Counts every table in the report, not just the rows left after the search filter
            // below.
            builder.AddContent(10, _report.Tables.Count);
            builder.AddMarkupContent(11, " tables · checked ");
            builder.AddContent(12, _report.CheckedAtUtc.ToLocalTime().ToString("dd MMM yyyy HH:mm:ss"));
            builder.CloseElement();
            // Each problem string gets its own alert paragraph, so several problems produce
            // several alerts.
            foreach (var problem in _report.Problems)
            {
                builder.OpenElement(13, "p");
                builder.AddAttribute(14, "class", "coverage-problem");
                builder.AddAttribute(15, "role", "alert");
                builder.AddContent(16, problem);
                builder.CloseElement();
            }
            // The all-clear text appears only when the report lists no problems.
            if (_report.Problems.Count == 0)
            {
                builder.AddMarkupContent(17, "<p>All discovered tables are classified and feature capture definitions passed validation. This is a coverage check, not a record-equality result.</p>");
            }
            builder.OpenElement(18, "label");
            builder.AddContent(19, "Find table ");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "value", BindConverter.FormatValue(_search));
            // Binding to oninput rather than onchange updates _search on every keystroke, and the
            // re-render after the event refilters the rows.
            builder.AddAttribute(22, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { _search = value; }, _search));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n        ");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "coverage-table");
            builder.OpenElement(26, "table");
            builder.AddMarkupContent(27, "<thead><tr><th>Table</th><th>Owner</th><th>Hub upload</th><th>Cloud download</th></tr></thead>");
            builder.OpenElement(28, "tbody");
            // Matching is case-insensitive and by substring, so typing "ord" keeps a table named
            // "Orders", and an empty search matches every table.
            foreach (var table in _report.Tables.Where(x => x.Table.Contains(_search, StringComparison.OrdinalIgnoreCase)))
            {
                builder.OpenElement(29, "tr");
                builder.OpenElement(30, "td");
                builder.AddContent(31, table.Table);
                builder.CloseElement();
                builder.OpenElement(32, "td");
                builder.AddContent(33, table.Ownership);
                builder.CloseElement();
                builder.OpenElement(34, "td");
                builder.AddContent(35, table.Capture);
                builder.CloseElement();
                builder.OpenElement(36, "td");
                builder.AddContent(37, table.Download);
                builder.CloseElement();
                builder.CloseElement();
            }
            // These three closes end the tbody, table and div opened above.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(38, "button");
        // Disabling the button while _loading is true blocks a second overlapping load from the
        // button.
        builder.AddAttribute(39, "disabled", _loading);
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddContent(41, "Refresh coverage");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n");
        builder.AddMarkupContent(43, "<style>\r\n.coverage-panel{margin:18px 0;padding:22px;border:1px solid #9dd8c8;border-radius:18px;background:#fff}.coverage-panel p{margin:10px 0}.coverage-table{overflow:auto;max-height:420px;margin:14px 0}.coverage-table table{width:100%;border-collapse:collapse}.coverage-table th,.coverage-table td{text-align:left;padding:9px;border-bottom:1px solid #d7e8e2}.coverage-table th{position:sticky;top:0;background:#eefaf6}.coverage-panel input,.coverage-panel button{padding:8px;border:1px solid #9dd8c8;border-radius:8px}.coverage-problem{background:#fff0ed;padding:12px;color:#a43b2b}\r\n</style>");
    }

    /// <summary>
    /// The first load starts on initialization; the same method backs the refresh button.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();
    private async Task LoadAsync()
    {
        // The previous error is cleared before the request. On an exception only the message is
        // kept for the alert, and finally always resets _loading so the button is enabled again.
        try { _loading = true; _error = null; _report = await HubApi.GetCoverageAsync(); }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }
}
