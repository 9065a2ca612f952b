using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using POS.Shared.Components.Pages;
using static POS.Tests.Billing.BillingHarness;

namespace POS.Tests.Billing;

public sealed class BillingPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task A_counter_sale_of_two_items_is_saved_as_an_invoice_and_its_receipt_shown()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");

        ClickCard(page, ".pos-product-card", "Paneer Tikka");
        ClickCard(page, ".pos-product-card", "Masala Chai");
        // Tapping the same card twice gives the chai a quantity of two, so the sale ends with
        // three units on two lines, which the item and line counts below expect.
        ClickCard(page, ".pos-product-card", "Masala Chai");
        // ₹315 is ₹231 for one Paneer Tikka, as in the split test, plus two chai at ₹42 each.
        // Waiting for that total also makes sure all three taps are applied before saving.
        page.WaitForAssertion(() => Assert.Contains("₹315.00", page.Find(".pos-grand-total").TextContent), TimeSpan.FromSeconds(10));
        Click(page, "Save & print");
        // Saving needs a confirmation in the dialog host. The receipt that follows shows the
        // business name, which the next wait looks for before the stored invoice is read.
        Click(pos.Dialogs, "Confirm");

        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Demo Foods", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        var invoice = (await pos.GetArrayAsync("api/invoices")).OfType<JsonObject>().Last();
        Assert.Contains(invoice["invoiceNumber"]!.GetValue<string>(), pos.Dialogs.Markup);
        Assert.Equal(2, invoice["items"]!.AsArray().Count);
        Assert.Equal(315m, invoice["grandTotal"]!.GetValue<decimal>());
        // The tax of 15 is the sum of the two GST 5% lines on the receipt, ₹11 and ₹4. These are
        // 5% of 220 and of 80, the pre-tax parts of 231 and 84.
        Assert.Equal((3, 15m), (invoice["itemCount"]!.GetValue<int>(), invoice["tax"]!.GetValue<decimal>()));
        Click(pos.Dialogs, "Print Receipt");
        // No bridge has sent a heartbeat, so printing reports the bridge offline. The job is still
        // stored, and its text is found by matching its reference number to the invoice number.
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("the Print Bridge is offline", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        var receipt = (await pos.GetArrayAsync("api/print-jobs")).OfType<JsonObject>().First(job => job["referenceNumber"]!.GetValue<string>() == invoice["invoiceNumber"]!.GetValue<string>())["textContent"]!.GetValue<string>();
        // \s+ accepts whatever spacing the receipt puts between the label and the item count.
        Assert.Matches(@"Items\s+3", receipt);
        Assert.Contains("GST 5% | ₹11.00", receipt);
        Assert.Contains("GST 5% | ₹4.00", receipt);
        // Closing the receipt must hand the page back with an empty cart, ready for the next bill.
        Click(pos.Dialogs, "Close");
        page.WaitForAssertion(() => Assert.Contains("Add items to start the bill.", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_dine_in_order_is_refused_without_a_table_then_its_KOT_is_sent()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/billing");

        // On the dine-in route nothing may start before a table is chosen. Both the KOT button and
        // a product tap are refused with a snackbar, and the cart keeps its table prompt.
        Click(page, "KOT");
        pos.WaitForSnackbar("Select a table before sending KOT.");
        Click(page, "Products");
        ClickCard(page, ".pos-product-card", "Veg Biryani");
        pos.WaitForSnackbar("Choose a table before adding dine-in items.");
        Assert.Contains("Choose a table to start the bill.", page.Markup);

        ClickCard(page, ".pos-table-card", "T3");
        ClickCard(page, ".pos-product-card", "Veg Biryani");
        // The KOT button gains a bullet while the table holds items not yet sent. Waiting for it
        // ensures the item is in the order before sending.
        page.WaitForAssertion(() => Assert.NotNull(Button(page, "KOT •")), TimeSpan.FromSeconds(10));
        Click(page, "KOT •");

        // The button reads plain KOT again once sending is done, so no unsent items remain.
        page.WaitForAssertion(() => Assert.Equal("KOT", Button(page, "KOT").TextContent.Trim()), TimeSpan.FromSeconds(10));
        var job = (await pos.GetArrayAsync("api/print-jobs")).OfType<JsonObject>().Single(item => item["tableCode"]?.GetValue<string>() == "T3");
        Assert.Equal("KOT", job["printType"]!.GetValue<string>());
        Assert.Contains("Veg Biryani x 1", job["textContent"]!.GetValue<string>());
        Click(page, "Tables");
        // On the table view the same button then carries a count of 1 for the table.
        page.WaitForAssertion(() => Assert.Equal("KOT (1)", Button(page, "KOT (").TextContent.Trim()), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_held_bill_is_recalled_into_the_cart()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");

        ClickCard(page, ".pos-product-card", "Paneer Tikka");
        // Holding stores the cart as an open held bill with the fixed reason read below, and it
        // empties the cart.
        Click(page, "Hold");
        pos.WaitForSnackbar("held");
        page.WaitForAssertion(() => Assert.Contains("Add items to start the bill.", page.Markup), TimeSpan.FromSeconds(10));
        // The hold reason is the marker that finds this test's bill among those the other tests
        // may have left.
        var held = (await pos.GetArrayAsync("api/parked-bills")).OfType<JsonObject>().Single(bill => bill["holdReason"]!.GetValue<string>() == "Held at counter");
        Assert.Equal("Open", held["status"]!.GetValue<string>());

        Click(page, "Held bills (1)");
        // Recalling loads the bill back into the cart and moves its stored status from Open to
        // Recalled, which is read back by the bill's id.
        Click(page, "Recall");

        page.WaitForAssertion(() => Assert.Contains("Paneer Tikka", page.Find(".pos-cart").TextContent), TimeSpan.FromSeconds(10));
        var recalled = await pos.Api.GetFromJsonAsync<JsonObject>($"api/parked-bills/{held["id"]}");
        Assert.Equal("Recalled", recalled!["status"]!.GetValue<string>());
    }

    [Fact]
    public async Task A_split_payment_that_does_not_cover_the_total_is_refused()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Paneer Tikka");
        // One Paneer Tikka is ₹231, so the split dialog opens with a single row prefilled at 231.
        page.WaitForAssertion(() => Assert.Contains("₹231.00", page.Find(".pos-grand-total").TextContent), TimeSpan.FromSeconds(10));

        Click(page, "Split");
        pos.Dialogs.WaitForAssertion(() => Assert.NotEmpty(pos.Dialogs.FindAll(".mud-dialog input")), TimeSpan.FromSeconds(10));
        // The row is found by its prefilled value and cut to 100, leaving 131 uncovered, so Apply
        // must refuse it.
        pos.Dialogs.FindAll(".mud-dialog input").First(input => input.GetAttribute("value") == "231").Change("100");
        Click(pos.Dialogs, "Apply");

        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Split payments must add up to ₹231.00.", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        Click(pos.Dialogs, "Cancel");
        // After cancelling, the whole total is still due, so the refused split recorded no
        // payment.
        page.WaitForAssertion(() => Assert.Contains("Balance due ₹231.00", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_manual_discount_is_saved_only_after_a_manager_approves_it()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Paneer Tikka");
        SelectCustomer(pos, page, "asha", "Asha Rao");
        Click(page, "Discount");
        pos.Dialogs.WaitForAssertion(() => Assert.NotEmpty(pos.Dialogs.FindAll(".mud-dialog input")), TimeSpan.FromSeconds(10));
        // The amount is typed and then blurred so the field commits its value before Apply. A
        // discount of 20 takes the total from 231 to 211.
        pos.Dialogs.Find(".mud-dialog input").Input("20");
        pos.Dialogs.Find(".mud-dialog input").Blur();
        Click(pos.Dialogs, "Apply");
        page.WaitForAssertion(() => Assert.Contains("₹211.00", page.Find(".pos-grand-total").TextContent), TimeSpan.FromSeconds(10));

        // With a manual discount on the bill, Charge first asks for a manager PIN.
        Click(page, "Charge");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Manager PIN", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        pos.Dialogs.Find(".mud-dialog input").Input("0000");
        Click(pos.Dialogs, "Approve");
        pos.WaitForSnackbar("The approval PIN is not valid.");
        // A rejected PIN must not lead on to the charge dialog.
        Assert.DoesNotContain("Charge bill", pos.Dialogs.Markup);

        Click(page, "Charge");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Manager PIN", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        pos.Dialogs.Find(".mud-dialog input").Input("4321");
        Click(pos.Dialogs, "Approve");
        pos.WaitForSnackbar("approved by Meera Manager");
        Click(pos.Dialogs, "Charge");
        Click(pos.Dialogs, "Done");

        var invoice = (await pos.GetArrayAsync("api/invoices")).OfType<JsonObject>().Last();
        Assert.Equal(20m, invoice["discount"]!.GetValue<decimal>());
        Assert.Equal(211m, invoice["grandTotal"]!.GetValue<decimal>());
    }

    [Fact]
    public async Task A_sales_return_is_prefilled_from_its_invoice_after_approval()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        // The sale is posted straight to the API as one line of quantity 2 at 180, so the return
        // starts from a known invoice.
        var sale = await (await pos.Api.PostAsJsonAsync("api/invoices", new
        {
            outletId = 1,
            serviceMode = "Counter Sale",
            items = new[] { new { productId = 12, quantity = 2, unitPrice = 180m } }
        })).Content.ReadFromJsonAsync<JsonObject>();

        // Opening the page with returnInvoiceId starts a return, and the return first asks for a
        // manager PIN.
        var page = pos.Open<BillingPage>($"/retail-pos?returnInvoiceId={sale!["id"]}");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Manager PIN", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        pos.Dialogs.Find(".mud-dialog input").Input("4321");
        Click(pos.Dialogs, "Approve");

        page.WaitForAssertion(() =>
        {
            Assert.Contains($"Sales return {sale["invoiceNumber"]}", page.Markup);
            Assert.Contains("Veg Biryani", page.Find(".pos-cart").TextContent);
            Assert.Equal("2", page.Find(".pos-line-qty").TextContent);
        }, TimeSpan.FromSeconds(10));
        // Pressing the first More button meets a snackbar that caps the return at the 2 units the
        // invoice sold. The click sits inside the wait, so it is retried until the button is
        // rendered.
        page.WaitForAssertion(() => page.FindAll("button[aria-label='More']").First().Click());
        pos.WaitForSnackbar("Only 2 unit(s) of Veg Biryani can be returned.");
    }

    [Fact]
    public async Task Credit_needs_a_customer_with_a_mobile_number()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Masala Chai");

        // Choosing credit with no customer opens the customer dialog. Cancelling it leaves no
        // mobile number, so credit is refused and Cash stays the selected tender, shown by its
        // filled style.
        Click(page, "Credit");
        Click(pos.Dialogs, "Cancel");

        pos.WaitForSnackbar("Add a valid customer mobile number before using credit.");
        Assert.Contains("mud-button-filled", Button(page, "Cash").ClassName);
    }

    [Fact]
    public async Task The_service_mode_from_the_address_is_normalised_and_open_orders_switch_between_table_and_takeaway()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        // The query writes the mode as take-away yet the Takeaway button becomes selected, so the
        // page maps the address form onto its own mode.
        var page = pos.OpenCounter("/billing?mode=take-away");
        page.WaitForAssertion(() => Assert.Contains("mud-button-filled", Button(page, "Takeaway").ClassName), TimeSpan.FromSeconds(10));

        Click(page, "Dine In");
        // Waiting until Dine In is no longer disabled lets the mode switch settle before a table
        // is picked.
        page.WaitForAssertion(() => Assert.False(Button(page, "Dine In").HasAttribute("disabled")), TimeSpan.FromSeconds(10));
        ClickCard(page, ".pos-table-card", "T2");
        ClickCard(page, ".pos-product-card", "Paneer Tikka");
        // The table order is stored on the server once an item is added. This wait polls it until
        // it holds exactly one line.
        await pos.WaitForDocumentAsync("api/table-orders/T2", order => order["items"]!.AsArray().Count == 1);
        // Switching to Takeaway shows an empty cart of its own, and the T2 order stays open.
        Click(page, "Takeaway");
        page.WaitForAssertion(() => Assert.Contains("Add items to start the bill.", page.Markup), TimeSpan.FromSeconds(10));
        Click(page, "Products");
        ClickCard(page, ".pos-product-card", "Masala Chai");
        page.WaitForAssertion(() => Assert.DoesNotContain("Paneer Tikka", page.Find(".pos-cart").TextContent), TimeSpan.FromSeconds(10));

        // The open-order button for T2 brings back that table's cart with its Paneer Tikka. The
        // chai added under Takeaway does not follow it.
        ClickCard(page, "button", "· Table T2");
        page.WaitForAssertion(() => Assert.Contains("Paneer Tikka", page.Find(".pos-cart").TextContent), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Masala Chai", page.Find(".pos-cart").TextContent);
    }

    [Fact]
    public async Task A_credit_sale_needs_a_reason_and_the_approvers_OTP()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Masala Chai");
        SelectCustomer(pos, page, "asha", "Asha Rao");
        Click(page, "Credit");
        // With a customer set, Credit becomes the selected tender, unlike the refused case without
        // one.
        page.WaitForAssertion(() => Assert.Contains("mud-button-filled", Button(page, "Credit").ClassName), TimeSpan.FromSeconds(10));

        Click(page, "Save");
        Click(pos.Dialogs, "Save as credit");
        // Saving on credit first asks for a reason, then for the approver's OTP.
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("needs a reason", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        pos.Dialogs.Find(".mud-dialog textarea, .mud-dialog input").Input("Regular customer");
        Click(pos.Dialogs, "Continue");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Approval OTP", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        // A malformed code is rejected with a snackbar and the bill stays unsaved.
        pos.Dialogs.Find(".mud-dialog input").Input("000000x");
        Click(pos.Dialogs, "Approve");
        pos.WaitForSnackbar("The approval OTP is not valid.");

        Click(page, "Save");
        // On the second try the dialog goes straight to the OTP, so the reason given earlier is
        // kept.
        Click(pos.Dialogs, "Save as credit");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Approval OTP", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        var otp = (await pos.GetArrayAsync("api/owner-admin/approval-otp-messages")).OfType<JsonObject>().Last();
        pos.Dialogs.Find(".mud-dialog input").Input(otp["code"]!.GetValue<string>());
        Click(pos.Dialogs, "Approve");
        Click(pos.Dialogs, "Done");

        var invoice = (await pos.GetArrayAsync("api/invoices")).OfType<JsonObject>().Last();
        Assert.Equal("Asha Rao", invoice["customerName"]!.GetValue<string>());
        // A credit sale stores nothing as paid.
        Assert.Equal(0m, invoice["paidAmount"]!.GetValue<decimal>());
        Assert.Equal(4, invoice["paymentMethod"]!.GetValue<int>());
    }

    [Fact]
    public async Task The_bill_is_assigned_to_staff_shown_on_its_ticket_and_cleared_from_its_options()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Veg Biryani");

        // The staff button opens a picker, and afterwards the button shows the chosen name.
        // Reopening it and cancelling must keep that choice.
        Click(page, "Counter Desk");
        Click(pos.Dialogs, "Meera Manager");
        Click(page, "Meera Manager");
        Click(pos.Dialogs, "Cancel");
        // The ticket view includes the assigned staff name.
        Click(page, "Ticket");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Meera Manager", pos.Dialogs.Find(".mud-dialog").TextContent), TimeSpan.FromSeconds(10));
        Click(pos.Dialogs, "Close");

        Click(page, "Options");
        // Clear bill from Options empties the cart and confirms this with a snackbar.
        Click(pos.Dialogs, "Clear bill");
        pos.WaitForSnackbar("Bill cleared.");
        page.WaitForAssertion(() => Assert.Contains("Add items to start the bill.", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_new_customer_whose_name_matches_an_existing_one_is_saved_as_new()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Masala Chai");
        Click(page, "Walk-in Customer");
        pos.Dialogs.WaitForAssertion(() => Assert.NotEmpty(pos.Dialogs.FindAll(".mud-dialog input[placeholder='Customer name']")), TimeSpan.FromSeconds(10));
        // Typing ash offers Asha Rao as a match, but Apply is pressed without choosing her, so the
        // entry is taken as a new customer.
        pos.Dialogs.Find(".mud-dialog input[placeholder='Customer name']").Input("ash");
        pos.Dialogs.Find(".mud-dialog input[inputmode='tel'], .mud-dialog input").Input("9000000001");
        pos.Dialogs.WaitForAssertion(() => Assert.Contains("Asha Rao", pos.Dialogs.Markup), TimeSpan.FromSeconds(10));
        Click(pos.Dialogs, "Apply");
        // The customer button now reads ASH, the name as the customer below is stored. Reopening
        // the dialog and cancelling leaves it unchanged.
        Click(page, "ASH");
        Click(pos.Dialogs, "Cancel");

        Click(page, "Charge");
        Click(pos.Dialogs, "Charge");
        Click(pos.Dialogs, "Done");

        // After the sale, Asha Rao still has a different number, and a separate customer named ASH
        // holds the typed number.
        var customers = (await pos.GetArrayAsync("api/customers")).OfType<JsonObject>().ToList();
        Assert.Contains(customers, customer => customer["name"]!.GetValue<string>() == "Asha Rao" && customer["phoneNumber"]!.GetValue<string>() != "9000000001");
        Assert.Contains(customers, customer => customer["phoneNumber"]!.GetValue<string>() == "9000000001" && customer["name"]!.GetValue<string>() == "ASH");
    }

    [Fact]
    public async Task An_existing_customer_stored_with_a_country_code_keeps_the_number()
    {
        await using var pos = await BillingHarness.StartAsync(standIn);
        (await pos.Api.PostAsJsonAsync("api/customers", new { name = "Kiran Shah", phoneNumber = "+91 98450 11223", isActive = true })).EnsureSuccessStatusCode();
        var page = pos.OpenCounter("/retail-pos");
        ClickCard(page, ".pos-product-card", "Masala Chai");
        SelectCustomer(pos, page, "kiran", "Kiran Shah");
        Click(page, "Charge");
        Click(pos.Dialogs, "Charge");
        Click(pos.Dialogs, "Done");

        var kiran = (await pos.GetArrayAsync("api/customers")).OfType<JsonObject>().Single(customer => customer["name"]!.GetValue<string>() == "Kiran Shah");
        Assert.Equal("+91 98450 11223", kiran["phoneNumber"]!.GetValue<string>());
    }

    /// <summary>
    /// Searches the customer dialog, taps the match card showing the full name and applies it. It
    /// then waits until the page shows a button with that name, so later steps see the customer
    /// set.
    /// </summary>
    private static void SelectCustomer(BillingHarness pos, IRenderedComponent<BillingPage> page, string search, string name)
    {
        Click(page, "Walk-in Customer");
        pos.Dialogs.WaitForAssertion(() => Assert.NotEmpty(pos.Dialogs.FindAll(".mud-dialog input[placeholder='Customer name']")), TimeSpan.FromSeconds(10));
        pos.Dialogs.Find(".mud-dialog input[placeholder='Customer name']").Input(search);
        ClickCard(pos.Dialogs, ".customer-match", name);
        Click(pos.Dialogs, "Apply");
        page.WaitForAssertion(() => Assert.NotNull(Button(page, name)), TimeSpan.FromSeconds(10));
    }
}
