/*
 * Shows a customer a read-only document for a repair, invoice or custom order, and lets them print
 * it or send an approval back. The document comes either from the parent through SuppliedDocument
 * or from CustomerDocumentsApiClient using Kind and Token, and the load version counter discards
 * any reply that a newer load has replaced. The render tree is built by hand: BuildRenderTree
 * picks a loading, unavailable or document view, and each Render helper opens its own region so
 * its sequence numbers start again at zero. Approval clicks only raise OrderResponse or
 * EstimateResponse; the parent performs the action and reports progress through ResponseBusy.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Shared;

public class CustomerDocumentView : ComponentBase
{
    /// <summary>
    /// Id sent with every order approval; it is reused while the action name stays the same, so
    /// repeated clicks for one action carry one id that the receiver can match.
    /// </summary>
    private Guid _orderActionId = Guid.NewGuid();
    /// <summary>
    /// Action name the current id belongs to; when it differs from the new action, a fresh id is
    /// made.
    /// </summary>
    private string? _lastOrderAction;
    [Parameter] public string Kind { get; set; } = "invoice";
    [Parameter] public EventCallback<CustomOrderCustomerAction> OrderResponse { get; set; }
    [Parameter] public bool ResponseBusy { get; set; }
    [Inject] IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Checkbox state that unlocks the order approval button.
    /// </summary>
    bool _confirmOrder;
    bool _confirmEstimate;
    /// <summary>
    /// Estimate the estimate checkbox was last ticked for, so a different estimate starts unticked.
    /// </summary>
    Guid? _estimateId;
    /// <summary>
    /// Chooses ApproveQuote when the document is "Quoted", and ApproveProof for any other status.
    /// The order's UpdatedAtUtc goes with the request, recording which version of the order the
    /// customer saw. CustomOrder is dereferenced without a check because the only button wired here
    /// is drawn inside RenderCustomOrder, which runs only when an order exists.
    /// </summary>
    private Task ApproveOrder()
    {
        var action = _document.Status == "Quoted" ? "ApproveQuote" : "ApproveProof";
        if (_lastOrderAction != action) { _orderActionId = Guid.NewGuid(); _lastOrderAction = action; }
        return OrderResponse.InvokeAsync(new(_orderActionId, action,
            "Approved by OTP-verified customer", _document.CustomOrder!.UpdatedAtUtc));
    }
    [Parameter] public EventCallback<bool> EstimateResponse { get; set; }
    /// <summary>
    /// Calls the browser's print through JS interop; the print dialog is also where a PDF can be
    /// saved.
    /// </summary>
    private async Task Print() => await JS.InvokeAsync<object>("print");
    [Parameter] public Guid Token { get; set; }
    [Parameter] public CustomerDocumentDto? SuppliedDocument { get; set; }
    [Inject] CustomerDocumentsApiClient Documents { get; set; } = default!;
    private CustomerDocumentDto? _document;
    private bool _loading = true, _error;
    /// <summary>
    /// Incremented on every Load; a reply is applied only if no newer Load has started since its
    /// request was sent.
    /// </summary>
    private int _loadVersion;

    /// <summary>
    /// A supplied document is shown at once with no network call, and any earlier error or loading
    /// state is cleared. Without one, the document is fetched again each time parameters are set.
    /// </summary>
    protected override Task OnParametersSetAsync()
    {
        if (SuppliedDocument is not null)
        {
            // The estimate checkbox is cleared only when the estimate id changes, including a
            // change to or from null, so ticking survives re-renders of the same estimate.
            if (_estimateId != SuppliedDocument.Estimate?.Id)
            {
                _confirmEstimate = false;
                _estimateId = SuppliedDocument.Estimate?.Id;
            }
            _document = SuppliedDocument;
            _loading = false;
            _error = false;
            return Task.CompletedTask;
        }
        return Load();
    }

    /// <summary>
    /// Clearing _document before the await makes the loading view show during a retry. For example,
    /// if calls 1 and 2 overlap and call 1 returns last, its version is 1 while _loadVersion is 2,
    /// so it returns without touching state. On failure, _error is set and _document takes whatever
    /// Data the result holds.
    /// </summary>
    private async Task Load()
    {
        var version = ++_loadVersion;
        _loading = true; _document = null;
        var result = await Documents.GetAsync(Kind, Token);
        if (version != _loadVersion) return;
        _document = result.Data;
        _error = !result.IsSuccess;
        _loading = false;
    }
    /// <summary>
    /// Formats with en-IN grouping and two decimals, so 123456.5 becomes "Rs. 1,23,456.50".
    /// </summary>
    private static string Money(decimal value) => "Rs. " + value.ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("en-IN"));
    /// <summary>
    /// Uses invariant culture, so the month abbreviation is English whatever the server or browser
    /// culture is.
    /// </summary>
    private static string Date(DateTime value) => value.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Adds meta tags to the page head asking search engines not to index the page and browsers
        // not to send a referrer.
        builder.OpenComponent<HeadContent>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(head =>
            head.AddMarkupContent(0, "<meta name=\"robots\" content=\"noindex,nofollow,noarchive\"><meta name=\"referrer\" content=\"no-referrer\">")));
        builder.CloseComponent();
        builder.OpenElement(2, "main");
        builder.AddAttribute(3, "class", "customer-document");
        // Loading wins over everything else; a null document after loading means either an error
        // or a document that was not found.
        if (_loading)
            builder.AddMarkupContent(4, "<section class=\"document-card\" role=\"status\"><p class=\"eyebrow\">Galdano</p><h1>Loading your details...</h1></section>");
        else if (_document is null)
            RenderUnavailable(builder, 5);
        else
            RenderDocument(builder, 6, _document);
        builder.CloseElement();
    }

    private void RenderUnavailable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "document-card");
        builder.AddMarkupContent(2, "<p class=\"eyebrow\">Galdano</p>");
        Element(builder, 3, "h1", null, _error ? "Unable to load details" : "Document not found");
        Element(builder, 4, "p", null, _error ? "Please try again. If the problem continues, contact the shop." : "Please check the link or contact the shop for a new copy.");
        // Only a failed request offers a retry; a document that was not found has no button,
        // because retrying the same token would give the same answer.
        if (_error)
            Button(builder, 5, false, EventCallback.Factory.Create<MouseEventArgs>(this, Load), "Try again");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderDocument(RenderTreeBuilder builder, int sequence, CustomerDocumentDto document)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "document-card");
        builder.OpenElement(2, "header");
        Element(builder, 3, "p", "eyebrow", document.ShopName);
        Element(builder, 4, "h1", null, document.Title);
        Element(builder, 5, "p", "reference", document.Number);
        Element(builder, 6, "span", "status", document.Status);
        builder.CloseElement();
        // Device and reported issue sections appear only when there is text.
        if (!string.IsNullOrEmpty(document.Device))
            Element(builder, 7, "h2", null, document.Device);
        if (document.ReportedIssue.Length > 0)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "notice");
            builder.AddMarkupContent(10, "<strong>Reported issue</strong>");
            Element(builder, 11, "p", null, document.ReportedIssue);
            builder.CloseElement();
        }
        builder.OpenElement(12, "dl");
        builder.AddAttribute(13, "class", "details");
        // The date label depends on Kind, not on the document, so "repair" shows "Received" and
        // any other kind shows "Date".
        DetailRow(builder, 14, Kind == "repair" ? "Received" : "Date", Date(document.Date));
        if (document.ExpectedDeliveryAt.HasValue)
            DetailRow(builder, 15, "Estimated collection (subject to change)", Date(document.ExpectedDeliveryAt.Value));
        builder.CloseElement();
        // The estimate section sits above the timeline and the body, and it shows for any kind
        // that has an estimate.
        if (document.Estimate is { } estimate)
            RenderEstimate(builder, 16, estimate, document.Status);
        if (document.RepairEvents.Count > 0)
            RenderRepairEvents(builder, 17, document);
        // A custom order takes priority; otherwise IsFinal selects between the progress notice and
        // the itemised final bill.
        if (document.CustomOrder is { } order)
            RenderCustomOrder(builder, 18, document, order);
        else if (!document.IsFinal)
            RenderProgress(builder, 19, document);
        else
            RenderFinal(builder, 20, document);
        Button(builder, 21, false, EventCallback.Factory.Create<MouseEventArgs>(this, Print), "Print / save as PDF");
        builder.OpenElement(22, "footer");
        builder.AddContent(23, "Thank you for choosing ");
        builder.AddContent(24, document.ShopName);
        builder.AddMarkupContent(25, ".<br><small>Powered by Galdano. Keep this private link secure.</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderEstimate(RenderTreeBuilder builder, int sequence, CustomerRepairEstimateDto estimate, string status)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "estimate-card");
        builder.AddMarkupContent(2, "<h2>Repair estimate</h2>");
        Element(builder, 3, "strong", "estimate-amount", Money(estimate.Amount));
        Element(builder, 4, "p", null, estimate.Scope);
        builder.AddMarkupContent(5, "<small>This is an estimate for the proposed work, not the final bill.</small>");
        // Any decision other than "Pending" is written into the sentence in lower case, so
        // "Approved" reads "You approved this estimate".
        if (estimate.Decision != "Pending")
        {
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "notice");
            builder.AddContent(8, "You " + estimate.Decision.ToLowerInvariant() + " this estimate ");
            if (estimate.DecidedAt.HasValue)
                Element(builder, 9, "span", null, "on " + Date(estimate.DecidedAt.Value));
            builder.AddContent(10, ".");
            builder.CloseElement();
        }
        else if (estimate.PendingResponse.Length > 0)
        {
            Element(builder, 11, "p", "notice", "Your response (" + estimate.PendingResponse.ToLowerInvariant() + ") was received and is waiting for the outlet to synchronize. Please contact the shop if the repair has changed.");
        }
        else if (status == "Awaiting Approval" && EstimateResponse.HasDelegate)
        {
            ConfirmCheckbox(builder, 12, _confirmEstimate, value => _confirmEstimate = value, " I have reviewed the amount and proposed work above.");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "estimate-actions");
            Button(builder, 15, !_confirmEstimate || ResponseBusy, EventCallback.Factory.Create<MouseEventArgs>(this, () => EstimateResponse.InvokeAsync(true)), "Approve estimate");
            Button(builder, 16, !_confirmEstimate || ResponseBusy, EventCallback.Factory.Create<MouseEventArgs>(this, () => EstimateResponse.InvokeAsync(false)), "Decline estimate");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each event becomes one list item under the same sequence numbers, which is the usual pattern
    /// for loops in a hand-built render tree.
    /// </summary>
    private static void RenderRepairEvents(RenderTreeBuilder builder, int sequence, CustomerDocumentDto document)
    {
        builder.OpenRegion(sequence);
        builder.AddMarkupContent(0, "<h2>Your repair journey</h2>");
        builder.OpenElement(1, "ol");
        builder.AddAttribute(2, "class", "repair-timeline");
        builder.AddAttribute(3, "aria-label", "Recorded repair updates");
        foreach (var repairEvent in document.RepairEvents)
        {
            builder.OpenElement(4, "li");
            builder.AddMarkupContent(5, "<span class=\"timeline-dot\" aria-hidden=\"true\"></span>");
            builder.OpenElement(6, "div");
            Element(builder, 7, "strong", null, repairEvent.Status);
            Element(builder, 8, "time", null, Date(repairEvent.Date));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderCustomOrder(RenderTreeBuilder builder, int sequence, CustomerDocumentDto document, CustomerOrderDetailsDto order)
    {
        builder.OpenRegion(sequence);
        Element(builder, 0, "h2", null, order.DesignTitle);
        builder.OpenElement(1, "dl");
        builder.AddAttribute(2, "class", "details");
        DetailRow(builder, 3, "Flavour", order.Flavour);
        DetailRow(builder, 4, "Weight", $"{order.WeightKg} kg");
        DetailRow(builder, 5, "Fulfilment", order.FulfilmentType);
        builder.CloseElement();
        if (order.CakeMessage.Length > 0)
            Element(builder, 6, "p", null, "Message on cake: " + order.CakeMessage);
        // Each proof is embedded as a data URI built from its content type and base64 text, so no
        // other image request is made.
        foreach (var proof in order.Proofs)
        {
            builder.OpenElement(7, "figure");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "style", "max-width:100%;max-height:400px;object-fit:contain");
            builder.AddAttribute(10, "src", "data:" + proof.ContentType + ";base64," + proof.ContentBase64);
            builder.AddAttribute(11, "alt", "Cake design proof");
            builder.CloseElement();
            builder.CloseElement();
        }
        if (order.ApprovalStatus == "StaleApproval")
            builder.AddMarkupContent(12, "<p class=\"notice\">Your earlier approval was not applied because the order changed. Review the current details and approve again, or contact the shop.</p>");
        if (order.ApprovalStatus == "NewAction")
            builder.AddMarkupContent(13, "<p class=\"notice\">Your approval is waiting for the shop to synchronize.</p>");
        // Because && binds tighter than ||, this is true for any "Quoted" document, or for
        // "ProofApproval" only while the proof is still "Pending".
        if (document.Status == "Quoted" || document.Status == "ProofApproval" && order.ProofStatus == "Pending")
        {
            builder.AddMarkupContent(14, "<p class=\"notice\">Review the details before approving. Contact the shop if you need changes.</p>");
            // Hidden while an approval is already waiting to synchronise ("NewAction"), so a
            // second approval cannot be sent from this page.
            if (OrderResponse.HasDelegate && order.ApprovalStatus != "NewAction")
            {
                ConfirmCheckbox(builder, 15, _confirmOrder, value => _confirmOrder = value, " I have reviewed this order and its amount.");
                Button(builder, 16, !_confirmOrder || ResponseBusy, EventCallback.Factory.Create<MouseEventArgs>(this, ApproveOrder), document.Status == "Quoted" ? "Accept quote" : "Approve design");
            }
        }
        // Quantity is boxed to object so this table and RenderFinal's table share one row shape.
        RenderTable(builder, 17, "Item", "Quantity",
            order.Lines.Select(line => (line.Description, (object?)line.Quantity, line.UnitPrice, line.Total)));
        builder.OpenElement(18, "dl");
        builder.AddAttribute(19, "class", "totals");
        DetailRow(builder, 20, "Subtotal", Money(document.Subtotal));
        DetailRow(builder, 21, "Discount", Money(document.Discount));
        DetailRow(builder, 22, "Tax", Money(document.Tax));
        // Order totals list every row even when it is zero, unlike RenderFinal, which omits zero
        // discount and tax.
        DetailRow(builder, 23, "Delivery fee", Money(order.DeliveryFee));
        DetailRow(builder, 24, "Order total", Money(document.Total), "grand");
        DetailRow(builder, 25, "Paid", Money(document.Paid));
        DetailRow(builder, 26, "Balance", Money(document.Balance), "balance");
        builder.CloseElement();
        if (order.InvoiceNumber.Length > 0)
        {
            builder.OpenElement(27, "p");
            builder.AddContent(28, "Final invoice: ");
            Element(builder, 29, "strong", null, order.InvoiceNumber);
            builder.CloseElement();
        }
        builder.AddMarkupContent(30, "<h2>Payment history</h2>");
        // The heading is written even when there are no payments.
        foreach (var payment in order.Payments)
            Element(builder, 31, "p", null, Date(payment.AtUtc) + " · " + payment.Method + " · " + Money(payment.Amount));
        builder.CloseRegion();
    }

    private void RenderProgress(RenderTreeBuilder builder, int sequence, CustomerDocumentDto document)
    {
        builder.OpenRegion(sequence);
        // Chooses the message by status: "Awaiting Approval" points to the estimate, "Cancelled"
        // explains the cancellation, and any other status gets the general tracking notice.
        Element(builder, 0, "div", "notice",
            document.Status == "Awaiting Approval" ? "Review the published estimate above, or contact the shop if you need more information."
            : document.Status == "Cancelled" ? "This repair has been cancelled. Please contact the shop for collection or refund details."
            : "Your repair is being tracked here. Final repair charges will appear when it is ready for collection.");
        // The advance line is shown only when Kind is "repair".
        if (Kind == "repair")
        {
            builder.OpenElement(1, "p");
            builder.AddContent(2, "Advance recorded: ");
            Element(builder, 3, "strong", null, Money(document.Advance));
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    private void RenderFinal(RenderTreeBuilder builder, int sequence, CustomerDocumentDto document)
    {
        builder.OpenRegion(sequence);
        Element(builder, 0, "h2", null, Kind == "repair" ? "Completed repair · parts & services" : "Purchased items");
        // The empty-state note appears above an empty table body; the table itself is still drawn.
        if (document.Lines.Count == 0)
            builder.AddMarkupContent(1, "<p>No itemised parts or services have been recorded. Contact the shop for an itemised copy.</p>");
        RenderTable(builder, 2, "Description", "Qty",
            document.Lines.Select(line => (line.Description, (object?)line.Quantity, line.UnitPrice, line.Total)));
        builder.OpenElement(3, "dl");
        builder.AddAttribute(4, "class", "totals");
        DetailRow(builder, 5, "Subtotal", Money(document.Subtotal));
        if (document.Discount != 0m)
            DetailRow(builder, 6, "Discount / adjustment", Money(document.Discount));
        if (document.Tax != 0m)
            DetailRow(builder, 7, "Tax", Money(document.Tax));
        DetailRow(builder, 8, "Total", Money(document.Total), "grand");
        // IsRefund relabels the paid and balance rows; the amounts come from the same fields
        // either way.
        DetailRow(builder, 9, document.IsRefund ? "Refunded" : "Paid / advance adjusted", Money(document.Paid));
        DetailRow(builder, 10, document.IsRefund ? "Refund remaining" : "Balance payable", Money(document.Balance), "balance");
        builder.CloseElement();
        if (document.Status == "Ready for Delivery")
            builder.AddMarkupContent(11, "<p class=\"notice\">Your device is ready. Please contact the shop to arrange collection.</p>");
        builder.CloseRegion();
    }

    /// <summary>
    /// The header row is emitted as a single markup string built from the two header arguments; the
    /// body rows are real elements.
    /// </summary>
    private static void RenderTable(RenderTreeBuilder builder, int sequence, string itemHeader, string quantityHeader,
        IEnumerable<(string Description, object? Quantity, decimal UnitPrice, decimal Total)> rows)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "table-scroll");
        builder.OpenElement(2, "table");
        builder.AddMarkupContent(3, $"<thead><tr><th>{itemHeader}</th><th>{quantityHeader}</th><th>Rate</th><th>Amount</th></tr></thead>");
        builder.OpenElement(4, "tbody");
        foreach (var row in rows)
        {
            builder.OpenElement(5, "tr");
            // Each cell carries its column name in data-label, so the label stays with the value
            // when the row is styled apart from the header.
            Cell(builder, 6, "Item", row.Description);
            Cell(builder, 7, "Quantity", row.Quantity);
            Cell(builder, 8, "Rate", Money(row.UnitPrice));
            Cell(builder, 9, "Amount", Money(row.Total));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Cell(RenderTreeBuilder builder, int sequence, string label, object? content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "data-label", label);
        builder.AddContent(2, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The optional class goes on the wrapping div, which is how the grand total and balance rows
    /// are marked.
    /// </summary>
    private static void DetailRow(RenderTreeBuilder builder, int sequence, string term, string value, string? cssClass = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (cssClass is not null)
            builder.AddAttribute(1, "class", cssClass);
        Element(builder, 2, "dt", null, term);
        Element(builder, 3, "dd", null, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A hand-written two-way checkbox binding. The binder turns the change event into a bool and
    /// passes it to setValue, and SetUpdatesAttributeName tells the renderer that "checked" is
    /// changed by the browser, so it stays in step after the event. The box is disabled while
    /// ResponseBusy is true.
    /// </summary>
    private void ConfirmCheckbox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "estimate-confirm");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "disabled", ResponseBusy);
        builder.AddAttribute(5, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(7, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A false value for disabled leaves the attribute off the button, so the same call draws both
    /// enabled and disabled buttons.
    /// </summary>
    private static void Button(RenderTreeBuilder builder, int sequence, bool disabled, EventCallback<MouseEventArgs> onClick, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "disabled", disabled);
        builder.AddAttribute(2, "onclick", onClick);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Content is added as text, not markup, so document strings are HTML-encoded; a null value
    /// renders an empty element.
    /// </summary>
    private static void Element(RenderTreeBuilder builder, int sequence, string name, string? cssClass, object? content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, name);
        if (cssClass is not null)
            builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, content);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
