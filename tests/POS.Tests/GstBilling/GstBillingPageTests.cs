/*
 * Runs the GST billing page inside popover and dialog providers, signed in as the gst user, and
 * checks what it saves and prints. Desk holds the rendered root, the bUnit context and an
 * HttpClient carrying the same session token. With that client a test reads products, customers
 * and invoices through the REST API before and after acting on the page. Tests pick customers and
 * products through the page's autocompletes and click its buttons. They then compare the invoice
 * count, the last saved invoice's JSON fields, snackbar messages and the arguments of
 * posPrint.printHtml calls.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using Bunit.Rendering;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;

namespace POS.Tests.GstBilling;

/// <summary>The GST billing page as the program joins it, signed in as the seed's GST_BILLING user (tenant 2).</summary>
public sealed class GstBillingPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Owns the bUnit context, the API client and the sign-in services for one test, and disposes
    /// all three.
    /// </summary>
    private sealed class Desk(BunitContext context, IRenderedComponent<ContainerFragment> root, HttpClient api, ServiceProvider auth) : IAsyncDisposable
    {
        public IRenderedComponent<ContainerFragment> Root => root;
        public HttpClient Api => api;
        /// <summary>
        /// Every posPrint.printHtml call in order: argument 0 is the title and argument 1 the HTML
        /// body.
        /// </summary>
        public IReadOnlyList<JSRuntimeInvocation> Prints => context.JSInterop.Invocations["posPrint.printHtml"];
        /// <summary>
        /// Text of every snackbar shown so far; messages accumulate over the whole test.
        /// </summary>
        public IEnumerable<string> Messages => context.Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

        /// <summary>Chooses a value in the page's search box of that type, as picking it from the list does.</summary>
        public Task Pick<T>(T value) =>
            root.InvokeAsync(() => root.FindComponent<MudAutocomplete<T>>().Instance.ValueChanged.InvokeAsync(value));

        /// <summary>
        /// The product comes from the live API list, so the id must exist there; it is then added
        /// with Add selected.
        /// </summary>
        public async Task AddAsync(int productId)
        {
            await Pick((await Products()).Single(p => p.Id == productId));
            Button("Add selected").Click();
        }

        public async Task<List<ProductDto>> Products() => (await api.GetFromJsonAsync<List<ProductDto>>("api/products"))!;
        public async Task<CustomerDto> Customer(int id) => (await api.GetFromJsonAsync<CustomerDto>($"api/customers/{id}"))!;
        /// <summary>
        /// Raw JSON lets tests read fields such as cgstAmount and paymentStatus by name; the tests
        /// take the last element as the newest invoice.
        /// </summary>
        public async Task<JsonArray> Invoices() => (await api.GetFromJsonAsync<JsonArray>("api/invoices"))!;

        /// <summary>
        /// When several buttons contain the text, the last one in document order wins; matching is
        /// case-sensitive.
        /// </summary>
        public AngleSharp.Dom.IElement Button(string text) =>
            root.FindAll("button").Last(b => b.TextContent.Contains(text, StringComparison.Ordinal));

        public async ValueTask DisposeAsync()
        {
            // Disposed in reverse order of creation: HTTP client, then sign-in services, then the
            // bUnit context.
            api.Dispose();
            await auth.DisposeAsync();
            await context.DisposeAsync();
        }
    }

    private async Task<Desk> OpenAsync()
    {
        var context = standIn.CreateBunitContext();
        // Every print call succeeds with true, so the page's print path completes.
        context.JSInterop.Setup<bool>("posPrint.printHtml", _ => true).SetResult(true);
        var auth = standIn.CreateServices();
        var signedIn = await standIn.SignedInAsync(auth, "gst", "Gst@123");
        context.Services.AddSingleton(signedIn);

        // A separate HttpClient with the page's bearer token sees the same data the page saves.
        var api = new HttpClient { BaseAddress = standIn.BaseUri };
        api.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await signedIn.GetSessionTokenAsync());
        // The popover provider lets the autocompletes open and the dialog provider hosts the
        // page's dialogs; sequence numbers 0 to 2 keep the three siblings stable across renders.
        var root = context.Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<GstBillingPage>(2);
            builder.CloseComponent();
        });
        // Next invoice number appears once the page has loaded; up to 10 seconds are allowed.
        root.WaitForAssertion(() => Assert.Contains("Next invoice number", root.Markup), TimeSpan.FromSeconds(10));
        return new Desk(context, root, api, auth);
    }

    [Fact]
    public async Task Tax_invoice_with_two_particulars_is_saved_with_the_gst_split_and_printed()
    {
        await using var desk = await OpenAsync();
        // Customer 1 is in the business's own state, so tax splits into CGST and SGST.
        await desk.Pick(await desk.Customer(1));
        await desk.AddAsync(1);
        await desk.AddAsync(2);
        // The first tender button pays the bill in full, as paidAmount shows below.
        desk.Root.FindAll("button.gst-tender")[0].Click();
        var before = (await desk.Invoices()).Count;

        desk.Button("Create tax invoice").Click();

        // A new invoice number in a snackbar marks the save; only its prefix is checked.
        desk.Root.WaitForAssertion(() => Assert.Contains(desk.Messages, m => m.StartsWith("Invoice MC/26-27/", StringComparison.Ordinal)), TimeSpan.FromSeconds(10));
        var invoices = await desk.Invoices();
        Assert.Equal(before + 1, invoices.Count);
        var saved = invoices[^1]!;
        Assert.Equal(2, saved["items"]!.AsArray().Count);
        // Taxable 1,200 + 500 = 1,700; 18 % gives 306, split 153 + 153; paid 1,700 + 306 = 2,006.
        Assert.Equal(306m, saved["tax"]!.GetValue<decimal>());
        Assert.Equal(153m, saved["cgstAmount"]!.GetValue<decimal>());
        Assert.Equal(153m, saved["sgstAmount"]!.GetValue<decimal>());
        Assert.Equal(2006m, saved["paidAmount"]!.GetValue<decimal>());
        var print = desk.Prints[^1];
        // The print title carries the saved invoice's number, as read back from the API.
        Assert.Equal($"Tax Invoice {saved["invoiceNumber"]}", print.Arguments[0]);
        Assert.Contains("Kaveri Traders Pvt Ltd", (string)print.Arguments[1]!);
        Assert.Contains("9%<br><b>108.00</b>", (string)print.Arguments[1]!); // CGST on 1,200.00
        Assert.Contains("9%<br><b>45.00</b>", (string)print.Arguments[1]!);  // CGST on 500.00
    }

    [Fact]
    public async Task Bills_paid_in_full_are_stored_paid_with_the_rounded_total()
    {
        await using var desk = await OpenAsync();
        // 1,200.00 less 10 % + 18 % = 1,274.40, shown as 1,274; 500.00 less 7 % + 18 % = 548.70, shown as 549.
        foreach (var (product, discount, total, done) in new[] { (1, "10", 1274m, 1), (2, "7", 549m, 2) })
        {
            await desk.AddAsync(product);
            // The third input of the line row takes the discount percentage.
            desk.Root.FindAll(".line-row input")[2].Input(discount);
            desk.Root.FindAll("button.gst-tender")[0].Click();
            desk.Button("Create tax invoice").Click();
            // The count of invoice messages grows by one per pass: 1 after the first bill, 2 after
            // the second.
            desk.Root.WaitForAssertion(() => Assert.Equal(done, desk.Messages.Count(m => m.StartsWith("Invoice MC/26-27/", StringComparison.Ordinal))), TimeSpan.FromSeconds(10));
            var saved = (await desk.Invoices())[^1]!;
            // Grand total and paid amount both hold the rounded figure: 1,274 for 1,274.40 and 549
            // for 548.70.
            Assert.Equal(total, saved["grandTotal"]!.GetValue<decimal>());
            Assert.Equal(total, saved["paidAmount"]!.GetValue<decimal>());
            Assert.Equal(3, saved["paymentStatus"]!.GetValue<int>()); // Paid
        }
    }

    [Fact]
    public async Task Coupon_gives_its_discount_over_its_minimum_bill_and_is_refused_below_it_with_the_reason()
    {
        await using var desk = await OpenAsync();
        await desk.Pick(await desk.Customer(1));
        await desk.AddAsync(1);
        // The offer box opens the bill discount dialog, where mode button 2 lists the coupons.
        desk.Root.Find(".gst-offer-box").Click();
        var dialog = desk.Root.WaitForComponent<BillDiscountDialog>();
        dialog.FindAll(".offer-modes button")[2].Click();
        dialog.WaitForAssertion(() => Assert.Equal("SERVICE5", dialog.Find(".coupon-list strong").TextContent)); // the GST business's own coupon
        dialog.Find(".coupon-list button").Click();
        dialog.WaitForAssertion(() => Assert.Contains("₹60.00", dialog.Find(".offer-summary").TextContent)); // 5 % of 1,200.00
        dialog.FindAll("button").Single(b => b.TextContent.Trim() == "Apply").Click();
        // The applied coupon is named in the summary card.
        desk.Root.WaitForAssertion(() => Assert.Contains("Coupon · SERVICE5", desk.Root.Find(".summary-card").TextContent));

        // Removing the only line before adding product 2 leaves a 500.00 bill, under SERVICE5's
        // 1,000.00 minimum.
        desk.Root.FindAll(".gst-line-actions button")[1].Click();
        await desk.AddAsync(2);
        desk.Root.Find(".gst-offer-box").Click();
        dialog = desk.Root.WaitForComponent<BillDiscountDialog>();
        // The warning names the coupon, its minimum and the current bill.
        dialog.WaitForAssertion(() => Assert.Contains("SERVICE5 needs a bill of at least ₹1,000.00; this bill is ₹500.00.", dialog.Find(".offer-warning").TextContent));
    }

    [Fact]
    public async Task Summary_splits_line_tax_within_the_state_and_across_states_with_the_amount_in_words()
    {
        await using var desk = await OpenAsync();
        await desk.Pick(await desk.Customer(1));
        await desk.AddAsync(1);
        // A 10 % line discount makes the taxable amount 1,080.00.
        desk.Root.FindAll(".line-row input")[2].Input("10");

        // 1,200.00 less 10 % = 1,080.00 taxable; 18 % = 194.40, split 97.20 + 97.20 inside Karnataka.
        desk.Root.WaitForAssertion(() => Assert.Contains("97.20", desk.Root.Find(".summary-card").TextContent));
        var summary = desk.Root.Find(".summary-card").TextContent;
        Assert.Contains("CGST", summary);
        // 1,080.00 + 194.40 = 1,274.40, shown as 1,274.00 with -0.40 as the round-off.
        Assert.Contains("1,274.00", summary);
        Assert.Contains("-0.40", summary);
        // The amount in words is read from the preview iframe's srcdoc and follows the rounded
        // total.
        Assert.Contains("One Thousand Two Hundred Seventy Four Rupees Only", desk.Root.Find("iframe").GetAttribute("srcdoc"));

        await desk.Pick(await desk.Customer(2)); // Telangana: inter-state
        summary = desk.Root.Find(".summary-card").TextContent;
        // Across states the full 194.40 goes to IGST and no CGST appears.
        Assert.Contains("IGST", summary);
        Assert.Contains("194.40", summary);
        Assert.DoesNotContain("CGST", summary);
    }

    [Fact]
    public async Task Unmapped_hsn_is_refused_until_mapped_in_the_dialog()
    {
        await using var desk = await OpenAsync();
        // Product 3, Engine Oil 1L, has no HSN/SAC, so creating the invoice is refused.
        await desk.AddAsync(3);
        var before = (await desk.Invoices()).Count;

        desk.Button("Create tax invoice").Click();
        desk.Root.WaitForAssertion(() => Assert.Contains(desk.Messages, m => m.Contains("Map HSN/SAC for Engine Oil 1L", StringComparison.Ordinal)));
        // The refusal happens before anything is saved.
        Assert.Equal(before, (await desk.Invoices()).Count);

        // The line's first action button opens the HSN/SAC mapping dialog.
        desk.Root.Find(".gst-line-actions button").Click();
        var dialog = desk.Root.WaitForComponent<GstHsnSacMappingDialog>();
        dialog.Find("input").Input("2710");
        desk.Button("Save HSN/SAC mapping").Click();
        desk.Root.WaitForAssertion(() => Assert.Contains("HSN: 2710", desk.Root.Find(".line-row").TextContent));

        desk.Button("Create tax invoice").Click();
        desk.Root.WaitForAssertion(() => Assert.Contains(desk.Messages, m => m.StartsWith("Invoice MC/26-27/", StringComparison.Ordinal)), TimeSpan.FromSeconds(10));
        // The mapping is saved on the product itself, not only on the bill line.
        Assert.Equal("2710", (await desk.Products()).Single(p => p.Id == 3).HsnCode);
    }

    [Fact]
    public async Task Estimate_is_printed_without_saving()
    {
        await using var desk = await OpenAsync();
        // The second document switch button puts the page into estimate mode.
        desk.Root.FindAll(".gst-doc-switch button")[1].Click();
        await desk.AddAsync(2);
        var before = (await desk.Invoices()).Count;

        desk.Button("Print premium estimate").Click();

        // Argument 0 of the latest print is the title, which ends in a space.
        desk.Root.WaitForAssertion(() => Assert.Equal("Estimate / Quotation ", desk.Prints[^1].Arguments[0]));
        Assert.Contains("EST-", (string)desk.Prints[^1].Arguments[1]!);
        // The estimate prints with an EST- number but adds no invoice.
        Assert.Equal(before, (await desk.Invoices()).Count);
    }

    [Fact]
    public async Task Credit_sale_is_refused_without_a_customer_and_past_the_credit_limit()
    {
        await using var desk = await OpenAsync();
        await desk.AddAsync(1);
        // The fourth tender is credit; with no customer picked, Create asks for one in
        // CreditCustomerPickerDialog.
        desk.Root.FindAll("button.gst-tender")[3].Click();
        var before = (await desk.Invoices()).Count;

        desk.Button("Create tax invoice").Click();
        desk.Root.WaitForComponent<CreditCustomerPickerDialog>();
        desk.Button("Cancel").Click();
        // Cancelling the picker refuses the sale with this message.
        desk.Root.WaitForAssertion(() => Assert.Contains("A confirmed customer account is required for a credit sale.", desk.Messages));

        await desk.Pick(await desk.Customer(1)); // credit limit 5,000.00
        for (var i = 0; i < 4; i++) await desk.AddAsync(1); // 5 x 1,200.00 + 18 % = 7,080.00
        desk.Button("Create tax invoice").Click();
        desk.Root.WaitForComponent<CreditCustomerPickerDialog>();
        // Accepting the customer runs the credit limit check; 7,080.00 exceeds 5,000.00, so the
        // sale is refused with a message and no invoice is added.
        desk.Button("Use this customer").Click();
        desk.Root.WaitForAssertion(() => Assert.Contains(desk.Messages, m => m.StartsWith("This customer's credit limit is", StringComparison.Ordinal)));
        Assert.Equal(before, (await desk.Invoices()).Count);
    }
}
