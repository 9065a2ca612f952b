/*
 * Tests the finance panels and the reports in three classes, each with its own StandInServer
 * fixture. FinancialPanelsTests renders FinancialOperationsPanel and FinancialPlanningPanel
 * directly, passing in the accounts read over HTTP and a single outlet, then posts, saves or
 * allocates through the panel and checks snackbars and stored data. FinancialReportsTests first
 * sells, spends or collects through FinanceData or the API clients, then reads the reports tab or
 * the reports API. ReceivableCollectionTests checks a collection that runs into an invoice already
 * settled elsewhere.
 */
using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

public sealed class FinancialPanelsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Returns accounts with their current balances; the panels take these as a parameter, and
    /// tests compare them before and after.
    /// </summary>
    private async Task<List<FinancialAccountDto>> AccountsAsync(FinanceHost host) =>
        (await host.Http.GetFromJsonAsync<FinancialAccountSummaryDto>("api/financial-accounts"))!.Accounts;

    [Fact]
    public async Task Posts_a_money_out_entry_and_refuses_a_reversal_without_a_reason()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialOperationsPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        // ELECTRICITY appearing in the markup means the panel has finished loading.
        cut.WaitForAssertion(() => Assert.Contains("ELECTRICITY", cut.Markup));

        // The Money paid mode changes which fields and purposes the form offers.
        cut.FindAll(".operation-modes button").First(b => b.TextContent.Contains("Money paid")).Click();
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount", 1200m);
        Set(cut.FindComponents<MudTextField<string>>(), "Purpose, approval or audit note", "Plumber visit");
        // Only the amount and the note are set; every other field keeps the panel's default.
        Click(cut, "POST BALANCED TRANSACTION");

        cut.WaitForAssertion(() => Assert.Contains("Balanced financial transaction posted.", host.Snacks));
        var history = await host.Http.GetFromJsonAsync<FinancialOperationPageDto>("api/financial-accounts/operations");
        var posted = history!.Items[0];
        // Items[0] is the operation just posted: a MoneyOut with a net amount of 1200, still
        // Posted.
        Assert.Equal(("MoneyOut", 1200m, "Posted"), (posted.OperationType, posted.NetAmount, posted.Status));

        // After the post, two rows offer reversal, and the first of them is clicked.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("button[title='Reverse transaction']").Count));
        cut.FindAll("button[title='Reverse transaction']")[0].Click();
        // The reverse button stays disabled while no reason has been typed.
        Assert.True(cut.FindComponents<MudButton>().Single(b => b.Markup.Contains("Reverse safely")).Instance.Disabled);
        var api = host.Context.Services.GetRequiredService<FinancialAccountsApiClient>();
        // The API also refuses a reason that is only whitespace, so the operation stays Posted.
        Assert.False((await api.ReverseFinancialOperationAsync(posted.Id, " ")).IsSuccess);
        Assert.Equal("Posted", (await host.Http.GetFromJsonAsync<FinancialOperationPageDto>("api/financial-accounts/operations"))!.Items[0].Status);
    }

    [Fact]
    public async Task Money_paid_offers_drawings_supplier_and_tax_payments()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialOperationsPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        cut.WaitForAssertion(() => Assert.Contains("ELECTRICITY", cut.Markup));
        cut.FindAll(".operation-modes button").First(b => b.TextContent.Contains("Money paid")).Click();

        // Collects the values of every select item in the Money paid mode, so the purposes are
        // checked by code rather than by label.
        var purposes = cut.FindComponents<MudSelectItem<string>>().Select(x => x.Instance.Value).ToList();
        Assert.Contains("OWNER_DRAWING", purposes);
        Assert.Contains("SUPPLIER_PAYMENT", purposes);
        Assert.Contains("TAX_PAYMENT", purposes);
    }

    [Fact]
    public async Task Saves_a_recurring_expense_and_a_budget()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialPlanningPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        // Shop rent is an existing schedule, and its appearance means the panel has loaded.
        cut.WaitForAssertion(() => Assert.Contains("Shop rent", cut.Markup));

        Set(cut.FindComponents<MudTextField<string>>(), "Schedule name", "Broadband");
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount", 999m);
        Click(cut, "Save schedule");
        // Both the snackbar and the list update are awaited, so the schedule save is complete
        // before the budget field is used.
        cut.WaitForAssertion(() => Assert.Contains("Recurring expense saved.", host.Snacks));
        cut.WaitForAssertion(() => Assert.Contains("Broadband", cut.Markup));
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Approved budget", 5000m);
        Click(cut, "Save budget");
        cut.WaitForAssertion(() => Assert.Contains("Budget saved.", host.Snacks));

        var controls = await host.Http.GetFromJsonAsync<FinancialControlWorkspaceDto>("api/financial-accounts/controls");
        // No payment account was chosen for the schedule, yet the stored schedule has one, and the
        // budget likewise has an account.
        Assert.Contains(controls!.RecurringExpenses, x => x.Name == "Broadband" && x.Amount == 999m && x.PaymentAccountId > 0);
        Assert.Contains(controls.Budgets, x => x.BudgetAmount == 5000m && x.FinancialAccountId > 0);
    }

    [Fact]
    public async Task Allocates_a_collection_to_a_credit_invoice_and_refuses_an_unknown_invoice()
    {
        await using var host = await SignedInAsync(standIn);
        // A credit sale of two items at 250 each, made through the API so the invoice is already
        // outstanding when the panel loads.
        var sale = await host.Context.Services.GetRequiredService<InvoicesApiClient>().CreateAsync(new() { OutletId = 1, PaymentMethod = PaymentMethod.Credit, Items = [new() { ProductId = 1, Quantity = 2, UnitPrice = 250m }] });
        var accounts = await AccountsAsync(host);
        // Snapshots balances by account id, so each account can be compared after the allocation.
        var before = accounts.ToDictionary(a => a.Id, a => a.Balance);
        var cut = host.Context.Render<FinancialPlanningPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));

        Set(cut.FindComponents<MudNumericField<int>>(), "Invoice ID", sale.Data!.Id);
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount received", 200m);
        Set(cut.FindComponents<MudSelect<int>>(), "Receive into", 2);
        Click(cut, "Allocate collection");
        cut.WaitForAssertion(() => Assert.Contains("Receipt allocated to invoice.", host.Snacks));
        var after = (await AccountsAsync(host)).ToDictionary(a => a.Id, a => a.Balance);
        // Receiving 200 into account 2 moves it out of account 3, the receivables, and into
        // account 2.
        Assert.Equal((before[3] - 200m, before[2] + 200m), (after[3], after[2]));

        // An unknown invoice number is refused with a message that names it.
        Set(cut.FindComponents<MudNumericField<int>>(), "Invoice ID", 9999);
        Click(cut, "Allocate collection");
        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("Invoice 9999 does not exist at this outlet.")));

        // A collection is not received into customer receivables.
        Set(cut.FindComponents<MudNumericField<int>>(), "Invoice ID", sale.Data.Id);
        Set(cut.FindComponents<MudSelect<int>>(), "Receive into", 3);
        Click(cut, "Allocate collection");
        // Receiving into account 3 is refused, so the allocation list still holds only the first
        // 200.
        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("not into customer receivables")));
        var kept = (await host.Http.GetFromJsonAsync<FinancialControlWorkspaceDto>("api/financial-accounts/controls"))!.ReceivableAllocations;
        Assert.Equal((sale.Data.InvoiceNumber, 200m), (Assert.Single(kept).InvoiceNumber, kept[0].Amount));
    }
}

/// <summary>The accounts' reports tab over what the tests sell, spend and collect: a stand-in of its own, as these change the books.</summary>
public sealed class FinancialReportsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Blazor places &lt;!--!--&gt; markers between rendered fragments. Removing them lets a check
    /// match text that spans two fragments.
    /// </summary>
    private static string Text(IRenderedComponent<FinancialAccountsPage> cut) => cut.Markup.Replace("<!--!-->", string.Empty);

    /// <summary>
    /// Opens the Reports tab, waits for its first section, then switches to the Borrow /
    /// outstanding view that lists receivables.
    /// </summary>
    private static IRenderedComponent<FinancialAccountsPage> Borrowing(FinanceHost host)
    {
        var cut = FinancialAccountsPageTests.Open(host, "Reports");
        cut.WaitForAssertion(() => Assert.Contains("Ledger summary", cut.Markup));
        Click(cut, "Borrow / outstanding");
        return cut;
    }

    [Fact]
    public async Task A_sale_and_an_expense_show_in_the_ledger_summary_profit_and_loss_balance_sheet_and_export()
    {
        await using var host = await SignedInAsync(standIn);
        // Outlet 2 receives only this rent and this sale, so once the report is filtered to outlet
        // 2 it shows exactly these figures.
        await FinanceData.SpendAsync(host, "RENT", 8000m, DateTime.Today, outletId: 2);
        await FinanceData.SellAsync(host, DateTime.Today, 25, outletId: 2); // 500 + 25 GST in cash
        // Captures the downloadTextFile JS call instead of running it; the call's second argument
        // is the CSV text.
        var download = host.Context.JSInterop.SetupVoid("downloadTextFile", _ => true);
        var cut = host.Context.Render<FinancialAccountsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Cash in hand", cut.Markup));
        // The outlet filter is set before Reports opens, so the report loads for outlet 2 only.
        Set(cut.FindComponents<MudSelect<int?>>(), "Outlet", (int?)2);
        cut.FindAll(".finance-tabs button").First(b => b.TextContent.EndsWith("Reports")).Click();

        // Retries until the rows render: sales credited 500, rent debited 8000, and ledger totals
        // that differ by zero.
        cut.WaitForAssertion(() =>
        {
            var rows = cut.FindAll("tr").Select(r => r.TextContent).ToList();
            Assert.Contains(rows, r => r.Contains("Sales revenue") && r.Contains("₹ 500.00 Cr"));
            Assert.Contains(rows, r => r.Contains("Operating expenses") && r.Contains("₹ 8,000.00 Dr"));
            Assert.Contains("Totals · difference ₹ 0.00", cut.Markup);
        });
        Click(cut, "Ledger CSV");
        // Takes the SALES income row and parses its last three columns with the invariant culture,
        // so separators do not depend on the machine.
        var sales = ((string)download.Invocations.Single().Arguments[1]!).Split('\n').Single(x => x.Contains(",SALES,Income,")).Split(',');
        Assert.Equal([0m, 500m, 500m], sales[^3..].Select(x => decimal.Parse(x, System.Globalization.CultureInfo.InvariantCulture)));

        Click(cut, "Profit & loss");
        // Net profit is 500 of sales less 8000 of rent, which is -7500.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tr").Select(r => r.TextContent), r => r.Contains("Net profit") && r.Contains("₹ -7,500.00")));
        Click(cut, "Balance sheet");
        // The balance sheet shows a difference of zero.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tr").Select(r => r.TextContent), r => r.Contains("Difference") && r.Contains("₹ 0.00")));
    }

    [Fact]
    public async Task Receivables_are_graded_by_ageing_and_filtered_by_risk()
    {
        await using var host = await SignedInAsync(standIn);
        // Two credit bills for two different customers, one 120 days old and one 10 days old,
        // which grade as Critical and Overdue.
        await FinanceData.SellAsync(host, DateTime.Today.AddDays(-120), 1, PaymentMethod.Credit, customerId: 4, productId: 11, price: 220m);
        await FinanceData.SellAsync(host, DateTime.Today.AddDays(-10), 1, PaymentMethod.Credit, customerId: 3, productId: 11, price: 220m);
        var cut = Borrowing(host);
        // Badges are made distinct and sorted, so the order of rows does not matter.
        cut.WaitForAssertion(() => Assert.Equal(["Critical", "Overdue"], cut.FindAll(".risk-badge").Select(x => x.TextContent).Distinct().Order()));

        var risk = cut.FindComponents<MudSelect<string>>().First(x => x.Instance.Label == "Risk");
        // The risk select takes a lower-case value, while the badges show capitalised text.
        await risk.InvokeAsync(() => risk.Instance.ValueChanged.InvokeAsync("critical"));
        cut.WaitForAssertion(() => Assert.Equal(["Critical"], cut.FindAll(".risk-badge").Select(x => x.TextContent).Distinct()));
        Assert.Contains("Asha Rao", cut.Markup);
    }

    [Fact]
    public async Task Collecting_an_overdue_invoice_lowers_its_ageing_bucket_and_the_overdue_share_stays_within_the_balance()
    {
        await using var host = await SignedInAsync(standIn);
        // Rahul Nair has 15 credit days: a bill of 231 from 50 days ago is 35 days overdue.
        await FinanceData.SellAsync(host, DateTime.Today.AddDays(-50), 1, PaymentMethod.Credit, customerId: 2, productId: 11, price: 220m);
        var cut = Borrowing(host);
        // 220 plus 5 % GST is 231, which sits in the 31–60 bucket.
        cut.WaitForAssertion(() => Assert.Contains("31–60: ₹ 231.00", Text(cut)));

        // Collect balance on Rahul Nair's card opens a dialog that renders in host.Dialogs, not in
        // cut.
        cut.FindAll(".mud-paper").First(p => p.TextContent.Contains("Rahul Nair"))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains("Collect balance")).Click();
        host.Dialogs.WaitForAssertion(() => Assert.Contains("1 outstanding invoice(s)", host.Dialogs.Markup));
        Set(host.Dialogs.FindComponents<MudNumericField<decimal>>(), "Amount", 100m);
        host.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Collect").Click();

        // 231 - 100 = 131, which stays in the 31–60 bucket.
        cut.WaitForAssertion(() => Assert.Contains("31–60: ₹ 131.00", Text(cut)));
        // All of the remaining 131 is overdue, so the overdue share is 100.0 % and does not exceed
        // the balance.
        Assert.Contains("100.0% of invoice balance", Text(cut));
    }

    [Fact]
    public async Task Collects_an_outstanding_repair_from_the_borrow_list()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Borrowing(host);
        // JS-1002 is an existing outstanding repair jobsheet.
        cut.WaitForAssertion(() => Assert.Contains("JS-1002", cut.Markup));

        // Wrapped in WaitForAssertion because the table may re-render between finding the row and
        // clicking its button.
        cut.WaitForAssertion(() => cut.FindAll("tr").First(r => r.TextContent.Contains("JS-1002")).QuerySelectorAll("button").First(b => b.TextContent.Contains("Collect")).Click());
        host.Dialogs.WaitForAssertion(() => Assert.Contains("Repair jobsheet", host.Dialogs.Markup));
        host.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Collect").Click();

        cut.WaitForAssertion(() => Assert.Contains("Payment collected for JS-1002. Receivable and accounts were updated.", host.Snacks));
        // Once paid, the jobsheet leaves the borrow list.
        cut.WaitForAssertion(() => Assert.DoesNotContain("JS-1002", cut.Markup));
    }

    [Fact]
    public async Task Ages_each_receivable_by_its_days_past_due_and_counts_one_not_yet_due_only_in_the_total()
    {
        await using var host = await SignedInAsync(standIn);
        // Five bills of 231 each for customer 1, one for each ageing step: today, and 10, 45, 75
        // and 120 days ago.
        foreach (var daysAgo in new[] { 0, 10, 45, 75, 120 })
        {
            await FinanceData.SellAsync(host, DateTime.Today.AddDays(-daysAgo), 1, PaymentMethod.Credit, customerId: 1, productId: 11, price: 220m);
        }

        var api = host.Context.Services.GetRequiredService<FinancialAccountsApiClient>();
        // The window covers only the last month, yet bills up to 120 days old are still aged, so
        // the from date does not limit ageing.
        var report = (await api.GetReportsAsync(null, DateTime.Today.AddMonths(-1), DateTime.Today)).Data!;
        var anita = report.Receivables.Single(x => x.PartyName == "Anita Menon");
        // Each past-due bill lands in exactly one bucket. Today's bill is not yet due, so the
        // total is 5 × 231 = 1155 while the buckets hold only four of the five.
        Assert.Equal((231m, 231m, 231m, 231m, 1155m), (anita.Days1To30, anita.Days31To60, anita.Days61To90, anita.Over90Days, anita.Total));
        Assert.Equal(5, report.OutstandingInvoices.Count(x => x.PartyId == 1 && x.BalanceDue == 231m));
        // Outlet 2 has none of these receivables.
        Assert.Empty((await api.GetReportsAsync(2, DateTime.Today.AddMonths(-1), DateTime.Today)).Data!.Receivables);
    }

    [Fact]
    public async Task A_supplier_payment_lowers_what_is_owed()
    {
        await using var host = await SignedInAsync(standIn);
        var api = host.Context.Services.GetRequiredService<FinancialAccountsApiClient>();
        Assert.True((await api.PaySupplierAsync(new SupplierPaymentRequestDto
        {
            OutletId = 1, SupplierId = 1, FinancialAccountId = 2, Amount = 12000m, PaymentDate = DateTime.Today, ReferenceNumber = "PAY-0100"
        })).IsSuccess);

        var report = (await api.GetReportsAsync(null, DateTime.Today.AddMonths(-1), DateTime.Today)).Data!;
        var supplier = Assert.Single(report.SupplierAccounts);
        // 50000 bought, 8000 paid at receipt and 12000 paid now leave 30000 still owed.
        Assert.Equal((50000m, 8000m, 12000m, 30000m), (supplier.TotalPurchases, supplier.PaidAtReceipt, supplier.LaterPayments, supplier.OutstandingBalance));
        // The first activity listed is the payment just made.
        Assert.Equal("PAY-0100", supplier.Activities[0].DocumentNumber);
        Assert.Equal(30000m, Assert.Single(report.Payables).Total);
    }
}

/// <summary>Collections change the stand-in's receivables, so they get a stand-in of their own.</summary>
public sealed class ReceivableCollectionTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Collecting_a_balance_stops_without_success_when_an_invoice_fails()
    {
        await using var host = await SignedInAsync(standIn);
        // Two credit bills of 231 each for Rahul Nair, 40 and 5 days old.
        var older = await FinanceData.SellAsync(host, DateTime.Today.AddDays(-40), 1, PaymentMethod.Credit, customerId: 2, productId: 11, price: 220m);
        var newer = await FinanceData.SellAsync(host, DateTime.Today.AddDays(-5), 1, PaymentMethod.Credit, customerId: 2, productId: 11, price: 220m);
        var cut = FinancialAccountsPageTests.Open(host, "Reports");
        cut.WaitForAssertion(() => Assert.Contains("Ledger summary", cut.Markup));
        Click(cut, "Borrow / outstanding");
        cut.WaitForAssertion(() => Assert.Contains("Rahul Nair", cut.Markup));

        // The newer invoice is settled elsewhere after the page loaded: the stand-in no longer has a balance on it.
        var invoices = host.Context.Services.GetRequiredService<InvoicesApiClient>();
        // Pays the newer bill in full after the page has loaded, so the page still shows it as
        // owed.
        Assert.True((await invoices.CollectPaymentAsync(newer.Id, new CollectInvoicePaymentDto { Amount = 231m })).IsSuccess);

        cut.FindAll(".mud-paper").First(p => p.TextContent.Contains("Rahul Nair"))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains("Collect balance")).Click();
        // The dialog still counts both invoices from the page's earlier load.
        host.Dialogs.WaitForAssertion(() => Assert.Contains("2 outstanding invoice(s)", host.Dialogs.Markup));
        host.Dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Collect").Click();

        // The collection meets the already-settled newer bill and reports that it has no balance
        // due.
        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("no balance due")));
        // The usual success message is not shown.
        Assert.DoesNotContain("Collection allocated to the oldest outstanding invoices first.", host.Snacks);
        var after = (await host.Context.Services.GetRequiredService<FinancialAccountsApiClient>().GetReportsAsync(null, DateTime.Today.AddMonths(-2), DateTime.Today)).Data!;
        // The older bill is no longer outstanding, so the collection settled it before stopping at
        // the newer one.
        Assert.DoesNotContain(after.OutstandingInvoices, x => x.InvoiceId == older.Id);
    }
}
