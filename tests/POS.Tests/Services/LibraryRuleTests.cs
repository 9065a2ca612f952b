/*
 * Checks the library's pure rule helpers one at a time: billing fingerprints, UPI payment links
 * and QR images, print previews, page visibility, subscription state, expense purposes and
 * jobsheet status tones. No server or browser is involved, so each assertion is a direct example
 * of input and output.
 */
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Helpers;
using POS.Shared.Services;

namespace POS.Tests.Services;

/// <summary>The library's rule helpers that pages, dialogs and clients rest on.</summary>
public sealed class LibraryRuleTests
{
    [Fact]
    public void Billing_fingerprint_ignores_property_order_number_scale_and_the_named_properties_but_not_item_order()
    {
        var first = new { CommandId = Guid.NewGuid(), OutletId = 1, Items = new object[] { new { Price = 1.50m, ProductId = 3 }, new { Price = 2m, ProductId = 4 } } };
        // same differs from first only in property order, decimal scale (1.50 vs 1.5, 2 vs 2.00)
        // and a new CommandId; reordered keeps first's values but swaps its two items.
        var same = new { Items = new object[] { new { ProductId = 3, Price = 1.5m }, new { ProductId = 4, Price = 2.00m } }, OutletId = 1, CommandId = Guid.NewGuid() };
        var reordered = new { CommandId = first.CommandId, OutletId = 1, Items = new[] { first.Items[1], first.Items[0] } };

        // Properties come out sorted by name, the named CommandId is dropped, and 1.50 prints as
        // 1.5.
        Assert.Equal("""{"Items":[{"Price":1.5,"ProductId":3},{"Price":2,"ProductId":4}],"OutletId":1}""", BillingRequestFingerprint.CanonicalJson(first, "CommandId"));
        Assert.Equal(BillingRequestFingerprint.CanonicalJson(first, "CommandId"), BillingRequestFingerprint.CanonicalJson(same, "CommandId"));
        Assert.NotEqual(BillingRequestFingerprint.CanonicalJson(first, "CommandId"), BillingRequestFingerprint.CanonicalJson(reordered, "CommandId"));
        Assert.NotEqual(BillingRequestFingerprint.CanonicalJson(first), BillingRequestFingerprint.CanonicalJson(same));
    }

    [Fact]
    public void Upi_payment_uri_carries_the_payee_amount_and_note_and_refuses_a_bad_id_or_amount()
    {
        // The UPI id is trimmed and reserved characters are percent-encoded, with spaces as %20.
        // The amount gets two decimals, and with no note given the note reads "Payment for" plus
        // the document number.
        Assert.Equal("upi://pay?pa=shop%40okaxis&pn=Tea%20%26%20Co&am=120.50&cu=INR&tr=INV-7&tn=Payment%20for%20INV-7",
            UpiPaymentQr.BuildUri(" shop@okaxis ", "Tea & Co", 120.5m, "INV-7"));
        Assert.Contains("pn=GaldaNo%20Merchant", UpiPaymentQr.BuildUri("shop@okaxis", " ", 1m, "INV-8", "Thanks"));
        Assert.Equal("Bill INV-9 paid", UpiPaymentQr.ExpandNote("Bill {DOCUMENT} paid", "INV-9"));
        Assert.Equal("Payment for INV-9", UpiPaymentQr.ExpandNote(null, "INV-9"));

        Assert.False(UpiPaymentQr.IsValidUpiId("shop"));
        // shop@x contains an @ yet is still refused, and a zero amount is out of range.
        Assert.Throws<ArgumentException>(() => UpiPaymentQr.BuildUri("shop@x", "Shop", 10m, "INV-1"));
        Assert.Throws<ArgumentOutOfRangeException>(() => UpiPaymentQr.BuildUri("shop@okaxis", "Shop", 0m, "INV-1"));

        // The data URI prefix is cut off and the rest decoded from base64; the bytes must begin
        // with the PNG file signature.
        var png = Convert.FromBase64String(UpiPaymentQr.BuildDataUri("shop@okaxis", "Shop", 10m, "INV-1")["data:image/png;base64,".Length..]);
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], png[..4]);
    }

    [Fact]
    public void Print_preview_takes_the_accent_from_the_document_theme_else_the_template_or_given_colour()
    {
        // The Royal Violet theme named in the document wins over the given #111111, and 80mm paper
        // sets the page width.
        var themed = PrintHtmlPreview.BuildInvoice("""<div data-theme="Royal Violet">Bill</div>""", "80mm", "#111111");
        Assert.Contains("border-bottom:1.2mm solid #6d28d9", themed);
        Assert.Contains("main{width:min(100%,80mm)", themed);
        Assert.Contains("""<body><div data-theme="Royal Violet">Bill</div></body>""", themed);
        Assert.Contains("border-bottom:1.2mm solid #111111", PrintHtmlPreview.BuildInvoice("<p>Bill</p>", "58mm", "#111111"));

        var jobsheet = PrintHtmlPreview.BuildJobsheet("<p>Job</p>", "A5", "Service Teal");
        Assert.Contains("--accent:#0f766e", jobsheet);
        Assert.Contains("width:min(100%,148mm)", jobsheet);
        Assert.Contains("<title>Service Teal</title>", jobsheet);
        // An unknown template name falls back to the default accent and is HTML-encoded in the
        // title, and Letter paper gets a 210mm width.
        var plain = PrintHtmlPreview.BuildJobsheet("<p>Job</p>", "Letter", "<Repairs>");
        Assert.Contains("--accent:#087956", plain);
        Assert.Contains("width:min(100%,210mm)", plain);
        Assert.Contains("<title>&lt;Repairs&gt;</title>", plain);
    }

    [Fact]
    public void Page_policy_shows_a_mapped_page_only_with_its_module_and_every_unmapped_page()
    {
        // Module names match without regard to case. With no module list a mapped page is hidden
        // unless the user is a super admin, while an unmapped page such as help shows even with an
        // empty list.
        Assert.True(BusinessProfilePagePolicy.ShowStandalonePage(["nav_inventory"], "Inventory"));
        Assert.False(BusinessProfilePagePolicy.ShowStandalonePage(["NAV_SALES"], "inventory"));
        Assert.False(BusinessProfilePagePolicy.ShowStandalonePage(null, "inventory"));
        Assert.True(BusinessProfilePagePolicy.ShowStandalonePage(null, "inventory", isSuperAdmin: true));
        Assert.True(BusinessProfilePagePolicy.ShowStandalonePage([], "help"));
        // Owner admin sections follow the same rule: shift shows with NAV_SHIFTS, grn stays hidden
        // with only NAV_SHIFTS, and sales maps to no module at all.
        Assert.True(BusinessProfilePagePolicy.ShowOwnerAdminSection(["NAV_SHIFTS"], "shift"));
        Assert.False(BusinessProfilePagePolicy.ShowOwnerAdminSection(["NAV_SHIFTS"], "grn"));
        Assert.Null(BusinessProfilePagePolicy.OwnerAdminModule("sales"));
    }

    [Theory]
    [InlineData("Active", null, true)]
    [InlineData("GracePeriod", 2, true)]
    [InlineData("PastDue", null, true)]
    [InlineData("PastDue", -2, false)]
    [InlineData("Suspended", 2, false)]
    public void Subscription_is_operational_when_active_or_within_its_grace(string status, int? graceDays, bool operational)
    {
        var subscription = new TenantSubscriptionDto { Status = status, GraceEndsAt = graceDays is { } days ? DateTime.UtcNow.AddDays(days) : null };

        Assert.Equal(operational, subscription.IsOperational);
    }

    [Fact]
    public void Subscription_days_and_app_seats_remaining_never_go_below_zero()
    {
        Assert.Null(new TenantSubscriptionDto().DaysRemaining);
        // 36 hours left counts as 2 days, so a part day is rounded up; an end date in the past
        // gives 0.
        Assert.Equal(2, new TenantSubscriptionDto { EndsAt = DateTime.UtcNow.AddHours(36) }.DaysRemaining);
        Assert.Equal(0, new TenantSubscriptionDto { EndsAt = DateTime.UtcNow.AddDays(-3) }.DaysRemaining);

        Assert.Equal(2, new SubscriptionAppEntitlementDto { AllowedCount = 5, RegisteredCount = 3 }.RemainingCount);
        Assert.Equal(0, new SubscriptionAppEntitlementDto { AllowedCount = 2, RegisteredCount = 4 }.RemainingCount);
    }

    [Fact]
    public void Expense_purposes_are_found_by_code_or_report_category_in_catalog_order()
    {
        Assert.Equal("Fuel expense", ExpensePurposeCatalog.FindByCode("fuel")!.Label);
        Assert.Null(ExpensePurposeCatalog.FindByCode("PETTY"));
        // The report category lookup ignores case and returns the first purpose in catalog order
        // with that category.
        Assert.Equal("TEA_SNACKS", ExpensePurposeCatalog.FindByReportCategory("staff meal")!.Code);
        Assert.Null(ExpensePurposeCatalog.FindByReportCategory("Salary"));
        Assert.Equal(["Other", "Staff Meal", "Transport", "Rent"], ExpensePurposeCatalog.ReportCategories.Take(4));
        Assert.Equal(ExpensePurposeCatalog.ReportCategories.Count, ExpensePurposeCatalog.ReportCategories.Distinct(StringComparer.OrdinalIgnoreCase).Count());
    }

    [Fact]
    public void Jobsheet_status_tone_matches_the_trimmed_status_else_neutral()
    {
        // Surrounding spaces are trimmed before matching; null and an unmatched status such as
        // delivered give neutral.
        Assert.Equal("ready", JobsheetStatusTheme.Tone(" Ready for Delivery "));
        Assert.Equal("awaiting-approval", JobsheetStatusTheme.Tone("Awaiting Approval"));
        Assert.Equal("neutral", JobsheetStatusTheme.Tone("delivered"));
        Assert.Equal("neutral", JobsheetStatusTheme.Tone(null));
    }
}
