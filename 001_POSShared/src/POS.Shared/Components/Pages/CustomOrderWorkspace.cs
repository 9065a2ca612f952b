/*
 * Renders a modal workspace for one custom order. Staff move it through quote, acceptance,
 * payment, design proof, production, quality check, delivery and completion. OnInitializedAsync
 * reads the current user's permissions and then calls Load, which fetches the order detail and
 * seeds every form field from it. Each tab renders from _detail and the Order summary. Each save
 * goes through Run, which blocks concurrent saves, reuses a per-action command id across retries,
 * updates the local Order summary from the server's result, reloads the detail and notifies the
 * parent through OnChanged. The _note field is shared by every notes box and is cleared after each
 * successful save.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Shared.Entities;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Guided custom-order workspace. The dialog is modal and cannot be closed while
/// saving, to avoid losing a price, payment or delivery decision by accident.
/// </summary>
public class CustomOrderWorkspace : ComponentBase
{
    /// <summary>
    /// Used only to build absolute links to the customer approval page from BaseUri.
    /// </summary>
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// Queried once in OnInitializedAsync to decide ownership and permission codes; it is not
    /// rechecked later.
    /// </summary>
    [Inject] private IClientAuthService Auth { get; set; } = default!;
    /// <summary>
    /// Produces the verified customer link in PrepareCustomerLink from the order's customer token.
    /// </summary>
    [Inject] private CustomerDocumentsApiClient CustomerDocuments { get; set; } = default!;

    /// <summary>
    /// Passed unchanged to the proof photo picker as its file-count limit.
    /// </summary>
    [Parameter] public int MaxPhotos { get; set; } = 4;
    /// <summary>
    /// Passed unchanged to the proof photo picker as its size limit for each original photo, in
    /// megabytes.
    /// </summary>
    [Parameter] public int MaxOriginalPhotoMb { get; set; } = 3;
    /// <summary>
    /// Compared case-insensitively against "customorders." plus an action name in Can. It starts
    /// empty and is replaced once the current user is known.
    /// </summary>
    private HashSet<string> _permissions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Every call passes OutletId first, so all detail reads and commands are scoped to that
    /// outlet.
    /// </summary>
    [Inject] private CustomOrdersApiClient Api { get; set; } = default!;
    /// <summary>
    /// Supplies the header, status and money figures. Run replaces it with a copy that carries the
    /// server's latest status and amounts, so the tabs reflect a save before the parent passes a
    /// new value.
    /// </summary>
    [Parameter, EditorRequired] public CustomOrderSummary Order { get; set; } = default!;
    [Parameter] public int OutletId { get; set; }
    [Parameter] public List<ProductDto> Products { get; set; } = new();
    /// <summary>
    /// Used as the opening quote price only when the loaded subtotal is zero and the order is still
    /// an Enquiry or Draft; otherwise the stored subtotal wins.
    /// </summary>
    [Parameter] public decimal? SuggestedPrice { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised after each successful command and reload, so the parent can refresh its own list of
    /// orders.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// When true, Can grants every action whatever the permission codes are.
    /// </summary>
    private bool _owner;
    /// <summary>
    /// Set for the whole of a save or link request. It disables the close button, the tabs and the
    /// fieldset around the active tab, shows the busy overlay, and makes Run and
    /// PrepareCustomerLink return at once if another call is running.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Holds one of the five tab names rendered in the nav. Any other value renders an empty
    /// fieldset.
    /// </summary>
    private string _tab = "Overview";
    private string _error = "";
    private string _note = "";
    private string _assigned = "";
    /// <summary>
    /// The payment confirmation checkbox. It must be ticked both to enable the Record payment
    /// button and to pass SavePayment's own check, and Run resets it after each successful save.
    /// </summary>
    private bool _received;
    private string _method = "Cash";
    /// <summary>
    /// Sent as the receipt type with a payment; it is either "Advance" or "Balance", taken from the
    /// select's option text.
    /// </summary>
    private string _kind = "Advance";
    private string _reference = "";
    private bool _handedOver;
    private string _partner = "";
    private string _tracking = "";
    /// <summary>
    /// Delivery window text, sent unchanged with each dispatch command; it is not validated.
    /// </summary>
    private string _window = "";
    private string _instructions = "";
    /// <summary>
    /// Numeric form values seeded by Load: quote price, advance required, delivery fee and the
    /// default payment amount. They are bound with invariant culture, so a point is always the
    /// decimal separator.
    /// </summary>
    private decimal _price, _advance, _fee, _amount;
    /// <summary>
    /// Billing product id from the select; 0 matches the "Choose billing product" option and is
    /// what Load sets when the detail has no ProductId.
    /// </summary>
    private int _product;
    /// <summary>
    /// Proof attachments collected by the photo picker, which receives this same list instance. It
    /// is copied into the request on Submit and cleared after any successful save.
    /// </summary>
    private readonly List<CustomOrderAttachmentInput> _proof = new();
    /// <summary>
    /// Maps an action key such as "payment" or "stage:Ready" to the command id used for it. The id
    /// stays in place until that action succeeds, so a retry after a failure or timeout sends the
    /// same id again.
    /// </summary>
    private readonly Dictionary<string, Guid> _commands = new();
    private CustomOrderDetail? _detail;
    /// <summary>
    /// Filled by PrepareCustomerLink; the link field and the open button appear only when it is
    /// non-empty.
    /// </summary>
    private string CustomerLink = "";

    /// <summary>
    /// Builds the dialog by hand with RenderTreeBuilder. Sequence numbers are fixed per call site,
    /// so elements emitted inside loops or conditional branches reuse the same numbers and the diff
    /// can match them from one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The backdrop sits outside the aside element and covers the page behind the dialog.
        builder.AddMarkupContent(0, "<div class=\"workspace-backdrop\"></div>\r\n");
        builder.OpenElement(1, "aside");
        builder.AddAttribute(2, "class", "order-workspace");
        builder.AddAttribute(3, "role", "dialog");
        builder.AddAttribute(4, "aria-modal", "true");
        builder.AddAttribute(5, "aria-label", "Process custom order");

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "workspace-header");
        builder.OpenElement(10, "div");
        builder.AddMarkupContent(12, "<small>GALDANO · ORDER WORKSPACE</small>");
        builder.OpenElement(13, "h2");
        builder.AddContent(15, Order.OrderNumber);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddContent(18, Order.CustomerName);
        builder.AddMarkupContent(19, " · ");
        builder.AddContent(20, Order.Mobile);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "disabled", _busy);
        // The close button calls the parent's OnClose directly and is disabled while _busy, so the
        // dialog cannot be dismissed in the middle of a save.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddAttribute(24, "aria-label", "Close order");
        builder.AddMarkupContent(26, "✕");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(27, "\r\n    ");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "workspace-content");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "order-context");
        builder.OpenElement(34, "span");
        builder.AddContent(36, Order.Status);
        builder.CloseElement();
        builder.OpenElement(37, "span");
        // The promise time is stored in UTC and shown in the local time zone of the device running
        // the component.
        builder.AddContent(39, Order.PromiseAtUtc.ToLocalTime().ToString("dd MMM yyyy · h:mm tt"));
        builder.CloseElement();
        builder.OpenElement(40, "span");
        // Any fulfilment type other than "HomeDelivery" is labelled as store pickup.
        builder.AddContent(42, Order.FulfilmentType == "HomeDelivery" ? "Home delivery" : "Store pickup");
        builder.CloseElement();
        builder.CloseElement();

        // The error banner shows whatever the last load, link or command left in _error. Run
        // clears it at the start of each new save.
        if (_error.Length > 0)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "action-error");
            builder.AddAttribute(45, "role", "alert");
            builder.AddContent(47, _error);
            builder.CloseElement();
        }

        // _detail is null both while the first load runs and after a failed load. The retry button
        // simply calls Load again, and the error banner above explains the failure.
        if (_detail is null)
        {
            builder.AddMarkupContent(48, "<p>Loading order workspace…</p>");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "onclick", Click(Load));
            builder.AddContent(52, "Retry loading");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(53, "nav");
            builder.AddAttribute(54, "class", "workspace-tabs");
            builder.AddAttribute(55, "aria-label", "Order sections");
            // The tab buttons only change _tab; switching tabs keeps all entered form values
            // because they live in fields, not in the rendered markup.
            foreach (var tab in new[] { "Overview", "Quote", "Payments", "Design", "Handover" })
            {
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", _tab == tab ? "active" : "");
                builder.AddAttribute(59, "disabled", _busy);
                builder.AddAttribute(60, "onclick", Click(() => _tab = tab));
                builder.AddContent(62, tab);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n            ");

            // A disabled fieldset disables every form control inside the active tab at once, so no
            // tab has to check _busy control by control.
            builder.OpenElement(64, "fieldset");
            builder.AddAttribute(65, "disabled", _busy);
            if (_tab == "Overview") RenderOverview(builder);
            else if (_tab == "Quote") RenderQuote(builder);
            else if (_tab == "Payments") RenderPayments(builder);
            else if (_tab == "Design") RenderDesign(builder);
            else if (_tab == "Handover") RenderHandover(builder);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The sequence number jumps past the range used by the tab render methods, so these
        // numbers never collide with theirs.
        builder.AddMarkupContent(516, "\r\n    ");

        builder.OpenElement(517, "footer");
        builder.OpenElement(519, "a");
        builder.AddAttribute(520, "href", "tel:" + Order.Mobile);
        builder.AddContent(522, "Call customer");
        builder.CloseElement();
        builder.OpenElement(523, "span");
        // The footer text switches to a warning while a save is in flight.
        builder.AddContent(525, _busy ? "Saving… Do not close this order." : "Changes are recorded in this outlet’s order history.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(526, "\r\n\r\n");

        // The overlay component is always present in the tree; only its Visible parameter follows
        // _busy.
        builder.OpenComponent<CustomOrderBusy>(527);
        builder.AddComponentParameter(528, "Visible", _busy);
        builder.CloseComponent();
    }

    /// <summary>
    /// Summarises the order and offers the next step for its current status. Each status branch
    /// either switches tabs or calls Stage. Production and quality-check steps appear only with the
    /// "production" permission, acceptance only with "quote".
    /// </summary>
    private void RenderOverview(RenderTreeBuilder builder)
    {
        // Callers reach this only when _detail is loaded, which the null-forgiving operator relies
        // on.
        var detail = _detail!;

        builder.OpenElement(67, "section");
        builder.OpenElement(69, "h3");
        builder.AddContent(71, Order.DesignTitle);
        builder.CloseElement();
        builder.OpenElement(72, "p");
        builder.AddContent(74, Order.Flavour);
        builder.AddMarkupContent(75, " · ");
        // Weight is shown with at most two decimals and no trailing zeros; for example, 1.50
        // renders as "1.5".
        builder.AddContent(76, Order.WeightKg.ToString("0.##"));
        builder.AddMarkupContent(77, " kg · ");
        builder.AddContent(78, detail.Occasion);
        builder.CloseElement();
        builder.OpenElement(79, "p");
        builder.AddContent(81, "Cake message: ");
        builder.AddContent(82, Order.CakeMessage);
        builder.CloseElement();
        builder.OpenElement(83, "p");
        builder.AddContent(85, detail.Instructions);
        builder.CloseElement();
        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "money-grid");
        builder.OpenElement(89, "div");
        builder.AddMarkupContent(91, "<small>Quoted total</small>");
        builder.OpenElement(92, "b");
        builder.AddContent(94, Money(Order.TotalAmount));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(95, "div");
        builder.AddMarkupContent(97, "<small>Received</small>");
        builder.OpenElement(98, "b");
        builder.AddContent(100, Money(Order.PaidAmount));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(101, "div");
        builder.AddMarkupContent(103, "<small>Balance</small>");
        builder.OpenElement(104, "b");
        builder.AddContent(106, Money(Order.BalanceAmount));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(107, "\r\n                ");

        builder.OpenElement(108, "section");
        builder.AddAttribute(109, "class", "next-action");
        builder.AddMarkupContent(111, "<h3>Next action</h3>");
        // Draft and enquiry orders have no direct stage button here; the only path forward is
        // through the Quote tab.
        if (Order.Status is "Draft" or "Enquiry")
        {
            builder.AddMarkupContent(112, "<p>Review the request and agree on a price before confirming production.</p>");
            builder.OpenElement(113, "button");
            builder.AddAttribute(114, "onclick", Click(() => _tab = "Quote"));
            builder.AddMarkupContent(116, "Prepare quote →");
            builder.CloseElement();
        }
        else if (Order.Status == "Quoted")
        {
            builder.AddMarkupContent(117, "<p>Share the quote with the customer. Record their acceptance below, or use the private customer page.</p>");
            // Recording acceptance needs a note; Stage refuses "Confirmed" while _note is blank
            // and sends the note through AcceptAsync.
            if (Can("quote"))
            {
                builder.OpenElement(118, "label");
                builder.AddContent(120, "Acceptance evidence");
                builder.OpenElement(121, "textarea");
                builder.AddAttribute(122, "placeholder", "e.g. Customer accepted by phone on…");
                builder.AddAttribute(123, "value", BindConverter.FormatValue(_note));
                // This textarea writes the shared _note field, so text typed here also appears in
                // the Quote and Design notes boxes until a save clears it.
                builder.AddAttribute(124, "onchange", BindText(v => _note = v, _note));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(126, "button");
                builder.AddAttribute(127, "onclick", Click(() => Stage("Confirmed")));
                builder.AddContent(129, "Record customer acceptance");
                builder.CloseElement();
            }
        }
        else if (Order.Status is "Confirmed" or "ProofApproval")
        {
            builder.OpenElement(130, "p");
            builder.AddContent(132, "Advance required: ");
            builder.AddContent(133, Money(detail.AdvanceRequired));
            builder.AddContent(134, ". Design: ");
            builder.AddContent(135, detail.ProofStatus);
            builder.AddContent(136, ".");
            builder.CloseElement();
            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "onclick", Click(() => _tab = "Payments"));
            builder.AddContent(140, "Record advance");
            builder.CloseElement();
            builder.OpenElement(141, "button");
            builder.AddAttribute(142, "onclick", Click(() => _tab = "Design"));
            builder.AddContent(144, "Manage design");
            builder.CloseElement();
            if (Can("production"))
            {
                builder.OpenElement(145, "button");
                // Starting production sends no required note; Stage supplies "Staff action:
                // Production" when _note is blank.
                builder.AddAttribute(146, "onclick", Click(() => Stage("Production")));
                builder.AddContent(148, "Start production");
                builder.CloseElement();
            }
        }
        else if (Order.Status == "Production" && Can("production"))
        {
            builder.OpenElement(149, "button");
            builder.AddAttribute(150, "onclick", Click(() => Stage("QualityCheck")));
            builder.AddContent(152, "Send to quality check");
            builder.CloseElement();
        }
        else if (Order.Status == "QualityCheck" && Can("production"))
        {
            builder.OpenElement(153, "label");
            builder.AddContent(155, "Quality check notes");
            builder.OpenElement(156, "textarea");
            builder.AddAttribute(157, "placeholder", "Confirm message, design, finish and packaging");
            builder.AddAttribute(158, "value", BindConverter.FormatValue(_note));
            builder.AddAttribute(159, "onchange", BindText(v => _note = v, _note));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(161, "button");
            builder.AddAttribute(162, "onclick", Click(() => Stage("Ready")));
            builder.AddContent(164, "Mark ready for handover");
            builder.CloseElement();
            builder.OpenElement(165, "button");
            builder.AddAttribute(166, "onclick", Click(() => Stage("Production")));
            builder.AddContent(168, "Return for rework");
            builder.CloseElement();
        }
        else if (Order.Status is "Ready" or "OutForDelivery" or "DeliveryException")
        {
            builder.OpenElement(169, "button");
            builder.AddAttribute(170, "onclick", Click(() => _tab = "Handover"));
            builder.AddMarkupContent(172, "Manage handover →");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(173, "p");
            builder.AddContent(175, "This order is ");
            // Any status not matched above, such as completed or cancelled, falls through to here
            // along with the invoice number.
            builder.AddContent(176, Order.Status.ToLowerInvariant());
            builder.AddContent(177, ". Invoice: ");
            builder.AddContent(178, detail.InvoiceNumber);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(179, "\r\n                ");

        builder.OpenElement(180, "section");
        builder.AddMarkupContent(182, "<h3>Order timeline</h3>");
        // Enumerable.Reverse yields the timeline in the reverse of its stored order without
        // changing detail.Timeline itself.
        foreach (var item in Enumerable.Reverse<CustomOrderTimelineItem>(detail.Timeline))
        {
            builder.OpenElement(183, "article");
            builder.AddAttribute(184, "class", "timeline-item");
            builder.OpenElement(186, "b");
            builder.AddContent(188, item.Status);
            builder.CloseElement();
            builder.OpenElement(189, "p");
            builder.AddContent(191, item.Note);
            builder.CloseElement();
            builder.OpenElement(192, "small");
            builder.AddContent(194, item.Actor);
            builder.AddMarkupContent(195, " · ");
            builder.AddContent(196, item.AtUtc.ToLocalTime().ToString("dd MMM, h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Edits the quote and offers the customer approval links. The edit form appears only with the
    /// "quote" permission, for Draft, Enquiry or Quoted orders, and only while nothing has been
    /// paid. The link controls render in every case.
    /// </summary>
    private void RenderQuote(RenderTreeBuilder builder)
    {
        builder.OpenElement(197, "section");
        builder.AddMarkupContent(199, "<h3>Prepare the quote</h3>");
        builder.AddMarkupContent(200, "<p>Price excludes product tax. Delivery is an additional inclusive charge. The billing product controls tax and final stock posting.</p>");
        // The "is" pattern covers all three statuses, and both && conditions must also hold; for
        // example, a Quoted order with ₹1 already paid shows the read-only message instead of the
        // form.
        if (Can("quote") && Order.Status is "Draft" or "Enquiry" or "Quoted" && Order.PaidAmount == 0)
        {
            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "form-grid");

            builder.OpenElement(204, "label");
            builder.AddContent(206, "Order price");
            builder.OpenElement(207, "input");
            builder.AddAttribute(208, "type", "number");
            builder.AddAttribute(209, "min", "0.01");
            builder.AddAttribute(210, "step", "0.01");
            // Values come from _price as seeded by Load, so the first render already shows the
            // suggested or stored price.
            builder.AddAttribute(211, "value", BindConverter.FormatValue(_price, CultureInfo.InvariantCulture));
            builder.AddAttribute(212, "onchange", BindNumber(v => _price = v, _price));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(214, "label");
            builder.AddContent(216, "Advance required");
            builder.OpenElement(217, "input");
            builder.AddAttribute(218, "type", "number");
            builder.AddAttribute(219, "min", "0");
            builder.AddAttribute(220, "step", "0.01");
            builder.AddAttribute(221, "value", BindConverter.FormatValue(_advance, CultureInfo.InvariantCulture));
            builder.AddAttribute(222, "onchange", BindNumber(v => _advance = v, _advance));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(224, "label");
            builder.AddContent(226, "Billing product");
            builder.OpenElement(227, "select");
            // The select is bound to an int, so the chosen option's Id converts back to the
            // product id and the placeholder option converts to 0.
            builder.AddAttribute(228, "value", BindConverter.FormatValue(_product));
            builder.AddAttribute(229, "onchange", BindInt(v => _product = v, _product));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(231, "option");
            builder.AddAttribute(232, "value", "0");
            builder.AddContent(234, "Choose billing product");
            builder.CloseElement();
            foreach (var product in Products)
            {
                builder.OpenElement(235, "option");
                builder.AddAttribute(236, "value", product.Id);
                builder.AddContent(238, product.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(239, "label");
            builder.AddContent(241, "Assigned cake artist");
            builder.OpenElement(242, "input");
            builder.AddAttribute(243, "placeholder", "Staff name");
            builder.AddAttribute(244, "value", BindConverter.FormatValue(_assigned));
            builder.AddAttribute(245, "onchange", BindText(v => _assigned = v, _assigned));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The delivery charge input appears only for home delivery. For other orders SaveQuote
            // still sends the _fee loaded from the detail.
            if (Order.FulfilmentType == "HomeDelivery")
            {
                builder.OpenElement(247, "label");
                builder.AddContent(249, "Delivery charge");
                builder.OpenElement(250, "input");
                builder.AddAttribute(251, "type", "number");
                builder.AddAttribute(252, "min", "0");
                builder.AddAttribute(253, "step", "0.01");
                builder.AddAttribute(254, "value", BindConverter.FormatValue(_fee, CultureInfo.InvariantCulture));
                builder.AddAttribute(255, "onchange", BindNumber(v => _fee = v, _fee));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(257, "\r\n                    ");

            builder.OpenElement(258, "label");
            builder.AddContent(260, "Quote notes");
            builder.OpenElement(261, "textarea");
            builder.AddAttribute(262, "placeholder", "Design details and agreed inclusions");
            builder.AddAttribute(263, "value", BindConverter.FormatValue(_note));
            builder.AddAttribute(264, "onchange", BindText(v => _note = v, _note));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(266, "button");
            // SaveQuote sends the detail's UpdatedAtUtc along with the form values, so the request
            // carries the version of the order this form was loaded from.
            builder.AddAttribute(267, "onclick", Click(SaveQuote));
            builder.AddContent(269, "Save quote");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(270, "<p>Quote editing is available to authorised staff before acceptance or payment.</p>");
        }

        builder.OpenElement(271, "button");
        builder.AddAttribute(272, "disabled", _busy);
        // Requests a verified link from the server, unlike the plain approval page link below,
        // which is built locally from the token.
        builder.AddAttribute(273, "onclick", Click(PrepareCustomerLink));
        builder.AddContent(275, "Prepare customer SMS link");
        builder.CloseElement();
        builder.AddMarkupContent(276, "\r\n                ");
        builder.OpenElement(277, "a");
        // Built from the app's base URI and the order's customer token; _detail is non-null
        // whenever this tab renders.
        builder.AddAttribute(278, "href", $"{Navigation.BaseUri}custom-order/{_detail?.CustomerToken}");
        builder.AddAttribute(279, "target", "_blank");
        builder.AddAttribute(280, "rel", "noopener");
        builder.AddMarkupContent(282, "Existing private approval page ↗");
        builder.CloseElement();
        // The read-only input lets staff copy the link, for example to send by SMS themselves.
        if (CustomerLink.Length > 0)
        {
            builder.OpenElement(283, "label");
            builder.AddContent(285, "Verified customer link");
            builder.OpenElement(286, "input");
            builder.AddAttribute(287, "readonly");
            builder.AddAttribute(288, "value", CustomerLink);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(290, "a");
            builder.AddAttribute(291, "href", CustomerLink);
            builder.AddAttribute(292, "target", "_blank");
            builder.AddAttribute(293, "rel", "noopener");
            builder.AddMarkupContent(295, "Open customer page ↗");
            builder.CloseElement();
        }
        builder.AddMarkupContent(296, "<p class=\"hint\">The order must reach Cloud first. The customer verifies their mobile before viewing details. Automatic SMS depends on the client's service, outlet and subscription settings.</p>");
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the outstanding balance and required advance, the payment form when a payment is
    /// allowed, and the list of recorded receipts.
    /// </summary>
    private void RenderPayments(RenderTreeBuilder builder)
    {
        var detail = _detail!;

        builder.OpenElement(297, "section");
        builder.AddMarkupContent(299, "<h3>Payments & receipts</h3>");
        builder.OpenElement(300, "p");
        builder.AddContent(302, "Outstanding: ");
        builder.OpenElement(303, "b");
        builder.AddContent(305, Money(Order.BalanceAmount));
        builder.CloseElement();
        builder.AddMarkupContent(306, " · Required advance: ");
        builder.AddContent(307, Money(detail.AdvanceRequired));
        builder.CloseElement();

        // Payments need the "payment" permission, a positive balance and an order that is neither
        // cancelled nor completed.
        if (Can("payment") && Order.BalanceAmount > 0 && Order.Status is not ("Cancelled" or "Completed"))
        {
            builder.OpenElement(308, "div");
            builder.AddAttribute(309, "class", "form-grid");

            builder.OpenElement(311, "label");
            builder.AddContent(313, "Amount received");
            builder.OpenElement(314, "input");
            builder.AddAttribute(315, "type", "number");
            builder.AddAttribute(316, "min", "0.01");
            builder.AddAttribute(317, "step", "0.01");
            builder.AddAttribute(318, "value", BindConverter.FormatValue(_amount, CultureInfo.InvariantCulture));
            builder.AddAttribute(319, "onchange", BindNumber(v => _amount = v, _amount));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(321, "label");
            builder.AddContent(323, "Method");
            builder.OpenElement(324, "select");
            builder.AddAttribute(325, "value", BindConverter.FormatValue(_method));
            builder.AddAttribute(326, "onchange", BindText(v => _method = v, _method));
            builder.SetUpdatesAttributeName("value");
            // The option elements have no value attribute, so each one's value is its text and
            // _method receives "Cash", "UPI" or "Card" as written.
            builder.OpenElement(328, "option");
            builder.AddContent(330, "Cash");
            builder.CloseElement();
            builder.OpenElement(331, "option");
            builder.AddContent(333, "UPI");
            builder.CloseElement();
            builder.OpenElement(334, "option");
            builder.AddContent(336, "Card");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(337, "label");
            builder.AddContent(339, "Receipt type");
            builder.OpenElement(340, "select");
            builder.AddAttribute(341, "value", BindConverter.FormatValue(_kind));
            builder.AddAttribute(342, "onchange", BindText(v => _kind = v, _kind));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(344, "option");
            builder.AddContent(346, "Advance");
            builder.CloseElement();
            builder.OpenElement(347, "option");
            builder.AddContent(349, "Balance");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(350, "label");
            builder.AddContent(352, "Transaction reference");
            builder.OpenElement(353, "input");
            // Only the placeholder says the reference is required. SavePayment enforces it for
            // every method other than "Cash".
            builder.AddAttribute(354, "placeholder", "Required for UPI / card");
            builder.AddAttribute(355, "value", BindConverter.FormatValue(_reference));
            builder.AddAttribute(356, "onchange", BindText(v => _reference = v, _reference));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(358, "label");
            builder.AddAttribute(359, "class", "check");
            builder.OpenElement(361, "input");
            builder.AddAttribute(362, "type", "checkbox");
            builder.AddAttribute(363, "checked", BindConverter.FormatValue(_received));
            builder.AddAttribute(364, "onchange", BindCheck(v => _received = v, _received));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(366, "I have verified receipt of this payment.");
            builder.CloseElement();

            builder.OpenElement(367, "button");
            // The button stays disabled until the checkbox is ticked, and Run resets the checkbox
            // after each successful save.
            builder.AddAttribute(368, "disabled", !_received);
            builder.AddAttribute(369, "onclick", Click(SavePayment));
            builder.AddContent(371, "Record payment");
            builder.CloseElement();
        }

        // A null Payments collection is treated as an empty list.
        foreach (var receipt in detail.Payments ?? Array.Empty<CustomOrderReceipt>())
        {
            builder.OpenElement(372, "article");
            builder.AddAttribute(373, "class", "timeline-item");
            builder.OpenElement(375, "b");
            builder.AddContent(377, Money(receipt.Amount));
            builder.AddMarkupContent(378, " · ");
            builder.AddContent(379, receipt.Method);
            builder.CloseElement();
            builder.OpenElement(380, "p");
            builder.AddContent(382, receipt.Reference);
            builder.CloseElement();
            builder.OpenElement(383, "small");
            builder.AddContent(385, receipt.AtUtc.ToLocalTime().ToString("dd MMM yyyy, h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows stored reference and proof photos, and lets production staff submit a new proof or
    /// record the customer's design approval. The proof controls appear only for Confirmed or
    /// ProofApproval orders.
    /// </summary>
    private void RenderDesign(RenderTreeBuilder builder)
    {
        var detail = _detail!;

        builder.OpenElement(386, "section");
        builder.AddMarkupContent(388, "<h3>Reference photos & design proofs</h3>");
        builder.OpenElement(389, "p");
        builder.AddContent(391, "Design approval: ");
        builder.AddContent(392, detail.ProofStatus);
        builder.CloseElement();

        builder.OpenElement(393, "div");
        builder.AddAttribute(394, "class", "photo-grid");
        foreach (var photo in detail.Photos ?? Array.Empty<CustomOrderPhoto>())
        {
            builder.OpenElement(396, "figure");
            builder.OpenElement(398, "img");
            // Each photo is embedded as a data URI built from its stored content type and base64
            // body, so no separate image request is made.
            builder.AddAttribute(399, "src", "data:" + photo.ContentType + ";base64," + photo.ContentBase64);
            builder.AddAttribute(400, "alt", photo.FileName);
            builder.CloseElement();
            builder.OpenElement(402, "figcaption");
            builder.AddContent(404, photo.Kind);
            builder.AddMarkupContent(405, " · ");
            builder.AddContent(406, photo.FileName);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Needs the "production" permission; the "is" pattern accepts either status.
        if (Can("production") && Order.Status is "Confirmed" or "ProofApproval")
        {
            builder.OpenElement(407, "label");
            builder.AddContent(409, "Design / approval notes");
            builder.OpenElement(410, "textarea");
            builder.AddAttribute(411, "placeholder", "Describe the proof, or record who approved it and how");
            builder.AddAttribute(412, "value", BindConverter.FormatValue(_note));
            builder.AddAttribute(413, "onchange", BindText(v => _note = v, _note));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<CustomOrderPhotoPicker>(415);
            // The picker adds files to the shared _proof list and raises Changed, which re-renders
            // this component so the selected count and the Submit button's state update.
            builder.AddComponentParameter(416, "Changed", EventCallback.Factory.Create(this, StateHasChanged));
            builder.AddComponentParameter(417, "Files", _proof);
            builder.AddComponentParameter(418, "MaxFiles", MaxPhotos);
            builder.AddComponentParameter(419, "MaxOriginalMb", MaxOriginalPhotoMb);
            builder.AddComponentParameter(420, "Kind", "Proof");
            builder.CloseComponent();

            builder.OpenElement(421, "small");
            builder.AddContent(423, _proof.Count);
            builder.AddMarkupContent(424, " selected · resized and compressed before storage");
            builder.CloseElement();

            builder.OpenElement(425, "div");
            builder.AddAttribute(426, "class", "actions");
            builder.OpenElement(428, "button");
            // Submitting needs at least one file. Approval can be recorded without files because
            // SaveProof sends an empty attachment array for "Approve".
            builder.AddAttribute(429, "disabled", _proof.Count == 0);
            builder.AddAttribute(430, "onclick", Click(() => SaveProof("Submit")));
            builder.AddContent(432, "Submit design proof");
            builder.CloseElement();
            builder.OpenElement(433, "button");
            builder.AddAttribute(434, "onclick", Click(() => SaveProof("Approve")));
            builder.AddContent(436, "Record customer design approval");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(437, "<p class=\"hint\">Share the proof with the customer before recording approval. Approval evidence is kept in the timeline.</p>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows recipient and address details, dispatch controls for home delivery, and final handover
    /// with invoice creation. Each block has its own permission and status condition, so staff may
    /// see none, one or both.
    /// </summary>
    private void RenderHandover(RenderTreeBuilder builder)
    {
        var detail = _detail!;

        builder.OpenElement(438, "section");
        builder.OpenElement(440, "h3");
        builder.AddContent(442, Order.FulfilmentType == "HomeDelivery" ? "Delivery & dispatch" : "Store collection");
        builder.CloseElement();
        builder.OpenElement(443, "p");
        builder.AddContent(445, detail.DeliveryRecipient);
        builder.AddMarkupContent(446, " · ");
        builder.AddContent(447, detail.DeliveryMobile);
        builder.CloseElement();
        builder.OpenElement(448, "p");
        builder.AddContent(450, detail.DeliveryAddress);
        builder.CloseElement();

        // Dispatch controls need home delivery, the "delivery" permission and one of the three
        // delivery-stage statuses.
        if (Order.FulfilmentType == "HomeDelivery" && Can("delivery")
            && Order.Status is "Ready" or "OutForDelivery" or "DeliveryException")
        {
            builder.OpenElement(451, "div");
            builder.AddAttribute(452, "class", "form-grid");

            builder.OpenElement(454, "label");
            builder.AddContent(456, "Rider / delivery partner");
            builder.OpenElement(457, "input");
            builder.AddAttribute(458, "value", BindConverter.FormatValue(_partner));
            builder.AddAttribute(459, "onchange", BindText(v => _partner = v, _partner));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(461, "label");
            builder.AddContent(463, "Tracking / handover reference");
            builder.OpenElement(464, "input");
            builder.AddAttribute(465, "value", BindConverter.FormatValue(_tracking));
            builder.AddAttribute(466, "onchange", BindText(v => _tracking = v, _tracking));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(468, "label");
            builder.AddContent(470, "Delivery window");
            builder.OpenElement(471, "input");
            builder.AddAttribute(472, "value", BindConverter.FormatValue(_window));
            builder.AddAttribute(473, "onchange", BindText(v => _window = v, _window));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(475, "label");
            builder.AddContent(477, "Delivery instructions");
            builder.OpenElement(478, "textarea");
            builder.AddAttribute(479, "value", BindConverter.FormatValue(_instructions));
            builder.AddAttribute(480, "onchange", BindText(v => _instructions = v, _instructions));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(482, "div");
            builder.AddAttribute(483, "class", "actions");
            // Ready and DeliveryException orders can be sent out; an order already out for
            // delivery can only be marked as having a delivery problem.
            if (Order.Status is "Ready" or "DeliveryException")
            {
                builder.OpenElement(485, "button");
                builder.AddAttribute(486, "onclick", Click(() => Dispatch("OutForDelivery")));
                builder.AddContent(488, "Dispatch for delivery");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(489, "button");
                builder.AddAttribute(490, "onclick", Click(() => Dispatch("DeliveryException")));
                builder.AddContent(492, "Report delivery issue");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Completion is offered for Ready or OutForDelivery orders, whether picked up or
        // delivered, to staff with the "payment" permission.
        if (Can("payment") && Order.Status is "Ready" or "OutForDelivery")
        {
            builder.OpenElement(493, "p");
            builder.AddContent(495, "Balance to collect: ");
            builder.AddContent(496, Money(Order.BalanceAmount));
            builder.CloseElement();

            builder.OpenElement(497, "label");
            builder.AddAttribute(498, "class", "check");
            builder.OpenElement(500, "input");
            builder.AddAttribute(501, "type", "checkbox");
            builder.AddAttribute(502, "checked", BindConverter.FormatValue(_handedOver));
            builder.AddAttribute(503, "onchange", BindCheck(v => _handedOver = v, _handedOver));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(505, "Customer has received the order.");
            builder.CloseElement();

            builder.OpenElement(506, "button");
            // The button stays disabled until the handover box is ticked and the balance is zero;
            // for example, a ₹200 balance keeps it disabled even when the box is ticked.
            builder.AddAttribute(507, "disabled", !_handedOver || Order.BalanceAmount > 0);
            builder.AddAttribute(508, "onclick", Click(Complete));
            builder.AddMarkupContent(510, "Create final invoice & complete handover");
            builder.CloseElement();
            builder.AddMarkupContent(511, "<p class=\"hint\">Full payment and a valid billing product are required. This posts the final invoice and stock effects.</p>");
        }

        builder.OpenElement(512, "p");
        builder.AddContent(514, "Invoice: ");
        // A null or empty invoice number shows "Not yet issued".
        builder.AddContent(515, string.IsNullOrEmpty(detail.InvoiceNumber) ? "Not yet issued" : detail.InvoiceNumber);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a synchronous handler so the component re-renders after the click.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action action)
        => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// For async handlers, Blazor re-renders when the handler first yields and again when it
    /// finishes, which is how the busy overlay appears during a save without an explicit
    /// StateHasChanged.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Func<Task> action)
        => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    private EventCallback<ChangeEventArgs> BindText(Action<string> setter, string value)
        => EventCallback.Factory.CreateBinder(this, setter, value);

    /// <summary>
    /// Numbers parse with invariant culture to match how the number inputs are formatted, so
    /// "12.50" reads as 12.5 whatever the device's culture is.
    /// </summary>
    private EventCallback<ChangeEventArgs> BindNumber(Action<decimal> setter, decimal value)
        => EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture);

    private EventCallback<ChangeEventArgs> BindInt(Action<int> setter, int value)
        => EventCallback.Factory.CreateBinder(this, setter, value);

    private EventCallback<ChangeEventArgs> BindCheck(Action<bool> setter, bool value)
        => EventCallback.Factory.CreateBinder(this, setter, value);

    /// <summary>
    /// An owner passes every check. Otherwise the action is prefixed with "customorders."; for
    /// example, Can("payment") looks for "customorders.payment" in any letter case.
    /// </summary>
    private bool Can(string action)
        => _owner || _permissions.Contains("customorders." + action);

    /// <summary>
    /// Fetches a verified customer link. The early return stops a second request, or one made
    /// before the detail has loaded.
    /// </summary>
    private async Task PrepareCustomerLink()
    {
        if (_busy || _detail is null) return;

        _busy = true;
        try
        {
            var response = await CustomerDocuments.OrderLinkAsync(_detail.CustomerToken);
            // A missing link becomes an empty string, which hides the link controls, and a missing
            // error message clears the banner.
            CustomerLink = response.Data ?? "";
            _error = response.ErrorMessage ?? "";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Formats with the current culture's N2 pattern after a rupee sign; for example, 1234.5
    /// becomes "₹1,234.50" under an English culture.
    /// </summary>
    private static string Money(decimal amount) => $"₹{amount:N2}";

    /// <summary>
    /// The user must be known before the first real render, because Can is read throughout the
    /// tabs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var user = await Auth.GetCurrentUserAsync();
        // A null user is neither owner nor super admin and gets an empty permission set.
        _owner = user?.RoleCode == "OWNER" || user?.UserType == "SuperAdmin";
        _permissions = new HashSet<string>(user?.PermissionCodes ?? new(), StringComparer.OrdinalIgnoreCase);
        await Load();
    }

    /// <summary>
    /// Fetches the order detail and reseeds every form field from it, replacing anything typed but
    /// not saved. On failure it keeps the previous _detail, so after a successful save a failed
    /// reload leaves the older detail on screen.
    /// </summary>
    private async Task Load()
    {
        var response = await Api.DetailsAsync(OutletId, Order.Id);
        if (!response.IsSuccess)
        {
            _error = response.ErrorMessage ?? "Could not load order.";
            return;
        }

        _detail = response.Data;
        // For example, an Enquiry with a zero subtotal and a suggested price of 1500 starts the
        // form at 1500; a Confirmed order with a zero subtotal starts at 0.
        _price = _detail.Subtotal == 0 && Order.Status is "Enquiry" or "Draft"
            ? SuggestedPrice ?? 0 : _detail.Subtotal;
        _advance = _detail.AdvanceRequired;
        _fee = _detail.DeliveryFee;
        _product = _detail.ProductId ?? 0;
        _assigned = _detail.AssignedTo;
        _partner = _detail.DeliveryPartner;
        _tracking = _detail.TrackingReference;
        _window = _detail.DeliveryWindow;
        _instructions = _detail.Instructions;
        // Proposes the unpaid part of the advance, capped at the balance. With an advance of 500,
        // ₹200 paid and ₹1300 outstanding it proposes 300; with ₹600 paid it proposes 0, and with
        // only ₹100 outstanding it proposes 100.
        _amount = Math.Min(Order.BalanceAmount, Math.Max(0, _advance - Order.PaidAmount));
    }

    /// <summary>
    /// Shared command runner used by every save. It takes a key for the action and a function that
    /// sends the request with a command id.
    /// </summary>
    private async Task Run(string key, Func<Guid, Task<ApiResult<CustomOrder>>> send)
    {
        if (_busy) return;
        _busy = true;
        _error = "";
        try
        {
            // The id is created on the first attempt and reused on each retry until the action
            // succeeds.
            if (!_commands.TryGetValue(key, out var id))
                _commands[key] = id = Guid.NewGuid();
            var result = await send(id);
            if (!result.IsSuccess)
            {
                // A failed result keeps the command id, so the next try of the same action sends
                // the identical id.
                _error = result.ErrorMessage ?? "Unable to save. Retry the same action safely.";
                return;
            }
            var updated = result.Data!;
            // CustomOrderSummary supports a with copy. The balance is recomputed as total minus
            // paid; for example, a total of 2000 with 1500 paid gives 500.
            Order = Order with
            {
                Status = updated.Status,
                TotalAmount = updated.TotalAmount,
                PaidAmount = updated.PaidAmount,
                BalanceAmount = updated.TotalAmount - updated.PaidAmount,
                ProofStatus = updated.ProofStatus
            };
            // The one-shot inputs are reset so a confirmation tick or a note cannot carry over
            // into the next action.
            _received = false; _handedOver = false; _proof.Clear();
            _note = "";
            await Load();
            await OnChanged.InvokeAsync();
            // The key is removed only after the reload and the parent notification have finished,
            // so an exception in either sends the next attempt with the same id again.
            _commands.Remove(key);
        }
        catch (Exception)
        {
            // An exception means the outcome is unknown, so the key and its command id are kept
            // for the retry.
            _error = "The save could not be confirmed. Retry the unchanged action; do not record the payment again elsewhere.";
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// The request is built with Guid.Empty, and the with expression then sets CommandId to the id
    /// Run supplies. The note sent is the shared _note field.
    /// </summary>
    private Task SaveQuote() => Run("quote", id => Api.QuoteAsync(OutletId,
        new CustomOrderQuoteRequest(Guid.Empty, Order.Id, _detail!.UpdatedAtUtc, _price, _advance, _fee,
            _product, _assigned, _note) with { CommandId = id }));

    /// <summary>
    /// Moves the order to the given status. "Confirmed" uses AcceptAsync and every other status
    /// uses TransitionAsync. Each target status has its own command key, so two different stage
    /// actions never share an id.
    /// </summary>
    private Task Stage(string status)
    {
        // Acceptance and readiness both need evidence in _note; the check returns a completed task
        // without calling Run, so _busy is never set.
        if (status is "Confirmed" or "Ready" && string.IsNullOrWhiteSpace(_note))
        {
            _error = "Add acceptance or quality-check notes first.";
            return Task.CompletedTask;
        }
        // Other stages fall back to a generated note; for example, "QualityCheck" with no notes
        // sends "Staff action: QualityCheck".
        var note = string.IsNullOrWhiteSpace(_note) ? "Staff action: " + status : _note;
        return Run($"stage:{status}", id => status == "Confirmed"
            ? Api.AcceptAsync(OutletId, new(id, Order.Id, status, note))
            : Api.TransitionAsync(OutletId, new(id, Order.Id, status, note)));
    }

    private Task SavePayment()
    {
        // For example, with a ₹1000 balance, an entry of 1200 is rejected, and a UPI payment with
        // a blank reference is rejected, while a cash payment with no reference is allowed.
        if (!_received || _amount <= 0 || _amount > Order.BalanceAmount ||
            (_method != "Cash" && string.IsNullOrWhiteSpace(_reference)))
        {
            _error = "Verify the amount and add the payment reference.";
            return Task.CompletedTask;
        }
        return Run("payment", id => Api.PaymentAsync(OutletId,
            new(id, Order.Id, _amount, _method, _reference, _kind)));
    }

    /// <summary>
    /// "Submit" copies the selected proof files into an array; "Approve" sends none. Both send the
    /// shared _note, and each action keeps its own command key.
    /// </summary>
    private Task SaveProof(string action) => Run($"proof:{action}", id => Api.ProofAsync(OutletId,
        new CustomOrderProofRequest(Guid.Empty, Order.Id, _note,
            action == "Submit" ? _proof.ToArray() : Array.Empty<CustomOrderAttachmentInput>(),
            action) with { CommandId = id }));

    private Task Dispatch(string status)
    {
        // Both partner and tracking reference are required for dispatch and for reporting a
        // delivery issue; the window and the instructions may be blank.
        if (string.IsNullOrWhiteSpace(_partner) || string.IsNullOrWhiteSpace(_tracking))
        {
            _error = "Enter the delivery partner and tracking / handover reference.";
            return Task.CompletedTask;
        }
        return Run($"delivery:{status}", id => Api.DeliveryAsync(OutletId,
            new(id, Order.Id, _partner, _tracking, _window, _instructions, status)));
    }
    /// <summary>
    /// The request carries only the command id and the order id. The button rendering this action
    /// is disabled unless the handover is ticked and the balance is zero.
    /// </summary>
    private Task Complete() => Run("complete", id => Api.CompleteAsync(OutletId, new(id, Order.Id)));
}
