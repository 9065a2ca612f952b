/*
 * Runs the finance reports and shift screens end to end against the StandInServer fixture. Each
 * test signs in through FinanceHost, records sales and expenses with FinanceData through the same
 * API clients the app uses, then renders a page or dialog with bUnit. It then checks the markup,
 * the dialog's result or the JS download call. Report figures are checked both on the rendered
 * page and straight from InvoicesApiClient, while one test builds an HTML table with no server at
 * all. The fixture is shared by the whole class, so the report tests keep their data apart by
 * outlet and by date.
 */
using System.Globalization;
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using POS.Shared.Utilities;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

public sealed class ReportsAndShiftsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>A signed-in cashier without report permissions.</summary>
    private sealed class CashierAuth : IClientAuthService
    {
        /// <summary>
        /// Empty accessors drop every handler, so this session never signals a change.
        /// </summary>
        public event Action SessionChanged { add { } remove { } }
        public ClientSessionStatusDto SessionStatus { get; } = new() { IsAuthenticated = true };
        public Task<LoginResultDto> LoginAsync(LoginRequestDto request) => throw new NotSupportedException();
        public Task<AuthUserDto> GetCurrentUserAsync() => Task.FromResult(new AuthUserDto { UserName = "cashier", UserType = "Staff", RoleCode = "CASHIER", PermissionCodes = ["billing.create"] });
        public Task<string> GetSessionTokenAsync() => Task.FromResult(string.Empty);
        public Task RevalidateAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task LogoutAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task An_expense_and_a_cash_sale_move_the_profit_and_loss_of_today_and_of_the_month()
    {
        // Both entries are dated today at outlet 2, the outlet the report is filtered to below.
        await using var host = await SignedInAsync(standIn);
        await FinanceData.SpendAsync(host, "RENT", 8000m, DateTime.Today, outletId: 2);
        await FinanceData.SellAsync(host, DateTime.Today, 25, outletId: 2); // 25 Masala Tea at 20 (bought at 8): 500, cost 200
        var cut = host.Context.Render<ProfitLossReportsPage>(p => p.Add(x => x.PeriodRoute, "today"));
        // Waiting for the first load of the 'today' route to render means the outlet select exists
        // before Set looks for it.
        cut.WaitForAssertion(() => Assert.Contains("Masala Tea", cut.Markup));
        // Set and Click come from FinanceHost through the static using; Set is given the int
        // selects, the text Outlet and the value 2.
        Set(cut.FindComponents<MudSelect<int>>(), "Outlet", 2);
        Click(cut, "Run P&L");
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Masala Tea", cut.Markup);
            // -7,700 is 500 of sales less 200 of cost less 8,000 of rent, so the 25 of 5 % tax is
            // left out of the figure. Contains checks only the digits, so a minus sign or loss
            // label around them does not matter.
            Assert.Contains("7,700.00", cut.Find(".pl-hero-profit strong").TextContent);
        });

        // The click sits inside WaitForAssertion so it is retried until the period buttons have
        // rendered; First throws while the Month button is missing.
        cut.WaitForAssertion(() => cut.FindAll(".pl-periods button").First(b => b.TextContent.Trim() == "Month").Click());
        // The caption switches to the month name and year, formatted with the invariant culture so
        // the check does not depend on the machine's locale.
        cut.WaitForAssertion(() => Assert.Contains(DateTime.Today.ToString("MMMM yyyy", CultureInfo.InvariantCulture), cut.Find(".pl-hero-profit").TextContent));
        // Both entries are dated today, so the month total equals the day total.
        Assert.Contains("7,700.00", cut.Find(".pl-hero-profit strong").TextContent);
    }

    [Fact]
    public async Task The_profit_and_loss_counts_sales_returns_discounts_cost_and_expenses_of_the_period_and_outlet_asked()
    {
        await using var host = await SignedInAsync(standIn);
        // Forty days back always lies in an earlier calendar month, since no month has more than
        // 31 days, so neither today's nor this month's reports include these entries.
        var day = DateTime.Today.AddDays(-40);
        // Ten at 20 with a 20 discount gives gross 200 and tax 9.00 on 180, for a total of 189.
        var sale = await FinanceData.SellAsync(host, day, 10, discount: 20m);
        // Two units are returned against that sale: 40 gross, refunded 42 with tax.
        await FinanceData.SellAsync(host, day, 2, returnOf: sale.Id);
        await FinanceData.SpendAsync(host, "FUEL", 700m, day);
        var api = host.Context.Services.GetRequiredService<InvoicesApiClient>();
        // Runs a Custom-period report through the API client without the page; a null outletId
        // leaves the outlet filter unset.
        async Task<ProfitLossReportDto> Run(DateTime from, DateTime to, int? outletId = null) =>
            (await api.GetProfitLossReportAsync(new SalesReportRequestDto { Period = "Custom", FromDate = from, ToDate = to, OutletId = outletId })).Data!;

        var report = await Run(day, day);
        var summary = report.Summary;
        // Net revenue 140 = 200 gross - 40 returned - 20 discount; cost 64 = (10 - 2) x 8, so
        // returned units carry no cost.
        Assert.Equal((200m, 40m, 20m, 140m, 64m), (summary.GrossSales, summary.SalesReturns, summary.Discounts, summary.NetRevenue, summary.CostOfGoodsSold));
        // Gross profit 76 = 140 - 64 and net profit -624 = 76 - 700 of fuel. The return is counted
        // as a return, not as a second invoice.
        Assert.Equal((76m, 700m, -624m, 1, 1), (summary.GrossProfit, summary.OperatingExpenses, summary.NetProfit, summary.InvoiceCount, summary.ReturnCount));
        // The sale and its return share one product line, which carries both quantities.
        var line = Assert.Single(report.Lines);
        Assert.Equal((10, 2), (line.SoldQuantity, line.ReturnedQuantity));
        // Everything on this day went to outlet 1, so outlet 2 shows no invoices and no expenses.
        var elsewhere = (await Run(day, day, 2)).Summary;
        Assert.Equal((0, 0m), (elsewhere.InvoiceCount, elsewhere.OperatingExpenses));
        // The range starts the day after, so the return dated on that day must not be counted.
        var later = await Run(day.AddDays(1), DateTime.Today);
        Assert.Equal(0, later.Summary.ReturnCount);
        Assert.DoesNotContain(later.OperatingExpenses, x => x.Category == "Transport");
    }

    [Fact]
    public async Task Exports_the_shift_history()
    {
        await using var host = await SignedInAsync(standIn);
        // Any argument matches, and SetVoidResult completes each call at once so the export does
        // not wait on JS.
        var download = host.Context.JSInterop.SetupVoid("posPrint.downloadText", _ => true);
        download.SetVoidResult();
        var cut = host.Context.Render<ShiftHistoryReportsPage>();
        // SH-0003 in the markup shows the history has loaded before exporting.
        cut.WaitForAssertion(() => Assert.Contains("SH-0003", cut.Markup));

        Click(cut, "Excel");

        // Exactly one download: argument 0 is the file name and argument 1 the text body, which
        // includes SH-0002.
        var call = Assert.Single(download.Invocations);
        Assert.StartsWith("shift-history-", (string)call.Arguments[0]!);
        Assert.Contains("SH-0002", (string)call.Arguments[1]!);
        // Snacks comes from FinanceHost and holds the messages shown so far.
        cut.WaitForAssertion(() => Assert.Contains("Shift history Excel downloaded.", host.Snacks));
    }

    [Fact]
    public async Task Opens_a_shift_with_the_denomination_count()
    {
        await using var host = await SignedInAsync(standIn);
        // The dialog renders in host.Dialogs, so clicks and markup checks go through that
        // provider.
        var dialogs = (IDialogService)host.Context.Services.GetService(typeof(IDialogService))!;
        IDialogReference? reference = null;
        // ShowAsync runs on the provider's renderer; the reference is kept so the dialog's result
        // can be awaited after Open Shift is clicked.
        await host.Dialogs.InvokeAsync(async () => reference = await dialogs.ShowAsync<OpenShiftDialog>("Open Shift",
            new DialogParameters<OpenShiftDialog> { { x => x.OutletName, "Main Outlet" }, { x => x.CanEditOpeningCash, true } }));
        Click(host.Dialogs, "Count Denominations");
        host.Dialogs.WaitForAssertion(() => Assert.Contains("Opening Cash Denominations", host.Dialogs.Markup));

        // Indexes follow the dialog's field order: per the notes, 1 is the 500 note and 4 the 50
        // note. ValueChanged is raised directly instead of typing.
        var counts = host.Dialogs.FindComponents<MudNumericField<int>>();
        await counts[1].InvokeAsync(() => counts[1].Instance.ValueChanged.InvokeAsync(3)); // 3 x 500
        await counts[4].InvokeAsync(() => counts[4].Instance.ValueChanged.InvokeAsync(2)); // 2 x 50
        // Use Total copies 3 x 500 + 2 x 50 = 1,600 into the opening cash and writes the breakdown
        // into the notes.
        Click(host.Dialogs, "Use Total");
        host.Dialogs.WaitForAssertion(() => Assert.Contains("500 x 3, 50 x 2", host.Dialogs.Markup));
        Click(host.Dialogs, "Open Shift");

        var result = await reference!.Result;
        var opened = Assert.IsType<OpenShiftDialog.OpenShiftDialogResult>(result!.Data);
        // 1,600 = 1,500 + 100 from the two counted denominations.
        Assert.Equal(1600m, opened.OpeningCash);
        Assert.Contains("500 x 3, 50 x 2", opened.Notes);
    }

    [Fact]
    public async Task Shift_report_and_close_confirmation_render_and_confirm()
    {
        await using var host = await SignedInAsync(standIn);
        var dialogs = (IDialogService)host.Context.Services.GetService(typeof(IDialogService))!;
        // The summary is built in memory and passed as a parameter to both dialogs; the test never
        // loads a shift.
        var shift = new ShiftSummaryDto { Id = 3, ShiftNumber = "SH-0003", OutletName = "Main Outlet", Status = "Open", ExpectedCash = 9600m, TotalSales = 21000m };

        await host.Dialogs.InvokeAsync(() => dialogs.ShowAsync<ShiftReportDialog>("Shift", new DialogParameters<ShiftReportDialog> { { x => x.Shift, shift } }));
        host.Dialogs.WaitForAssertion(() => Assert.Contains("SH-0003", host.Dialogs.Markup));
        // Closing the report dialog first leaves only the confirmation in host.Dialogs, so Click
        // finds one matching button.
        await host.Dialogs.InvokeAsync(() => host.Dialogs.Instance.DismissAll());

        IDialogReference? reference = null;
        await host.Dialogs.InvokeAsync(async () => reference = await dialogs.ShowAsync<ShiftCloseConfirmDialog>("Close", new DialogParameters<ShiftCloseConfirmDialog>
        {
            { x => x.Shift, shift }, { x => x.ClosingCash, 9500m }, { x => x.CardAmount, 8400m }, { x => x.UpiAmount, 5000m }
        }));
        host.Dialogs.WaitForAssertion(() => Assert.Contains("Confirm shift closing", host.Dialogs.Markup));
        Click(host.Dialogs, "Confirm & Close Shift");
        // Confirming closes the dialog with true as its data.
        Assert.Equal(true, (await reference!.Result)!.Data);
    }

    [Fact]
    public async Task Finance_cards_and_rows_render()
    {
        await using var host = await SignedInAsync(standIn);
        // With no parameters JournalRows renders no markup at all.
        Assert.Equal(string.Empty, host.Context.Render<JournalRows>().Markup.Trim());
        // 1250.5 comes out with the rupee sign, a space, thousands grouping and two decimals.
        Assert.Contains("₹ 1,250.50", host.Context.Render<Kpi>(p => p.Add(x => x.Label, "Cash").Add(x => x.Value, 1250.5m)).Markup);
        // With no rows given, the banking-style view shows its empty-state text.
        var rows = host.Context.Render<JournalRowsView>(p => p.Add(x => x.BankingStyle, true));
        Assert.Contains("No cash or bank movement yet", rows.Markup);
    }

    [Fact]
    public void Report_tables_encode_their_cells()
    {
        var html = new StringBuilder();
        ReportHtmlTableBuilder.AppendTable(html, "Vendors & Co", ["Name"], [["<b>Tea</b>"]]);
        // The title's ampersand and the cell's tags are HTML-encoded, while the builder's own
        // section, heading and table tags are written raw.
        Assert.Equal("<section class=\"section\"><h2>Vendors &amp; Co</h2><table><thead><tr><th>Name</th></tr></thead><tbody><tr><td>&lt;b&gt;Tea&lt;/b&gt;</td></tr></tbody></table></section>", html.ToString());
    }

    [Fact]
    public async Task The_reports_page_links_each_report()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<ReportsPage>();
        foreach (var href in new[] { "/reports/profit-loss", "/reports/shift-history", "/operating-expenses", "/reports/inventory", "/accounts" })
        {
            // Find throws when no anchor has that exact href, so a missing link fails the test.
            Assert.NotNull(cut.Find($"a[href='{href}']"));
        }
    }
}

/// <summary>What the finance report tests sell and spend, through the library's clients as the counter and the expenses page do.</summary>
internal static class FinanceData
{
    /// <summary>A bill of <paramref name="quantity"/> x product (Masala Tea: 20, bought at 8; both 5 % GST), paid in full unless on credit.</summary>
    public static async Task<InvoiceDetailDto> SellAsync(FinanceHost host, DateTime date, int quantity, PaymentMethod method = PaymentMethod.Cash,
        int outletId = 1, int? customerId = null, int? returnOf = null, decimal discount = 0, int productId = 1, decimal price = 20m)
    {
        // Tax is 5 % of the discounted amount, rounded to two places: 10 x 20 - 20 = 180 gives
        // 9.00 and a total of 189. The rate is fixed and the price comes from the arguments,
        // whatever product id is passed.
        var tax = Math.Round((quantity * price - discount) * 0.05m, 2);
        var total = quantity * price - discount + tax;
        // A credit bill pays nothing and sends an empty payments list; any other method pays the
        // whole total as one payment.
        var paid = method == PaymentMethod.Credit ? 0 : total;
        // A return is the same kind of bill, flagged with the original invoice id and a refund of
        // its full total, tax included.
        var result = await host.Context.Services.GetRequiredService<InvoicesApiClient>().CreateAsync(new CreateInvoiceDto
        {
            OutletId = outletId, CustomerId = customerId, InvoiceDate = date, Discount = discount, Tax = tax, AmountPaid = paid, PaymentMethod = method,
            Payments = paid > 0 ? [new() { Amount = paid, Method = method }] : [], IsSalesReturn = returnOf is not null, OriginalInvoiceId = returnOf, RefundAmount = returnOf is null ? 0 : total,
            Items = [new() { ProductId = productId, Quantity = quantity, UnitPrice = price }]
        });
        // A failed save stops the test here with the server's message.
        Assert.True(result.IsSuccess, result.ErrorMessage);
        return result.Data!;
    }

    /// <summary>
    /// Saves one cash expense for a single outlet, using purpose as both its category and its
    /// description.
    /// </summary>
    public static async Task SpendAsync(FinanceHost host, string purpose, decimal amount, DateTime date, int outletId = 1)
    {
        var result = await host.Context.Services.GetRequiredService<OperatingExpensesApiClient>().SaveAsync(new OperatingExpenseUpsertDto
        {
            OutletId = outletId, OutletIds = [outletId], ExpenseDate = date, Category = purpose, Description = purpose, PaymentMethod = "Cash", Amount = amount
        });
        Assert.True(result.IsSuccess, result.ErrorMessage);
    }
}
