/*
 * Drives the public marketing pages for solutions, pricing, support and contact from one
 * component. OnParametersSet chooses an entry from the static Pages table, using the route slug or
 * the URL path, and falls back to the restaurant entry. The computed properties then read the
 * chosen page to build a canonical URL and schema.org JSON-LD. The plan helpers read
 * _marketingCycle, which SelectMarketingCycle changes, to set selected-cycle classes, captions and
 * contact links for the four fixed plans in MarketingPlans.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace POS.Shared.Components.Pages;

[AllowAnonymous]
[Layout(typeof(Layout.AuthLayout))]
[Route("/solutions/{Slug}")]
[Route("/pricing")]
[Route("/support")]
[Route("/contact")]
public partial class MarketingSolutionPage
{
    /// <summary>
    /// Filled only by the "/solutions/{Slug}" route; on "/pricing", "/support" and "/contact" it
    /// stays null, so OnParametersSet falls back to the URL path.
    /// </summary>
    [Parameter]
    public string? Slug { get; set; }

    /// <summary>
    /// Starts as the restaurant entry so that the computed properties never read a null page, even
    /// before OnParametersSet runs. This works because the static Pages table is built before any
    /// instance exists.
    /// </summary>
    private MarketingPage Page { get; set; } = Pages["restaurant-pos"];

    /// <summary>
    /// Compares the resolved page's Path, not the browser URL. An unknown slug falls back to the
    /// restaurant entry, so it never counts as the pricing page.
    /// </summary>
    private bool IsPricingPage => Page.Path.Equals("/pricing", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Built from the fixed site origin plus the entry's Path. Two URLs that resolve to the same
    /// entry, such as "/solutions/Retail-POS" and "/solutions/retail-pos", therefore share one
    /// canonical value.
    /// </summary>
    private string CanonicalUrl => "https://billing-suite.example" + Page.Path;

    private string StructuredData => JsonSerializer.Serialize(new Dictionary<string, object>
    {
        ["@context"] = "https://schema.org",
        ["@type"] = "WebPage",
        ["name"] = Page.Title,
        ["description"] = Page.Description,
        ["url"] = CanonicalUrl,
        ["isPartOf"] = new Dictionary<string, object>
        {
            ["@type"] = "WebSite",
            ["name"] = "GaldaNo",
            ["url"] = "https://billing-suite.example/"
        },
        ["about"] = new Dictionary<string, object>
        {
            ["@type"] = "SoftwareApplication",
            ["name"] = "GaldaNo",
            ["applicationCategory"] = "BusinessApplication"
        }
    });

    /// <summary>
    /// Runs on first render and again whenever route parameters change. Page is therefore
    /// re-resolved when the user moves between slugs on the same component instance.
    /// </summary>
    protected override void OnParametersSet()
    {
        // AbsolutePath drops the query string. A plan link such as
        // "/contact?plan=BUSINESS&cycle=..." yields "/contact", and after Trim('/') the key is
        // "contact". Trailing slashes are also trimmed, so "/pricing/" gives "pricing".
        var routePath = Navigation.ToAbsoluteUri(Navigation.Uri).AbsolutePath.Trim('/').ToLowerInvariant();
        // A non-blank slug wins over the path. " Retail-POS " becomes "retail-pos". Any key in the
        // table is accepted here, so "/solutions/support" resolves the support entry.
        var pageKey = !string.IsNullOrWhiteSpace(Slug) ? Slug.Trim().ToLowerInvariant() : routePath;

        // Unknown keys quietly show the restaurant page instead of failing. For example,
        // "/solutions/bakery" renders the restaurant content with the restaurant canonical URL.
        // The lookup is case-insensitive because of the table's comparer.
        Page = Pages.TryGetValue(pageKey, out var page) ? page : Pages["restaurant-pos"];
    }

    /// <summary>
    /// Defaults to annual billing and lasts for the life of the component instance. OnParametersSet
    /// never resets it, so a selection survives navigation between slugs that reuse this instance.
    /// </summary>
    private string _marketingCycle = SubscriptionBillingCycles.Annual;

    /// <summary>
    /// Returns "is-selected" only for the cycle that matches the current selection, ignoring case.
    /// Every other cycle button gets an empty class string.
    /// </summary>
    private string MarketingCycleClass(string cycle)
        => _marketingCycle.Equals(cycle, System.StringComparison.OrdinalIgnoreCase) ? "is-selected" : string.Empty;

    /// <summary>
    /// Accepts any string without validation. A value that matches none of the known cycles
    /// highlights no button, and the caption falls through to the annual text.
    /// </summary>
    private void SelectMarketingCycle(string cycle) => _marketingCycle = cycle;

    /// <summary>
    /// Produces the subtitle for a plan card under the current billing cycle. The trial plan
    /// ignores the cycle entirely.
    /// </summary>
    private string MarketingCycleCaption(MarketingPlan plan)
    {
        // Checked before the cycle switch, so the trial caption is the same whichever cycle is
        // selected.
        if (plan.Code == "TRIAL") return "Guided evaluation before commercial activation";
        // Matches the shared cycle constants exactly, with case counting. The discard arm covers
        // both the annual cycle and any other value.
        return _marketingCycle switch
        {
            SubscriptionBillingCycles.Monthly => "Flexible monthly billing",
            SubscriptionBillingCycles.Quarterly => "One invoice every three months",
            _ => "Annual billing · best long-term value",
        };
    }

    /// <summary>
    /// Builds the contact URL that carries the chosen plan. OnParametersSet later resolves that URL
    /// through its path, "/contact", not through the query.
    /// </summary>
    private string MarketingPlanLink(MarketingPlan plan)
    {
        // Escapes the plan code for use in the query string. The fixed codes are plain letters, so
        // "BUSINESS" passes through unchanged.
        var code = Uri.EscapeDataString(plan.Code);
        // The trial plan always sends cycle "Trial". Other plans send the escaped current
        // selection, so STARTER with the default selection links to "/contact?plan=STARTER&cycle="
        // followed by the annual constant.
        var cycle = Uri.EscapeDataString(plan.Code == "TRIAL" ? "Trial" : _marketingCycle);
        // The plan code comes first, then the cycle, with no other parameters added.
        return $"/contact?plan={code}&cycle={cycle}";
    }

    /// <summary>
    /// Builds a space-separated CSS class list that always starts with "mkt-plan-card". The three
    /// checks are independent, so one plan could collect more than one modifier.
    /// </summary>
    private static string MarketingPlanClass(MarketingPlan plan)
    {
        // The base class is always present, so no plan card renders without a class.
        var classes = new List<string> { "mkt-plan-card" };
        // STARTER gives "mkt-plan-card is-starter".
        if (plan.Code == "STARTER") classes.Add("is-starter");
        // Driven by the plan's flag, not its code. With the shown data only BUSINESS is flagged,
        // giving "mkt-plan-card is-recommended".
        if (plan.Recommended) classes.Add("is-recommended");
        // ENTERPRISE gives "mkt-plan-card is-enterprise". TRIAL matches none of the checks and
        // keeps only the base class.
        if (plan.Code == "ENTERPRISE") classes.Add("is-enterprise");
        return string.Join(" ", classes);
    }

    /// <summary>
    /// Four fixed plans in display order. Arguments are positional: code, name, description, icon,
    /// commercial label, outlets, users, devices, features, action label and the recommended flag.
    /// Capacities are display strings such as "Up to 5", not numbers, so nothing here can compare
    /// or total them.
    /// </summary>
    private static readonly IReadOnlyList<MarketingPlan> MarketingPlans =
    [
        new("TRIAL", "Guided Trial", "Explore the operating workflow with a controlled, production-like first outlet.", "explore", "Start at ₹0", "1", "3", "2", ["Profile-aware onboarding", "Billing and inventory validation", "Readiness-guided setup", "Guided rollout review"], "START GUIDED TRIAL", false),
        new("STARTER", "Starter", "A dependable foundation for a single outlet building disciplined billing and stock operations.", "rocket_launch", "Custom quote", "1", "10", "3", ["Retail or restaurant POS", "GST billing and outlet series", "Inventory and purchasing", "Roles, shifts and reports"], "REVIEW STARTER", false),
        new("BUSINESS", "Business", "Central control for growing teams that need more outlets, devices and operational depth.", "workspace_premium", "Custom quote", "Up to 5", "Up to 50", "5", ["Everything in Starter", "Multi-outlet operations", "Advanced traceability modules", "Outlet Hub continuity"], "CHOOSE BUSINESS", true),
        new("ENTERPRISE", "Enterprise", "Structured capacity, governance and rollout support for complex or high-scale organizations.", "domain", "Talk to us", "Up to 100", "Up to 1,000", "20", ["Enterprise capacity planning", "Advanced role governance", "Fleet and hub health controls", "Priority rollout design"], "DESIGN ENTERPRISE", false),
    ];


    /// <summary>
    /// One entry per marketing page. Path supplies the canonical URL suffix and the pricing check.
    /// Title and Description feed the JSON-LD, and the other members carry hero, feature, flow and
    /// call-to-action text.
    /// </summary>
    private sealed record MarketingPage(
        string Path,
        string Title,
        string Description,
        string Icon,
        string Eyebrow,
        string Heading,
        string Introduction,
        string CardTitle,
        string CardText,
        string VisualLabel,
        IReadOnlyList<Metric> Metrics,
        string FeatureHeading,
        string FeatureIntroduction,
        IReadOnlyList<Feature> Features,
        string FlowHeading,
        string FlowText,
        IReadOnlyList<FlowStep> Steps,
        string CtaHeading,
        string CtaText);

    /// <summary>
    /// A short label and value pair for the hero metrics, such as "KOT" and "Routed".
    /// </summary>
    private sealed record Metric(string Label, string Value);
    /// <summary>
    /// Icon holds an icon ligature name such as "payments", followed by the card title and its
    /// text.
    /// </summary>
    private sealed record Feature(string Icon, string Title, string Description);
    /// <summary>
    /// One step in the page's flow section; the list order is the step order.
    /// </summary>
    private sealed record FlowStep(string Title, string Description);

    /// <summary>
    /// Has no access modifier, so as a nested type it is private like the other records. The code
    /// checks Code against the literal values "TRIAL", "STARTER" and "ENTERPRISE", so changing a
    /// code changes its caption, link and classes.
    /// </summary>
    sealed record MarketingPlan(string Code, string Name, string Description, string Icon, string CommercialLabel, string Outlets, string Users, string Devices, IReadOnlyList<string> Features, string ActionLabel, bool Recommended);

    /// <summary>
    /// Built once per application domain and shared by all instances. It is read-only through its
    /// interface, so no request can change another request's content.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, MarketingPage> Pages = BuildPages();
    /// <summary>
    /// Each key equals the entry's Path without "/solutions/" or the leading slash, because
    /// OnParametersSet turns URLs into keys that way. A new page needs a matching key and usually a
    /// route attribute. "restaurant-pos" must stay in the table, since both the initial Page and
    /// the fallback index it directly.
    /// </summary>
    private static System.Collections.Generic.IReadOnlyDictionary<string, MarketingPage> BuildPages()
    {
        // Uses a case-insensitive comparer, so a lookup for "Pricing" finds the "pricing" entry. A
        // duplicate key in this initializer would be overwritten by the indexer, not rejected.
        return new Dictionary<string, MarketingPage>(StringComparer.OrdinalIgnoreCase)
        {
            ["restaurant-pos"] = new(
                Path: "/solutions/restaurant-pos",
                Title: "Restaurant POS software",
                Description: "Restaurant POS and KOT software for faster billing, tables, kitchen routing, takeaway and outlet reporting.",
                Icon: "restaurant",
                Eyebrow: "Restaurant operations",
                Heading: "Serve every table, counter and kitchen from one calm workspace.",
                Introduction: "GaldaNo connects captain ordering, tables, KOT, billing, recipes, stock and shift settlement without slowing down service.",
                CardTitle: "Restaurant command centre",
                CardText: "Orders move cleanly from guest to kitchen to payment.",
                VisualLabel: "Restaurant POS overview",
                Metrics: [new("Tables", "Live"), new("KOT", "Routed"), new("Shift", "Matched")],
                FeatureHeading: "Everything your service team needs, without the clutter.",
                FeatureIntroduction: "Run dine-in, takeaway and kitchen operations with controls designed for real service pressure.",
                Features:
                [
                    new("table_restaurant", "Tables and service modes", "Manage dine-in, takeaway, counter sale, tokens and parked orders from one billing flow."),
                    new("restaurant_menu", "Kitchen and KOT routing", "Send the right items to the right preparation station with controlled reprints and status tracking."),
                    new("payments", "Fast GST checkout", "Collect cash, card, UPI, credit or split payments with discounts and coupon permissions."),
                    new("inventory_2", "Recipe-aware stock", "Connect recipes, ingredients, purchase receiving and consumption for more dependable stock."),
                    new("badge", "Shift accountability", "Reconcile cashier collections, payment modes, open bills and manager-assisted closing."),
                    new("analytics", "Outlet intelligence", "Review sales, taxes, costs, profit, item demand and shift variance by outlet or business day.")
                ],
                FlowHeading: "From order capture to a reconciled close.",
                FlowText: "Keep the customer-facing flow fast while GaldaNo maintains the operational record behind every order.",
                Steps:
                [
                    new("Take the order", "Choose the table or service mode and add items with variants and notes."),
                    new("Route preparation", "Create controlled KOTs for the relevant kitchen departments."),
                    new("Collect payment", "Apply authorized offers and settle through the customer’s preferred mode."),
                    new("Close with confidence", "Match shift collections with invoices, cash and digital settlement.")
                ],
                CtaHeading: "Give your restaurant one dependable operating rhythm.",
                CtaText: "Start with one outlet and keep the same controls as your brand grows.")
            ,
            ["retail-pos"] = new(
                Path: "/solutions/retail-pos",
                Title: "Retail POS software",
                Description: "Barcode-first retail POS with variants, serial and IMEI tracking, inventory, commissions, GST invoices and multi-outlet reporting.",
                Icon: "point_of_sale",
                Eyebrow: "Retail checkout",
                Heading: "A scan-first counter built for products, variants and real retail speed.",
                Introduction: "Sell by barcode, SKU, model, colour, size or IMEI while stock, commissions, invoices and customer history stay connected.",
                CardTitle: "Smart retail counter",
                CardText: "Fast product discovery with clear payment and fulfilment controls.",
                VisualLabel: "Retail POS overview",
                Metrics: [new("Scan", "Ready"), new("Stock", "Live"), new("Invoice", "GST")],
                FeatureHeading: "Retail depth without restaurant-only distractions.",
                FeatureIntroduction: "GaldaNo adapts the counter to mobile, garments, stationery, grocery and other product-led businesses.",
                Features:
                [
                    new("barcode", "Barcode-first selling", "Scan POS barcodes, universal barcodes, SKU or serial values and resolve the exact sellable item."),
                    new("style", "Variants that fit the trade", "Handle model, storage, colour, size, pack and other profile-aware combinations."),
                    new("qr_code_2", "Serial and IMEI control", "Receive, sell and trace unique devices with warranty-friendly transaction history."),
                    new("inventory", "Outlet stock accuracy", "Track receiving, adjustment, transfer-ready balances, reorder thresholds and ageing."),
                    new("workspace_premium", "Sales commissions", "Attach product commission rules and preserve salesperson attribution on each bill."),
                    new("receipt_long", "Professional invoices", "Use outlet-controlled numbering, GST treatment, offers, coupons and flexible receipt formats.")
                ],
                FlowHeading: "From scan to stock ledger in one transaction.",
                FlowText: "Every sale should be quick for the cashier and complete for the owner’s records.",
                Steps:
                [
                    new("Find the exact item", "Search, scan or select the product and its precise variant or serial."),
                    new("Build the customer bill", "Attach customer, salesperson, discount or coupon under role permissions."),
                    new("Settle and issue", "Collect payment and create the correct outlet invoice number."),
                    new("Update control records", "Reduce stock and refresh sales, margin and commission reporting.")
                ],
                CtaHeading: "Make every counter fast, traceable and owner-ready.",
                CtaText: "Use a premium retail experience that remains comfortable during the busiest hours.")
            ,
            ["inventory-management"] = new(
                Path: "/solutions/inventory-management",
                Title: "Inventory management software",
                Description: "Multi-outlet inventory software for purchasing, GRN, variants, batches, serial numbers, adjustments, valuation and stock reporting.",
                Icon: "inventory_2",
                Eyebrow: "Inventory control",
                Heading: "Know what you have, where it moved and what needs attention next.",
                Introduction: "GaldaNo connects products, purchase receiving, stock movement and sales so outlet teams work from one auditable quantity record.",
                CardTitle: "Inventory control tower",
                CardText: "Availability, movement and risk in one operational view.",
                VisualLabel: "Inventory overview",
                Metrics: [new("Items", "Tracked"), new("Low stock", "Alerted"), new("Audit", "Ready")],
                FeatureHeading: "Operational inventory controls for every supported business profile.",
                FeatureIntroduction: "Use the right level of traceability—from simple pieces to variants, batches, recipes and unique serials.",
                Features:
                [
                    new("local_shipping", "Purchasing and GRN", "Receive supplier stock against structured purchase and goods-receipt records."),
                    new("sync_alt", "Movement integrity", "Record sale, return, adjustment and receiving movements with concurrency-safe balances."),
                    new("category", "Category intelligence", "Organize sellable inventory with business-profile templates and nested catalog groups."),
                    new("event_busy", "Batch and expiry", "Monitor batch quantities, expiry exposure and write-offs for relevant products."),
                    new("qr_code_scanner", "Serial traceability", "Follow each IMEI or serial-controlled unit from receipt through invoice and return."),
                    new("query_stats", "Valuation and ageing", "Review stock value, reorder need, movement ledger and slow-moving inventory.")
                ],
                FlowHeading: "One source of truth across receiving and selling.",
                FlowText: "Inventory stays dependable when every operational event contributes to the same ledger.",
                Steps:
                [
                    new("Build the catalog", "Define categories, products, units, variants and tracking rules."),
                    new("Receive accurately", "Capture GRN quantity, purchase cost, batch or serial information."),
                    new("Sell or adjust", "Post controlled movements from bills, returns and authorized corrections."),
                    new("Review exceptions", "Act on low stock, ageing, valuation and audit signals.")
                ],
                CtaHeading: "Replace stock guesswork with an auditable operating record.",
                CtaText: "Start simple and enable deeper traceability only where each business needs it.")
            ,
            ["gst-billing"] = new(
                Path: "/solutions/gst-billing",
                Title: "GST billing software",
                Description: "GST billing software with HSN mapping, tax rules, outlet invoice series, returns, payment settlement and tax-ready sales reporting.",
                Icon: "request_quote",
                Eyebrow: "GST billing",
                Heading: "Create clear invoices with the right tax, series and outlet identity.",
                Introduction: "Configure GST once per tenant and outlet, then let GaldaNo apply approved tax rules consistently through billing and reporting.",
                CardTitle: "GST billing desk",
                CardText: "Structured tax treatment without slowing down checkout.",
                VisualLabel: "GST overview",
                Metrics: [new("HSN", "Mapped"), new("Series", "Outlet"), new("Tax", "Reported")],
                FeatureHeading: "Billing controls designed for operational accuracy.",
                FeatureIntroduction: "Give cashiers a simple counter while owners retain control of registrations, numbering and tax reporting.",
                Features:
                [
                    new("account_balance", "Legal entity setup", "Maintain legal entities, GST registrations and outlet mappings inside the tenant boundary."),
                    new("format_list_numbered", "Outlet invoice series", "Control prefixes, counters and active numbering separately for each operating outlet."),
                    new("rule", "HSN and tax rules", "Map products to HSN and approved GST rules with taxable and exempt treatment."),
                    new("assignment_return", "Returns and adjustments", "Keep sales returns and refunds linked to the original commercial transaction."),
                    new("payments", "Payment settlement", "Separate cash, UPI, card, credit and split collections for clear reconciliation."),
                    new("summarize", "Tax-ready reporting", "Review taxable value, GST totals and invoice activity for the selected period and outlet.")
                ],
                FlowHeading: "Configured centrally, applied consistently at the counter.",
                FlowText: "The best billing experience keeps tax logic out of the cashier’s way while preserving complete records.",
                Steps:
                [
                    new("Configure registrations", "Link each outlet to the correct legal and GST identity."),
                    new("Define numbering", "Activate the required invoice series before allowing POS billing."),
                    new("Map the catalog", "Assign HSN and tax rules to products and variants."),
                    new("Bill and report", "Create invoices and review tax summaries from the same source data.")
                ],
                CtaHeading: "Make compliant billing feel like normal billing.",
                CtaText: "Bring outlet identity, tax treatment and payment settlement into one dependable workflow.")
            ,
            ["multi-outlet-pos"] = new(
                Path: "/solutions/multi-outlet-pos",
                Title: "Multi-outlet POS software",
                Description: "Centralized multi-outlet POS for tenant-secure billing, outlet stock, staff permissions, shifts, reports and business-wide oversight.",
                Icon: "storefront",
                Eyebrow: "Multi-outlet control",
                Heading: "Let every outlet operate independently while ownership sees one business.",
                Introduction: "GaldaNo keeps numbering, stock, staff, shifts and reporting outlet-aware without fragmenting the company into disconnected systems.",
                CardTitle: "Multi-outlet command",
                CardText: "Local execution with centralized visibility and control.",
                VisualLabel: "Multi-outlet overview",
                Metrics: [new("Outlets", "Connected"), new("Roles", "Scoped"), new("Reports", "Unified")],
                FeatureHeading: "Built around the tenant and outlet boundaries that real chains need.",
                FeatureIntroduction: "Each outlet gets the right operational context while owners retain cross-outlet oversight.",
                Features:
                [
                    new("domain", "Tenant-secure foundation", "Keep every client’s identities, products, transactions and reports inside its own enforced boundary."),
                    new("store", "Outlet-aware operations", "Use outlet-specific location, invoice series, cash float, shifts, stock and print routes."),
                    new("manage_accounts", "Role-based teams", "Assign owner, manager, cashier and specialist permissions with outlet access controls."),
                    new("inventory_2", "Distributed inventory", "Review outlet balances and movement without mixing unrelated stock contexts."),
                    new("monitoring", "Consolidated reporting", "Compare outlets or view the entire tenant across sales, profit, tax and settlement."),
                    new("rocket_launch", "Profile-aware onboarding", "Prepare readiness tasks from the selected business profile and enabled capabilities.")
                ],
                FlowHeading: "Local teams move quickly; ownership stays informed.",
                FlowText: "The platform carries tenant and outlet context through each operational workflow.",
                Steps:
                [
                    new("Onboard the business", "Choose the profile, modules, owner and subscription controls."),
                    new("Configure outlets", "Create locations, series, shifts, staff access and local setup."),
                    new("Run independently", "Each outlet bills and reconciles in its own active workspace."),
                    new("Review centrally", "Ownership compares performance and resolves readiness or control gaps.")
                ],
                CtaHeading: "Grow outlets without multiplying disconnected systems.",
                CtaText: "Keep the operating model consistent while allowing each location to retain the setup it needs.")
            ,
            ["pricing"] = new(
                Path: "/pricing",
                Title: "GaldaNo pricing",
                Description: "Flexible GaldaNo pricing for growing restaurants and retailers, with plans shaped around outlets, users and business capabilities.",
                Icon: "sell",
                Eyebrow: "Simple commercial model",
                Heading: "Start with the capabilities your business needs and expand when you grow.",
                Introduction: "GaldaNo plans are designed around real operating scope—outlets, users and enabled capabilities—without forcing restaurant features onto retail businesses.",
                CardTitle: "Plan your rollout",
                CardText: "Choose the operational footprint first; finalize the plan with our team.",
                VisualLabel: "Pricing overview",
                Metrics: [new("Pilot", "Guided"), new("Plan", "Flexible"), new("Growth", "Ready")],
                FeatureHeading: "A plan structure that follows your business.",
                FeatureIntroduction: "We confirm the right plan after understanding outlet count, users, business profile and required traceability.",
                Features:
                [
                    new("looks_one", "Guided pilot", "Validate billing, catalog, staff, shifts and reports with a controlled first outlet."),
                    new("storefront", "Outlet-based scale", "Add locations while keeping centralized ownership and outlet-aware operations."),
                    new("group", "Role-based users", "Configure the right staff access for cashiers, managers, kitchen and operational teams."),
                    new("extension", "Capability-based setup", "Enable variants, serial/IMEI, batch, recipes, KOT or Print Bridge where relevant."),
                    new("support_agent", "Onboarding support", "Prepare the tenant, owner, outlet, series, catalog and readiness handoff."),
                    new("trending_up", "Growth review", "Review capacity and plan fit as transaction volume and outlet count increase.")
                ],
                FlowHeading: "A practical path from pilot to production rollout.",
                FlowText: "We recommend proving the operational flow first, then expanding the same tenant with confidence.",
                Steps:
                [
                    new("Share your business profile", "Tell us the trade, outlet count, users and current billing workflow."),
                    new("Review required capabilities", "Select the modules and traceability that matter to your operations."),
                    new("Run a guided pilot", "Configure one production-like outlet and complete the readiness checklist."),
                    new("Confirm the rollout plan", "Finalize commercial scope and onboard the remaining outlets.")
                ],
                CtaHeading: "Get a plan shaped around how you actually operate.",
                CtaText: "Book a short discovery call and we’ll recommend the cleanest GaldaNo starting point.")
            ,
            ["support"] = new(
                Path: "/support",
                Title: "GaldaNo support",
                Description: "Get onboarding, billing, inventory, POS, Print Bridge and account support for your GaldaNo business workspace.",
                Icon: "support_agent",
                Eyebrow: "Customer support",
                Heading: "Operational help that understands the counter, not just the software.",
                Introduction: "Get assistance with onboarding, outlet readiness, billing flows, inventory, permissions, printing and production health.",
                CardTitle: "Support workspace",
                CardText: "Clear routing for onboarding, operations and technical assistance.",
                VisualLabel: "Support overview",
                Metrics: [new("Onboarding", "Guided"), new("Operations", "Supported"), new("Health", "Checked")],
                FeatureHeading: "Help organized around the stage of your GaldaNo journey.",
                FeatureIntroduction: "Use the right support path for setup questions, live operational assistance or technical diagnostics.",
                Features:
                [
                    new("rocket_launch", "Onboarding assistance", "Get help preparing the tenant, owner, outlets, series, staff and initial catalog."),
                    new("point_of_sale", "POS workflow support", "Resolve billing, payment, discount, coupon, shift or parked-sale questions."),
                    new("inventory", "Inventory assistance", "Review receiving, stock movement, variants, serials, batches and adjustments."),
                    new("print", "Printing and Print Bridge", "Configure routes, templates, receipt sizes and local bridge connectivity."),
                    new("admin_panel_settings", "Access and permissions", "Understand role permissions, outlet scope and owner-admin controls."),
                    new("health_and_safety", "Production health", "Check website, API, database readiness and service availability.")
                ],
                FlowHeading: "Give support the context needed to help quickly.",
                FlowText: "Include the tenant, outlet, user, time and exact workflow whenever reporting an operational issue.",
                Steps:
                [
                    new("Identify the workspace", "Share the tenant and outlet where the issue occurred."),
                    new("Describe the workflow", "Explain the action, expected result and visible message."),
                    new("Attach useful evidence", "Provide a screenshot, time and affected user without sharing passwords."),
                    new("Validate the resolution", "Repeat the workflow and confirm the operational record is correct.")
                ],
                CtaHeading: "Need help with your GaldaNo workspace?",
                CtaText: "Contact the GaldaNo team with the business and outlet context so we can route your request correctly.")
            ,
            ["contact"] = new(
                Path: "/contact",
                Title: "Contact GaldaNo",
                Description: "Contact GaldaNo for a product demo, onboarding discussion, pricing review or support for restaurant and retail billing operations.",
                Icon: "forum",
                Eyebrow: "Talk to GaldaNo",
                Heading: "Tell us how your counters work. We’ll show you the right GaldaNo flow.",
                Introduction: "Whether you run food service, retail or multiple outlets, start with a focused conversation about billing, stock, staff and reporting.",
                CardTitle: "Start the conversation",
                CardText: "Email support@billing-suite.example with your business profile and city.",
                VisualLabel: "Contact overview",
                Metrics: [new("Email", "Open"), new("Demo", "Guided"), new("Nagpur", "India")],
                FeatureHeading: "A better demo starts with your real workflow.",
                FeatureIntroduction: "Share a few operational details so the session can focus on the screens and controls that matter to your team.",
                Features:
                [
                    new("business", "Business profile", "Tell us whether you operate restaurants, cafes, bakeries, mobile retail, garments or another trade."),
                    new("storefront", "Outlet footprint", "Share the number of current outlets and the locations you plan to add."),
                    new("groups", "Team structure", "Estimate owners, managers, cashiers and operational users."),
                    new("inventory_2", "Inventory depth", "Mention variants, serials, batches, recipes, purchasing or expiry requirements."),
                    new("receipt_long", "Billing needs", "Describe GST registration, invoice formats, payments, discounts and coupons."),
                    new("mail", "Direct contact", "Email support@billing-suite.example to schedule the next conversation.")
                ],
                FlowHeading: "From discovery to a useful product walkthrough.",
                FlowText: "We use the information you share to prepare a relevant demonstration instead of a generic tour.",
                Steps:
                [
                    new("Send your profile", "Email the business type, city, outlet count and contact details."),
                    new("Confirm priorities", "Choose the billing, inventory, reporting and staff workflows to review."),
                    new("Attend the demo", "See the relevant food-service or retail experience with your use cases."),
                    new("Plan the pilot", "Agree the first outlet, onboarding inputs and readiness checks.")
                ],
                CtaHeading: "Let’s design the right first GaldaNo rollout.",
                CtaText: "Email support@billing-suite.example and include your business name, city and preferred contact time.")
        };
    }
}
