/*
 * Renders a public customer page for a short link code. It first loads a landing summary for that
 * code, then unlocks the full document once the customer verifies their mobile number.
 * OnParametersSetAsync clears all state and fetches the landing. RequestCode sends the mobile
 * number and stores a challenge id, and VerifyCode trades that challenge plus the code for an
 * access token and the document. The estimate and order responses then post decisions with that
 * token and reload the document. A shared _version counter makes results from calls started before
 * a newer parameter set get dropped, and _busy stops user actions from overlapping.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Components.Layout;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Of the three routes, the one without a segment leaves Code at its empty default, so on that
/// route the link code has to come from the c query value (see LinkCode).
/// </summary>
[AllowAnonymous, Layout(typeof(CustomerDocumentLayout)), Route("/s/{Code}"), Route("/ZALVADEX/{Code}"), Route("/ZALVADEX")]
public class CustomerShortLinkPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Every network call goes through this client, and each result is read through IsSuccess, Data
    /// and ErrorMessage.
    /// </summary>
    [Inject] private CustomerLinksApiClient Links { get; set; } = default!;
    [Parameter] public string Code { get; set; } = "";
    [SupplyParameterFromQuery(Name = "c")] public string QueryCode { get; set; } = "";
    /// <summary>
    /// Set only after a successful verification, and sent with details, estimate and order
    /// requests. It is cleared on a parameter change and when the viewing session expires.
    /// </summary>
    private string _accessToken = "";
    /// <summary>
    /// _mobile and _otp are bound to the two inputs. _message is one shared status line, shown
    /// under the verification card or under the document, whichever is rendered.
    /// </summary>
    private string _mobile = "", _otp = "", _message = "";
    /// <summary>
    /// True from the start of each landing fetch until it returns. It picks the placeholder heading
    /// and description while no landing has arrived yet.
    /// </summary>
    private bool _loading = true;
    private CustomerLinkLandingDto? _landing;
    private CustomerDocumentDto? _document;
    /// <summary>
    /// Null means the mobile form is shown; a value means the code form is shown. RequestCode sets
    /// it from the response data, so a failed request that carries no data leaves the mobile form
    /// in place.
    /// </summary>
    private Guid? _challenge;
    /// <summary>
    /// Set by the logo image's error handler so the header swaps to the inline store icon. It is
    /// cleared on every parameter change so a new link tries its logo again.
    /// </summary>
    private bool _shopLogoFailed;
    /// <summary>
    /// Cancels the pending ExpireAccessAsync wait. It is replaced on each successful verification
    /// and cancelled on parameter changes and on disposal.
    /// </summary>
    private CancellationTokenSource? _accessExpiryTimer;
    /// <summary>
    /// Set while a request is in flight. Handlers return early when it is set, and the render
    /// disables inputs and buttons from it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// A generation counter. Each async handler copies it before awaiting and discards its result
    /// if OnParametersSetAsync has since bumped it. Example: a code request starts at 2, the link
    /// changes to make it 3, and the late reply is ignored.
    /// </summary>
    private int _version;
    /// <summary>
    /// The title check runs before the status switch, so a custom order always gets its own text.
    /// The invoice text is only the fallback for statuses outside the list. Example: title "Your
    /// invoice" with status "Delivered" yields the delivered-device sentence.
    /// </summary>
    private string StatusDescription => _landing?.Title == "Your custom order"
        ? "Follow your cake order here. Verify your mobile to view the design, collection or delivery schedule, and payment details."
        : _landing?.Status switch
        {
            "Delivered" => "Your device has been delivered. We hope it’s working beautifully again.",
            "Ready for Delivery" => "Your device is ready for collection. View your final repair details below.",
            "Cancelled" => "Your repair has been cancelled. Please contact the shop for the next steps.",
            "Awaiting Approval" => "The shop needs your approval before continuing. Verify your mobile to view the details.",
            "Received" => "Your device has been received for repair. Our team will inspect it and contact you if approval is needed.",
            _ => _landing?.Title == "Your invoice" ? "Your purchase details, all in one place. Thank you for shopping with us." : "Stay close to your repair with the latest update from your shop."
        };
    /// <summary>
    /// A non-blank query value wins over the route value. Example: /s/abc?c=xyz resolves to xyz.
    /// </summary>
    private string LinkCode => string.IsNullOrWhiteSpace(QueryCode) ? Code : QueryCode;

    /// <summary>
    /// Builds the markup by hand. Once a document is loaded it replaces the access panel, and the
    /// extras component is added only after a landing has arrived.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Your update | Galdano")));
        builder.CloseComponent();
        builder.OpenComponent<HeadContent>(3);
        // These head tags ask crawlers not to index or archive the page and stop the browser
        // sending a referrer from it.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(5, "<meta name=\"robots\" content=\"noindex,nofollow,noarchive\"><meta name=\"referrer\" content=\"no-referrer\">")));
        builder.CloseComponent();
        builder.OpenElement(6, "main");
        builder.AddAttribute(7, "class", "short-link");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "portal-shell");
        // Each helper runs inside its own region, so its sequence numbers can restart at 0 without
        // clashing with this method's numbers.
        builder.OpenRegion(10);
        BuildHeader(builder);
        builder.CloseRegion();
        if (_document != null)
        {
            builder.OpenRegion(11);
            BuildDocument(builder, _document);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(12);
            BuildAccessPanel(builder);
            builder.CloseRegion();
        }
        if (_landing != null)
        {
            builder.OpenComponent<CustomerPortalExtras>(13);
            builder.AddComponentParameter(14, "Settings", _landing.Portal);
            builder.AddComponentParameter(15, "ShopName", _landing.ShopName);
            builder.CloseComponent();
        }
        builder.AddMarkupContent(16, "<footer class=\"portal-footer\"><span>Care that continues beyond the counter.</span><img src=\"/branding/galdano-wordmark-dark.svg\" alt=\"Galdano customer care\" width=\"100\" height=\"32\"></footer>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the shop logo when the portal supplies a non-blank URL that has not failed to load,
    /// otherwise an inline icon. The shop name falls back to a fixed brand name while no landing is
    /// present.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "portal-header");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "shop-identity");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "shop-avatar");
        if (!_shopLogoFailed && !string.IsNullOrWhiteSpace(_landing?.Portal.LogoUrl))
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "class", "shop-logo");
            builder.AddAttribute(8, "src", _landing!.Portal.LogoUrl);
            builder.AddAttribute(9, "alt", _landing.ShopName + " logo");
            builder.AddAttribute(10, "referrerpolicy", "no-referrer");
            // The callback is created against this component, so firing it re-renders the page,
            // and the next header render takes the icon branch.
            builder.AddAttribute(11, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, () => { _shopLogoFailed = true; }));
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(12, "<svg class=\"shop-store-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M4 10v10h16V10M3 6l2-3h14l2 3v3a3 3 0 0 1-6 0 3 3 0 0 1-6 0 3 3 0 0 1-6 0V6ZM3 6h18M9 20v-6h6v6\"></path></svg>");
        }
        builder.CloseElement();
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "shop-heading");
        builder.AddMarkupContent(15, "<small>CUSTOMER CARE</small>");
        builder.OpenElement(16, "strong");
        builder.AddContent(17, _landing?.ShopName ?? "Galdano");
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(_landing?.Portal.Address))
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "shop-location");
            builder.AddContent(20, _landing!.Portal.Address);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, "<span class=\"platform-mark\"><span>Powered by</span><img src=\"/branding/galdano-wordmark-dark.svg\" alt=\"Galdano\" width=\"126\" height=\"40\"></span>");
        builder.CloseElement();
    }

    /// <summary>
    /// Kind is "repair" only for the exact title "Your repair update"; every other title, custom
    /// orders included, is passed as "invoice". Both response callbacks and the busy flag are
    /// handed to the view so it can disable its own buttons.
    /// </summary>
    private void BuildDocument(RenderTreeBuilder builder, CustomerDocumentDto document)
    {
        var isRepair = _landing?.Title == "Your repair update";
        builder.OpenComponent<CustomerDocumentView>(0);
        builder.AddComponentParameter(1, "SuppliedDocument", document);
        builder.AddComponentParameter(2, "Kind", isRepair ? "repair" : "invoice");
        builder.AddComponentParameter(3, "EstimateResponse", EventCallback.Factory.Create<bool>(this, RespondToEstimate));
        builder.AddComponentParameter(4, "OrderResponse", EventCallback.Factory.Create<CustomOrderCustomerAction>(this, RespondToOrder));
        builder.AddComponentParameter(5, "ResponseBusy", _busy);
        builder.CloseComponent();
        if (_message.Length > 0)
        {
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "short-notice");
            builder.AddAttribute(8, "role", "status");
            builder.AddContent(9, _message);
            builder.CloseElement();
        }
        // The aftercare card appears only when the document is final and is a repair.
        if (!document.IsFinal || !isRepair) return;
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "short-card");
        builder.AddMarkupContent(12, "<h2>Looking after your repair</h2>");
        // Relies on _landing being set. A document is only loaded through the verification forms,
        // which render only when a landing exists, and every path that clears the landing clears
        // the document first or at the same time.
        if (_landing!.Portal.WarrantyTerms.Length > 0)
        {
            builder.AddMarkupContent(13, "<h3>Shop warranty terms</h3>");
            builder.OpenElement(14, "p");
            builder.AddContent(15, _landing.Portal.WarrantyTerms);
            builder.CloseElement();
        }
        if (_landing.Portal.CareInstructions.Length > 0)
        {
            builder.AddMarkupContent(16, "<h3>Care instructions</h3>");
            builder.OpenElement(17, "p");
            builder.AddContent(18, _landing.Portal.CareInstructions);
            builder.CloseElement();
        }
        builder.AddMarkupContent(19, "<p>Need help after collection? Contact the shop using the options below and quote your document number.</p>");
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out a status panel beside the verification card. The panel shows landing details when
    /// present, and otherwise a loading or expired-link message.
    /// </summary>
    private void BuildAccessPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "portal-grid");
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "status-panel");
        builder.AddMarkupContent(4, "<span class=\"eyebrow\">YOUR SHOP. ALWAYS CONNECTED.</span>");
        builder.AddMarkupContent(5, "<span class=\"status-art\" aria-hidden=\"true\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\"><rect x=\"6\" y=\"2\" width=\"12\" height=\"20\" rx=\"3\"></rect><path d=\"m9 12 2 2 4-4M10 5h4M11 19h2\"></path></svg></span>");
        builder.OpenElement(6, "h1");
        // Three states: still loading, loaded with no landing (the fetch failed or returned no
        // data), or the landing's own title.
        builder.AddContent(7, _loading ? "A moment, please…" : _landing == null ? "Let’s reconnect you" : _landing.Title);
        builder.CloseElement();
        if (_landing != null)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "short-status");
            builder.AddMarkupContent(10, "<span aria-hidden=\"true\">●</span> ");
            builder.AddContent(11, _landing.Status);
            builder.CloseElement();
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "status-description");
            builder.AddContent(14, StatusDescription);
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "status-note");
            builder.AddMarkupContent(17, "<span aria-hidden=\"true\">✓</span>");
            builder.OpenElement(18, "p");
            builder.AddContent(19, "Thank you for choosing ");
            builder.OpenElement(20, "strong");
            builder.AddContent(21, _landing.ShopName);
            builder.AddContent(22, ".");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "status-description");
            builder.AddContent(25, _loading ? "We’re opening your customer update." : "This link may have expired or been replaced. Ask the shop for a fresh link.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenRegion(26);
        BuildVerificationCard(builder);
        builder.CloseRegion();
        builder.CloseElement();
    }

    /// <summary>
    /// The card has three states: verification unavailable, the mobile form when there is no
    /// challenge, and the code form once there is one. With no landing, only the message and
    /// privacy note render.
    /// </summary>
    private void BuildVerificationCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "short-card");
        builder.AddAttribute(2, "aria-label", "Private document access");
        builder.AddAttribute(3, "aria-busy", _busy);
        builder.AddMarkupContent(4, "<span class=\"lock-badge\" aria-hidden=\"true\"><svg viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\"><rect x=\"5\" y=\"10\" width=\"14\" height=\"11\" rx=\"3\"></rect><path d=\"M8 10V7a4 4 0 0 1 8 0v3M12 14v3\"></path></svg></span>");
        builder.AddMarkupContent(5, "<h2>Your details, securely yours.</h2>");
        builder.AddMarkupContent(6, "<p class=\"intro\">Verify the mobile number you gave the shop to view your private document.</p>");
        if (_landing != null)
        {
            if (_landing.LocalTesting)
                builder.AddMarkupContent(7, "<p class=\"short-notice\">Local test: find your code in the API’s local SMS inbox. No SMS is sent to a phone.</p>");
            if (!_landing.VerificationAvailable)
            {
                builder.AddMarkupContent(8, "<div class=\"short-notice\"><strong>Need your document?</strong><p>Mobile verification is temporarily unavailable. Contact the shop for help accessing your details.</p></div>");
            }
            else if (_challenge is null)
            {
                builder.OpenElement(9, "form");
                builder.AddAttribute(10, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, RequestCode));
                // Stops the browser's native form post so only the component handler runs.
                builder.AddEventPreventDefaultAttribute(11, "onsubmit", true);
                builder.AddMarkupContent(12, "<label for=\"customer-mobile\">Mobile number registered with the shop</label>");
                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "id", "customer-mobile");
                builder.AddAttribute(15, "type", "tel");
                builder.AddAttribute(16, "inputmode", "tel");
                builder.AddAttribute(17, "autocomplete", "tel");
                builder.AddAttribute(18, "placeholder", "Enter your mobile number");
                builder.AddAttribute(19, "maxlength", "16");
                builder.AddAttribute(20, "required");
                builder.AddAttribute(21, "disabled", _busy);
                builder.AddAttribute(22, "value", BindConverter.FormatValue(_mobile));
                // Together with SetUpdatesAttributeName this is the hand-written form of a two-way
                // binding. The field updates on change, meaning when the input is committed, not
                // on each keystroke.
                builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _mobile = value, _mobile));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "submit");
                builder.AddAttribute(26, "disabled", _busy);
                builder.AddContent(27, _busy ? "Requesting code…" : "Verify & view details");
                builder.AddContent(28, " ");
                builder.AddMarkupContent(29, "<span aria-hidden=\"true\">→</span>");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(30, "form");
                builder.AddAttribute(31, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, VerifyCode));
                builder.AddEventPreventDefaultAttribute(32, "onsubmit", true);
                builder.AddMarkupContent(33, "<label for=\"customer-code\">Six-digit verification code</label>");
                builder.OpenElement(34, "input");
                builder.AddAttribute(35, "id", "customer-code");
                builder.AddAttribute(36, "inputmode", "numeric");
                builder.AddAttribute(37, "autocomplete", "one-time-code");
                builder.AddAttribute(38, "pattern", "[0-9]{6}");
                builder.AddAttribute(39, "minlength", "6");
                builder.AddAttribute(40, "maxlength", "6");
                builder.AddAttribute(41, "required");
                builder.AddAttribute(42, "disabled", _busy);
                builder.AddAttribute(43, "value", BindConverter.FormatValue(_otp));
                builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _otp = value, _otp));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "type", "submit");
                builder.AddAttribute(47, "disabled", _busy);
                builder.AddContent(48, _busy ? "Checking code…" : "View my document");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "type", "button");
                builder.AddAttribute(51, "class", "text-button");
                builder.AddAttribute(52, "disabled", _busy);
                // Reset clears the challenge, so the mobile form comes back with an empty number
                // and no message.
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reset));
                builder.AddContent(54, "Change mobile / request another code");
                builder.CloseElement();
                builder.AddMarkupContent(55, "<small>Codes expire in five minutes. Please wait five minutes before requesting another.</small>");
            }
        }
        // Shows any status or error text from the last request, including failures where no
        // landing loaded.
        if (!string.IsNullOrEmpty(_message))
        {
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, "class", "short-notice");
            builder.AddAttribute(58, "role", "status");
            builder.AddContent(59, _message);
            builder.CloseElement();
        }
        builder.AddMarkupContent(60, "<div class=\"privacy-note\">Your repair and payment details appear only after verification.</div>");
        builder.CloseElement();
    }

    /// <summary>
    /// Cancelling wakes the delayed expiry task, whose cancellation exception is swallowed there.
    /// </summary>
    public void Dispose()
    {
        _accessExpiryTimer?.Cancel();
        _accessExpiryTimer?.Dispose();
    }

    /// <summary>
    /// Waits until the grant expires, then clears the document and token, resets the forms and
    /// reloads the landing so the customer can verify again. If the expiry time has already passed,
    /// the delay is skipped and expiry runs at once.
    /// </summary>
    private async Task ExpireAccessAsync(DateTime expiresAt, int version, CancellationToken ct)
    {
        try
        {
            // Subtracting DateTime values ignores their Kind, so this is correct only if expiresAt
            // is UTC. Example: expiry at 10:15 UTC with the clock at 10:00 UTC gives a 15-minute
            // wait.
            var delay = expiresAt - DateTime.UtcNow;
            if (delay > TimeSpan.Zero) await Task.Delay(delay, ct);
            // The work after the delay is marshalled through the renderer's dispatcher, because
            // component state and StateHasChanged must be touched on that context.
            await InvokeAsync(async () =>
            {
                // Checked again after the landing fetch below, since a new verification or link
                // change can happen while that call is pending.
                if (ct.IsCancellationRequested || version != _version) return;
                _document = null;
                _accessToken = "";
                Reset();
                // Set after Reset, because Reset empties the message.
                _message = "Your viewing session has expired.";
                var landing = await Links.LandingAsync(LinkCode);
                if (ct.IsCancellationRequested || version != _version) return;
                _landing = landing.Data;
                // Needed because this code does not run from an event callback, so nothing else
                // triggers a render.
                StateHasChanged();
            });
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Posts the chosen order action with the current token. On success it reloads the document so
    /// the view shows the new state. On failure the document is kept and the error text is shown.
    /// </summary>
    private async Task RespondToOrder(CustomOrderCustomerAction action)
    {
        if (_busy) return;
        var version = _version;
        _busy = true;
        try
        {
            var result = await Links.DecideOrderAsync(LinkCode, _accessToken, action);
            if (version != _version) return;
            _message = result.IsSuccess ? "Your approval was received and is waiting for the outlet to synchronize." : result.ErrorMessage ?? "Unable to record approval.";
            if (result.IsSuccess)
            {
                var refreshed = await Links.DetailsAsync(LinkCode, _accessToken);
                if (version == _version && refreshed.Data != null) _document = refreshed.Data;
            }
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Does nothing when the document carries no estimate. Unlike the order response, the document
    /// is reloaded whether or not the decision succeeded.
    /// </summary>
    private async Task RespondToEstimate(bool approve)
    {
        if (_busy || _document?.Estimate == null) return;
        var version = _version;
        _busy = true;
        try
        {
            var result = await Links.DecideAsync(LinkCode, _accessToken, new CustomerEstimateDecisionDto { EstimateId = _document.Estimate.Id, Approve = approve });
            if (version != _version) return;
            _message = result.IsSuccess ? "Your response has been recorded. The shop will review it before continuing." : result.ErrorMessage ?? "Unable to record response.";
            var refreshed = await Links.DetailsAsync(LinkCode, _accessToken);
            // A failed reload leaves the previous document on screen instead of clearing it.
            if (version == _version && refreshed.Data != null) _document = refreshed.Data;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Runs on first load and whenever the route or query code changes. Bumping the version orphans
    /// every in-flight call, and clearing state before the fetch means a previous link's document
    /// is never shown for a new code. The first await lets the loading state render.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _accessExpiryTimer?.Cancel();
        var version = ++_version;
        _loading = true; _document = null; _accessToken = ""; _shopLogoFailed = false; Reset(); _landing = null;
        var result = await Links.LandingAsync(LinkCode);
        if (version != _version) return;
        _landing = result.Data;
        // On failure the landing is whatever data came back, possibly null, which makes the panel
        // show the expired-link text with this message below.
        _message = result.IsSuccess ? "" : result.ErrorMessage ?? "Unable to load the update. Please try again.";
        _loading = false;
    }
    /// <summary>
    /// Clears only the verification inputs and message; the token, document and landing are left as
    /// they are.
    /// </summary>
    private void Reset() { _challenge = null; _otp = ""; _mobile = ""; _message = ""; }
    /// <summary>
    /// Sends the entered mobile number for this link. The response decides whether the code form
    /// appears, and the server's own message is preferred over the fixed fallback text.
    /// </summary>
    private async Task RequestCode()
    {
        if (_busy) return;
        var version = _version;
        _busy = true;
        try
        {
            var result = await Links.RequestAsync(LinkCode, _mobile);
            if (version != _version) return;
            _challenge = result.Data?.ChallengeId;
            _message = result.IsSuccess ? result.Data?.Message ?? "Please check your mobile." : result.ErrorMessage ?? "Unable to request a code.";
        }
        finally { _busy = false; }
    }
    /// <summary>
    /// Trades the challenge and entered code for an access token, then loads the document with it.
    /// On a rejected code the challenge is kept, so the customer can retry without requesting a new
    /// code.
    /// </summary>
    private async Task VerifyCode()
    {
        if (_busy || _challenge is null) return;
        var version = _version;
        _busy = true;
        try
        {
            var grant = await Links.VerifyAsync(LinkCode, new CustomerLinkVerifyDto { ChallengeId = _challenge.Value, Otp = _otp });
            if (version != _version) return;
            // The code field is emptied after every answer, so each attempt needs the code typed
            // again.
            _otp = "";
            if (!grant.IsSuccess || grant.Data is null) { _message = grant.ErrorMessage ?? "The code is invalid or expired."; return; }
            var document = await Links.DetailsAsync(LinkCode, grant.Data.AccessToken);
            if (version != _version) return;
            // If the details call fails, the document stays null, the access panel remains and the
            // error shows as the message, though the token is still stored.
            _document = document.Data;
            _accessToken = grant.Data.AccessToken;
            _message = document.ErrorMessage ?? "";
            _mobile = "";
            _accessExpiryTimer?.Cancel();
            _accessExpiryTimer?.Dispose();
            _accessExpiryTimer = new CancellationTokenSource();
            // A default expiry falls back to 15 minutes from now. The task is not awaited, so the
            // busy flag clears while the wait continues in the background, tied to the current
            // version and the new token source.
            ExpireAccessAsync(grant.Data.ExpiresAt == default ? DateTime.UtcNow.AddMinutes(15) : grant.Data.ExpiresAt, version, _accessExpiryTimer.Token);
        }
        finally { _busy = false; }
    }
}
