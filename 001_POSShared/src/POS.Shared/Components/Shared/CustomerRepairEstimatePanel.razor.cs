/*
 * Shows a repair job's current customer estimate, lets staff publish a new amount and scope when
 * Status is "Awaiting Approval", and on request lists synchronized customer responses. Every
 * server call goes through CustomerLinksApiClient: Load fetches the current estimate, Publish
 * sends _draft and then reloads, and Review fetches the response history. The three share _busy,
 * which disables every button, and _version, a counter that lets a reply arriving after a newer
 * Load or Review be dropped. Changing JobsheetId resets the draft and responses and reloads.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Services;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Shared;
public class CustomerRepairEstimatePanel : ComponentBase
{
    [Parameter] public int JobsheetId { get; set; }
    [Parameter] public string Status { get; set; } = "";
    [Inject] private CustomerLinksApiClient Api { get; set; } = null!;
    /// <summary>
    /// _id is the jobsheet last loaded and starts at 0; _version goes up for each Load or Review so
    /// stale replies can be recognised.
    /// </summary>
    private int _id, _version;
    private bool _busy;
    private string _message = "";
    private CustomerRepairEstimateDto? _current;
    /// <summary>
    /// The values being edited; they are not prefilled from _current and are replaced with a blank
    /// estimate when the jobsheet changes.
    /// </summary>
    private CustomerRepairEstimateDto _draft = new();
    /// <summary>
    /// Null until Review has run for this jobsheet; an empty list then shows the no-responses
    /// message.
    /// </summary>
    private List<CustomerEstimateResponseReviewDto>? _responses;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "details");
        builder.AddAttribute(1, "class", "repair-estimate-editor");
        builder.AddMarkupContent(2, "<summary>Customer estimate approval</summary>\r\n");
        builder.AddMarkupContent(3, "<p>Publish the amount and proposed work for the customer’s verified link. Publishing replaces the previous estimate and requires a new response.</p>");
        if (_current is not null)
        {
            builder.OpenElement(4, "p");
            builder.OpenElement(5, "strong");
            builder.AddContent(6, _current.Decision);
            builder.CloseElement();
            builder.AddMarkupContent(7, " · Rs. ");
            builder.AddContent(8, _current.Amount.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(9, "p");
            builder.AddContent(10, _current.Scope);
            builder.CloseElement();
        }
        // Editing is offered only for this exact status string; any other value shows a hint
        // instead.
        if (Status == "Awaiting Approval")
        {
            builder.OpenElement(11, "label");
            builder.AddContent(12, "Estimate amount (INR)");
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "type", "number");
            builder.AddAttribute(15, "min", "0");
            builder.AddAttribute(16, "max", "10000000");
            builder.AddAttribute(17, "step", "0.01");
            builder.AddAttribute(18, "disabled", _busy);
            // Formatted and parsed with InvariantCulture, so the number input's dot decimal, e.g.
            // 1234.50, round-trips whatever the app culture is.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(_draft.Amount, CultureInfo.InvariantCulture));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => _draft.Amount = value, _draft.Amount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n");
            builder.OpenElement(22, "label");
            builder.AddContent(23, "Proposed work");
            builder.OpenElement(24, "textarea");
            builder.AddAttribute(25, "maxlength", "1000");
            builder.AddAttribute(26, "disabled", _busy);
            builder.AddAttribute(27, "placeholder", "Describe the work and parts covered by this estimate.");
            builder.AddAttribute(28, "value", BindConverter.FormatValue(_draft.Scope));
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _draft.Scope = value, _draft.Scope));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Publish));
            builder.AddAttribute(33, "disabled", _busy);
            builder.AddContent(34, "Publish estimate for approval");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(35, "<p>Set the repair status to Awaiting Approval to publish an estimate.</p>");
        }
        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        builder.AddAttribute(38, "disabled", _busy);
        builder.AddContent(39, "Refresh response");
        builder.CloseElement();
        builder.OpenElement(40, "p");
        builder.AddAttribute(41, "role", "status");
        builder.AddContent(42, _message);
        builder.CloseElement();
        builder.AddMarkupContent(43, "\r\n");
        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Review));
        builder.AddAttribute(46, "disabled", _busy);
        builder.AddContent(47, "Review synchronized customer responses");
        builder.CloseElement();
        if (_responses is not null)
        {
            builder.AddMarkupContent(48, "<p>Showing the latest 50 responses, with pending responses first. For a response that conflicts with the current work, review the repair and publish a new estimate for the customer. The earlier response remains in history.</p>");
            foreach (var response in _responses)
            {
                builder.OpenElement(49, "article");
                builder.OpenElement(50, "strong");
                builder.AddContent(51, response.Decision);
                builder.AddMarkupContent(52, " · ");
                builder.AddContent(53, response.ProcessingStatus);
                builder.CloseElement();
                builder.OpenElement(54, "p");
                builder.AddContent(55, "Rs. ");
                builder.AddContent(56, response.Amount.ToString("N2"));
                builder.AddMarkupContent(57, " · ");
                builder.AddContent(58, response.DecidedAt.ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.OpenElement(59, "p");
                builder.AddContent(60, response.Scope);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(response.LastError))
                {
                    builder.OpenElement(61, "p");
                    builder.AddAttribute(62, "role", "status");
                    builder.AddContent(63, response.LastError);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (_responses.Count == 0)
                builder.AddMarkupContent(64, "<p>No synchronized customer responses are recorded for this repair.</p>");
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Because _id starts at 0, the first parameter set loads only when JobsheetId is non-zero;
        // a JobsheetId of 0 never triggers Load here.
        if (_id != JobsheetId)
        {
            _id = JobsheetId;
            _draft = new();
            _responses = null;
            // Load increments _version, so any Load, Review or Publish still pending for the
            // previous jobsheet will discard its reply.
            await Load();
        }
    }
    private async Task Review()
    {
        if (_busy)
            return;
        // Taking a new version also makes the reply of any in-flight Load stale.
        int version = ++_version;
        _busy = true;
        var result = await Api.ReviewEstimateResponsesAsync(JobsheetId);
        // When superseded, it returns without touching _busy; the newer request clears it when it
        // finishes.
        if (version != _version)
            return;
        _responses = result.Data;
        // A null ErrorMessage clears any previous message.
        _message = result.ErrorMessage ?? "";
        _busy = false;
    }
    /// <summary>
    /// Unlike Review and Publish, Load has no _busy guard, so a jobsheet change can start it while
    /// another request is pending; the version check decides which reply is applied.
    /// </summary>
    private async Task Load()
    {
        int version = ++_version;
        _busy = true;
        var result = await Api.EstimateAsync(JobsheetId);
        // Ignore superseded or abandoned requests so an earlier repair's
        // response cannot replace the estimate currently being reviewed.
        if (version != _version)
            return;
        _current = result.Data;
        _message = result.ErrorMessage ?? "";
        _busy = false;
    }
    private async Task Publish()
    {
        if (_busy)
            return;
        // Reads the version without advancing it, so the publish reply is applied only if no Load
        // or Review started while it was pending.
        int version = _version;
        _busy = true;
        var result = await Api.PublishEstimateAsync(JobsheetId, _draft);
        if (version != _version)
            return;
        // Cleared before Load, which sets _busy again for its own request.
        _busy = false;
        if (result.IsSuccess)
        {
            await Load();
            // Set after Load so this confirmation replaces whatever message Load left.
            _message = "Published. Ask the customer to open their existing short link and verify their mobile.";
        }
        else
        {
            _message = result.ErrorMessage ?? "Unable to publish.";
        }
    }
}
