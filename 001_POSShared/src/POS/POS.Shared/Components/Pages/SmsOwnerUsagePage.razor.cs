/*
 * Renders the owner-only SMS usage page as a hand-built Blazor render tree. It shows service
 * status, monthly segment usage and reserved spend, per-outlet notification coverage, the latest
 * message records and an automatic payment reminder switch. `Load` runs on initialization and on
 * Refresh. It fetches usage and then the reminder policy, one after the other. `BuildRenderTree`
 * only reads the fields `Load` and `SaveReminders` write, and it branches on `_loading`, `_usage`
 * and `_reminders`. `_error` is shared: whichever call finishes last decides the warning shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

/// <summary>
/// Only users in the OWNER role can reach this route, and it renders inside the main POS layout.
/// </summary>
[Authorize(Roles = "OWNER")]
[Layout(typeof(Layout.PosMainLayout))]
[Route("/notifications/sms/usage")]
public class SmsOwnerUsagePage : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element, including those inside raw markup strings,
    /// so the component's scoped stylesheet selectors match them.
    /// </summary>
    private const string CssScope = "b-7385fv6wv2";

    /// <summary>
    /// SVG path markup handed to `MudIcon` as its `Icon` value; the refresh icon below is used the
    /// same way as the button's `StartIcon`.
    /// </summary>
    private const string MessageIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM9 11H7V9h2v2zm4 0h-2V9h2v2zm4 0h-2V9h2v2z\"/>";
    private const string RefreshIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>
    /// Set by dependency injection before any lifecycle method runs; `null!` only silences the
    /// nullable warning.
    /// </summary>
    [Inject] private SmsApiClient Api { get; set; } = null!;
    /// <summary>
    /// Stays null until a load returns data; while null, nothing below the toolbar is drawn, not
    /// even the reminder section.
    /// </summary>
    private SmsOwnerUsageDto? _usage;
    /// <summary>
    /// True for the whole of `Load`; it disables Refresh and swaps the page body for a progress
    /// bar.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// An empty string means no alert; `Load` and `SaveReminders` both overwrite it.
    /// </summary>
    private string _error = "";
    /// <summary>
    /// The outlet whose coverage is listed; `Load` resets it to 0 whenever the fetched scopes don't
    /// contain it.
    /// </summary>
    private int _outlet;
    /// <summary>
    /// Null hides the reminder section; the switch edits this instance in place until it is saved.
    /// </summary>
    private SmsReminderPolicyDto? _reminders;
    /// <summary>
    /// True only while a save is awaited; it disables both the switch and the save button.
    /// </summary>
    private bool _savingReminders;
    /// <summary>
    /// Holds the last save result's `Data` flag; toggling the switch does not clear it.
    /// </summary>
    private bool _reminderSaved;

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, so Blazor can diff renders.
    /// Inside loops the same numbers repeat for every item, and items are matched by position, not
    /// by key. Every Open call needs its matching Close, or the tree is malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "SMS usage | GaldaNo")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "sms-usage");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, CssScope);
        // Markup content is emitted as raw HTML, not encoded, so the scope attribute is spliced in
        // by interpolation.
        builder.AddMarkupContent(9, $"<div {CssScope}><small {CssScope}>GALDANO · YOUR SERVICES</small><h1 {CssScope}>SMS usage</h1><p {CssScope}>Service coverage and customer notifications for your business.</p></div>");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "usage-icon");
        builder.AddAttribute(12, "aria-hidden", "true");
        builder.AddAttribute(13, CssScope);
        builder.OpenComponent<MudIcon>(14);
        builder.AddComponentParameter(15, "Icon", MessageIcon);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "usage-toolbar");
        builder.AddAttribute(19, CssScope);
        builder.AddMarkupContent(20, $"<p {CssScope}>Contact your platform administrator to change SMS service access and limits.</p>");
        builder.OpenComponent<MudButton>(21);
        // As an `EventCallback`, the page re-renders when `Load` first yields, which shows the
        // progress bar, and again when it completes.
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        // Disabling during a load keeps a second click from starting an overlapping `Load`.
        builder.AddComponentParameter(23, "Disabled", _loading);
        builder.AddComponentParameter(24, "Variant", Variant.Outlined);
        builder.AddComponentParameter(25, "Color", Color.Primary);
        builder.AddComponentParameter(26, "StartIcon", RefreshIcon);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(button => button.AddContent(28, "Refresh")));
        builder.CloseComponent();
        builder.CloseElement();

        // The warning appears whenever `_error` is non-empty, even above valid usage data.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<MudAlert>(29);
            builder.AddComponentParameter(30, "Severity", Severity.Warning);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(alert => alert.AddContent(32, _error)));
            builder.CloseComponent();
        }

        // During a refresh, previously loaded data is hidden until the new result arrives.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(33);
            builder.AddComponentParameter(34, "Indeterminate", true);
            builder.AddComponentParameter(35, "Color", Color.Primary);
            builder.CloseComponent();
        }
        else if (_usage is { } usage)
        {
            builder.OpenElement(36, "section");
            builder.AddAttribute(37, "class", "usage-metrics");
            builder.AddAttribute(38, CssScope);

            builder.OpenElement(39, "article");
            builder.AddAttribute(40, CssScope);
            builder.AddMarkupContent(41, $"<small {CssScope}>SERVICE STATUS</small>");
            builder.OpenElement(42, "strong");
            builder.AddAttribute(43, CssScope);
            // Enabled and subscription eligibility are separate flags, so a service can be enabled
            // yet shown as needing an eligible subscription.
            builder.AddContent(44, usage.Enabled ? "Enabled" : "Not active");
            builder.CloseElement();
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, CssScope);
            builder.AddContent(47, usage.SubscriptionAllowed ? "SMS included in your current subscription" : "Eligible subscription required");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n            ");

            builder.OpenElement(49, "article");
            builder.AddAttribute(50, CssScope);
            builder.AddMarkupContent(51, $"<small {CssScope}>MONTHLY USAGE</small>");
            builder.OpenElement(52, "strong");
            builder.AddAttribute(53, CssScope);
            // "N0" adds group separators and no decimals under the current culture, e.g. 1234
            // becomes "1,234"; remaining segments come from the DTO and are not computed here.
            builder.AddContent(54, usage.UsedSegments.ToString("N0"));
            builder.AddContent(55, " ");
            builder.OpenElement(56, "em");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, "/ ");
            builder.AddContent(59, usage.MonthlySegments.ToString("N0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(60, "p");
            builder.AddAttribute(61, CssScope);
            builder.AddContent(62, usage.RemainingSegments.ToString("N0"));
            builder.AddMarkupContent(63, " segments remaining · ");
            builder.AddContent(64, usage.PlanCode);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n            ");

            builder.OpenElement(66, "article");
            builder.AddAttribute(67, CssScope);
            builder.AddMarkupContent(68, $"<small {CssScope}>RESERVED BUDGET</small>");
            builder.OpenElement(69, "strong");
            builder.AddAttribute(70, CssScope);
            builder.AddMarkupContent(71, "₹");
            // "N2" always shows two decimals, e.g. 1234.5 becomes "1,234.50", after the literal
            // rupee sign.
            builder.AddContent(72, usage.ReservedCost.ToString("N2"));
            builder.CloseElement();
            builder.OpenElement(73, "p");
            builder.AddAttribute(74, CssScope);
            builder.AddMarkupContent(75, "Monthly cap ₹");
            builder.AddContent(76, usage.MonthlySpendLimit.ToString("N2"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Usage figures still render; this alert only adds a notice when the provider flag is
            // false.
            if (!usage.ProviderAvailable)
            {
                builder.OpenComponent<MudAlert>(77);
                builder.AddComponentParameter(78, "Severity", Severity.Info);
                builder.AddAttribute(79, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(80, "SMS delivery is currently unavailable. Your platform administrator manages the connection.")));
                builder.CloseComponent();
            }

            builder.AddMarkupContent(81, $"<p class=\"usage-note\" {CssScope}>Usage resets each UTC calendar month. Long messages use multiple segments. Reserved usage includes failed or uncertain attempts and is not a provider invoice.</p>\r\n        ");

            builder.OpenElement(82, "section");
            builder.AddAttribute(83, "class", "usage-panel");
            builder.AddAttribute(84, CssScope);
            builder.AddMarkupContent(85, $"<h2 {CssScope}>Outlets &amp; notifications</h2>");
            builder.AddMarkupContent(86, $"<p {CssScope}>View the notifications permitted by your service access, subscription and outlet settings. Delivery also requires available allowance and a configured message route.</p>\r\n            ");
            // Two-way binding by hand: `ValueChanged` only stores the new id, and the re-render
            // that follows the callback rebuilds the module list below for that outlet.
            builder.OpenComponent<MudSelect<int>>(87);
            builder.AddComponentParameter(88, "Label", "View coverage for");
            builder.AddComponentParameter(89, "Variant", Variant.Outlined);
            builder.AddComponentParameter(90, "Value", _outlet);
            builder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _outlet = value));
            builder.AddAttribute(92, "ChildContent", (RenderFragment)(options =>
            {
                // One option per scope, labelled with its name and on/off state; the option values
                // are outlet ids.
                foreach (var scope in usage.Scopes)
                {
                    options.OpenComponent<MudSelectItem<int>>(93);
                    options.AddComponentParameter(94, "Value", scope.OutletId);
                    options.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                    {
                        item.AddContent(96, scope.Name);
                        item.AddMarkupContent(97, " · ");
                        item.AddContent(98, scope.Enabled ? "Enabled" : "Off");
                    }));
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // If several scopes share an id, the first wins; if none matches `_outlet`, such as 0
            // with no outlet 0, the module list is skipped.
            var current = usage.Scopes.FirstOrDefault(s => s.OutletId == _outlet);
            if (current is not null)
            {
                builder.OpenElement(99, "div");
                builder.AddAttribute(100, "class", "usage-modules");
                builder.AddAttribute(101, CssScope);
                foreach (var module in current.Modules)
                {
                    // The badge derives from this count. 0 enabled gives "Off", all enabled gives
                    // "Enabled", anything between gives "Partial". For example, 2 of 5 is
                    // "Partial". A module with no notifications counts 0 and shows "Off", because
                    // that test comes first.
                    var enabledCount = module.Notifications.Count(n => n.Enabled);
                    builder.OpenElement(102, "article");
                    builder.AddAttribute(103, CssScope);
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "module-heading");
                    builder.AddAttribute(106, CssScope);
                    builder.OpenElement(107, "h3");
                    builder.AddAttribute(108, CssScope);
                    builder.AddContent(109, module.Name);
                    builder.CloseElement();
                    builder.OpenElement(110, "span");
                    // Any module with at least one enabled notification gets the "available"
                    // class; otherwise the class is empty.
                    builder.AddAttribute(111, "class", enabledCount > 0 ? "available" : "");
                    builder.AddAttribute(112, CssScope);
                    builder.AddContent(113, enabledCount == 0 ? "Off" : enabledCount == module.Notifications.Count ? "Enabled" : "Partial");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n                    ");
                    // A native details/summary pair, so the per-notification list collapses
                    // without any component state.
                    builder.OpenElement(115, "details");
                    builder.AddAttribute(116, CssScope);
                    builder.OpenElement(117, "summary");
                    builder.AddAttribute(118, CssScope);
                    builder.AddContent(119, enabledCount);
                    builder.AddContent(120, " / ");
                    builder.AddContent(121, module.Notifications.Count);
                    builder.AddContent(122, " notifications enabled");
                    builder.CloseElement();
                    builder.OpenElement(123, "ul");
                    builder.AddAttribute(124, CssScope);
                    foreach (var notification in module.Notifications)
                    {
                        builder.OpenElement(125, "li");
                        builder.AddAttribute(126, CssScope);
                        builder.OpenElement(127, "span");
                        builder.AddAttribute(128, CssScope);
                        builder.AddContent(129, notification.Name);
                        builder.CloseElement();
                        builder.OpenElement(130, "b");
                        builder.AddAttribute(131, CssScope);
                        builder.AddContent(132, notification.Enabled ? "Enabled" : "Off");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Closes the outlets section, whether or not the module list was drawn.
            builder.CloseElement();
            builder.AddMarkupContent(133, "\r\n        ");

            builder.OpenElement(134, "section");
            builder.AddAttribute(135, "class", "usage-panel");
            builder.AddAttribute(136, CssScope);
            builder.AddMarkupContent(137, $"<h2 {CssScope}>Recent messages</h2>");
            builder.AddMarkupContent(138, $"<p {CssScope}>Your latest 50 SMS records. Provider acceptance does not confirm handset delivery.</p>");
            // An empty message list shows a placeholder instead of an empty table.
            if (usage.Messages.Count == 0)
            {
                builder.AddMarkupContent(139, $"<div class=\"usage-empty\" {CssScope}>No SMS messages recorded yet.</div>");
            }
            else
            {
                builder.OpenElement(140, "div");
                builder.AddAttribute(141, "class", "usage-table");
                builder.AddAttribute(142, CssScope);
                builder.OpenElement(143, "table");
                builder.AddAttribute(144, CssScope);
                builder.AddMarkupContent(145, $"<thead {CssScope}><tr {CssScope}><th {CssScope}>Created (UTC)</th><th {CssScope}>Notification</th><th {CssScope}>Recipient</th><th {CssScope}>Status</th></tr></thead>");
                builder.OpenElement(146, "tbody");
                builder.AddAttribute(147, CssScope);
                foreach (var message in usage.Messages)
                {
                    builder.OpenElement(148, "tr");
                    builder.AddAttribute(149, CssScope);
                    builder.OpenElement(150, "td");
                    builder.AddAttribute(151, CssScope);
                    // Formatted as day, abbreviated month name, four-digit year and 24-hour time;
                    // the value is printed as stored, with no time-zone conversion.
                    builder.AddContent(152, message.CreatedAt.ToString("dd MMM yyyy HH:mm"));
                    builder.CloseElement();
                    builder.OpenElement(153, "td");
                    builder.AddAttribute(154, CssScope);
                    builder.AddContent(155, message.Notification);
                    builder.CloseElement();
                    builder.OpenElement(156, "td");
                    builder.AddAttribute(157, CssScope);
                    builder.AddContent(158, message.Recipient);
                    builder.CloseElement();
                    builder.OpenElement(159, "td");
                    builder.AddAttribute(160, CssScope);
                    builder.AddContent(161, message.Status);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Drawn only inside the usage branch, so reminders stay hidden when usage failed to
            // load, even if the policy loaded.
            if (_reminders is not null)
            {
                builder.OpenElement(162, "section");
                builder.AddAttribute(163, "class", "usage-panel");
                builder.AddAttribute(164, CssScope);
                builder.AddMarkupContent(165, $"<h2 {CssScope}>Automatic payment reminders</h2>\r\n                ");
                // These scheduling rules are display text only; nothing on this page computes or
                // enforces them.
                builder.AddMarkupContent(166, $"<p {CssScope}>Remind customers with an unpaid invoice after 7 days, then weekly, up to three reminders. Existing invoices less than 28 days old are included. Missed weeks are skipped. No more than one reminder per invoice in 24 hours.</p>\r\n                ");
                builder.AddMarkupContent(167, $"<p {CssScope}>Reminders pause when the outlet's Cloud data is not recently synchronized. Normal SMS access, preferences and spending limits apply.</p>");
                if (!_reminders.Allowed)
                {
                    builder.AddMarkupContent(168, $"<p {CssScope}>Scheduled reminders require superadmin assignment, an included subscription and an enabled outlet. You can still turn off an existing schedule.</p>");
                }
                if (_reminders.AssignedOutlets.Count > 0)
                {
                    builder.OpenElement(169, "p");
                    builder.AddAttribute(170, CssScope);
                    builder.AddContent(171, "Assigned outlets: ");
                    // Outlet names are comma-joined, e.g. ["A", "B"] gives "Assigned outlets: A,
                    // B."
                    builder.AddContent(172, string.Join(", ", _reminders.AssignedOutlets));
                    builder.AddContent(173, ".");
                    builder.CloseElement();
                }
                builder.OpenComponent<MudSwitch<bool>>(174);
                builder.AddComponentParameter(175, "Color", Color.Primary);
                // `&&` binds tighter than `||`, so the switch is disabled while saving, or when
                // reminders are not allowed and currently off. A disallowed but enabled schedule
                // can still be switched off, and after that it cannot be switched back on.
                builder.AddComponentParameter(176, "Disabled", _savingReminders || !_reminders.Allowed && !_reminders.Enabled);
                builder.AddComponentParameter(177, "Value", _reminders.Enabled);
                // This only flips the local DTO; nothing is sent until "Save reminder schedule" is
                // clicked.
                builder.AddComponentParameter(178, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _reminders!.Enabled = value));
                builder.AddAttribute(179, "ChildContent", (RenderFragment)(label => label.AddContent(180, "Enable automatic reminders")));
                builder.CloseComponent();
                builder.AddMarkupContent(181, "\r\n                ");
                builder.OpenComponent<MudButton>(182);
                builder.AddComponentParameter(183, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveReminders));
                builder.AddComponentParameter(184, "Disabled", _savingReminders);
                builder.AddComponentParameter(185, "Variant", Variant.Filled);
                builder.AddComponentParameter(186, "Color", Color.Primary);
                builder.AddAttribute(187, "ChildContent", (RenderFragment)(button => button.AddContent(188, "Save reminder schedule")));
                builder.CloseComponent();
                // The confirmation stays visible until a later save returns `false` for `Data`.
                if (_reminderSaved)
                {
                    builder.AddMarkupContent(189, $"<p {CssScope}>Reminder schedule saved.</p>");
                }
                builder.CloseElement();
            }
        }

        // Closes the main element opened at the top, which holds every branch above.
        builder.CloseElement();
    }

    /// <summary>
    /// Sends the current local policy as edited by the switch, then takes the result's error, or
    /// clears it, and its success flag. The `finally` block re-enables the controls even if the
    /// call throws, and the exception still propagates. The policy is not reloaded afterwards.
    /// </summary>
    private async Task SaveReminders()
    {
        if (_reminders is null) return;
        _savingReminders = true;
        try
        {
            var result = await Api.SaveReminderPolicyAsync(_reminders);
            _error = result.ErrorMessage ?? "";
            _reminderSaved = result.Data;
        }
        finally { _savingReminders = false; }
    }

    /// <summary>
    /// Blazor renders once while this task is pending, so the first paint already shows the
    /// progress bar.
    /// </summary>
    protected override Task OnInitializedAsync() => Load();

    /// <summary>
    /// The two fetches run in order. A usage error is kept unless the reminder call returns its own
    /// error, which replaces it. If the usage call throws, the reminder policy is not fetched and
    /// `_loading` is still reset.
    /// </summary>
    private async Task Load()
    {
        _loading = true;
        try
        {
            var result = await Api.GetOwnerUsageAsync();
            _usage = result.Data;
            _error = result.ErrorMessage ?? "";
            // For example, if outlet 5 was selected and the refreshed scopes lack it, or usage is
            // null, the selection falls back to 0.
            if (_usage is null || !_usage.Scopes.Any(s => s.OutletId == _outlet))
                _outlet = 0;
            // Fetched even when usage came back null, though the section is only shown alongside
            // usage.
            var reminders = await Api.GetReminderPolicyAsync();
            _reminders = reminders.Data;
            // A null reminder error leaves the usage error in place rather than clearing it.
            if (reminders.ErrorMessage is not null)
                _error = reminders.ErrorMessage;
        }
        finally { _loading = false; }
    }
}
