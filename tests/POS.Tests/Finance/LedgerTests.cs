/*
 * Exercises the StandInServer ledger through FinancialAccountsApiClient and InvoicesApiClient,
 * rendering a page only in the last test. Each test reads balances by account id, posts
 * operations, journals, sales, collections or repair payments, and asserts each account's change
 * against the figures it read first. This keeps the tests independent of whatever others sharing
 * the fixture have posted. Where exact totals are needed, the tests use dates far from the others,
 * in 2030 and 2031.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Bunit;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

/// <summary>The stand-in's ledger through the library's clients: every post moves the balances, cashbook and history read from it.</summary>
public sealed class LedgerTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>
    /// Account ids as these tests use them; the names are the tests' own labels.
    /// </summary>
    private const int Cash = 1, Bank = 2, Receivable = 3, Sales = 4, Expense = 5, Salary = 6, Payable = 7, Deductions = 10, OtherIncome = 11, RepairRevenue = 12;

    /// <summary>
    /// Builds a map from id to balance for every account, over an optional date window.
    /// </summary>
    private static async Task<Dictionary<int, decimal>> BalancesAsync(FinancialAccountsApiClient api, DateTime? from = null, DateTime? to = null) =>
        (await api.GetAsync(null, from, to)).Data!.Accounts.ToDictionary(a => a.Id, a => a.Balance);

    /// <summary>
    /// The caller owns the returned host and disposes it through an await using discard.
    /// </summary>
    private static async Task<(FinanceHost Host, FinancialAccountsApiClient Api)> OpenAsync(StandInServer standIn)
    {
        var host = await SignedInAsync(standIn);
        return (host, host.Context.Services.GetRequiredService<FinancialAccountsApiClient>());
    }

    /// <summary>
    /// Every operation is for outlet 1 under category OTHER, with the type as its note so the rows
    /// can be told apart.
    /// </summary>
    private static FinancialOperationCreateDto Operation(string type, decimal amount, int paidFrom, int counter) => new()
    {
        OutletId = 1, OperationType = type, Category = "OTHER", GrossAmount = amount, PaymentAccountId = paidFrom, CounterAccountId = counter, Note = type
    };

    [Fact]
    public async Task A_receipt_and_a_payment_move_cash_and_show_in_the_cashbook_and_history()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var before = await BalancesAsync(api);

        Assert.True((await api.PostFinancialOperationAsync(Operation("MoneyIn", 777m, Cash, OtherIncome))).IsSuccess);
        Assert.True((await api.PostFinancialOperationAsync(Operation("MoneyOut", 333m, Cash, Expense))).IsSuccess);

        var after = await BalancesAsync(api);
        // Cash gains 777 and loses 333, a net of 444. Other income rises by 777 and expense by
        // 333, so both show as positive balances.
        Assert.Equal((before[Cash] + 444m, before[OtherIncome] + 777m, before[Expense] + 333m), (after[Cash], after[OtherIncome], after[Expense]));
        var cashbook = (await api.GetTransactionsAsync(null, Cash, null, DateTime.Today, DateTime.Today, 1, 25)).Data!;
        // The cashbook lists newest first, so the 333 payment comes before the 777 receipt.
        Assert.Equal([333m, 777m], cashbook.Items.Take(2).Select(x => x.DisplayAmount));
        // The cashbook's closing balance equals the cash balance read up to today.
        Assert.Equal((await BalancesAsync(api, null, DateTime.Today))[Cash], cashbook.AccountSummaries.Single().ClosingBalance);
        var history = (await api.GetOperationsAsync(null, null, DateTime.Today, DateTime.Today, 1, 10)).Data!;
        // The history is also listed newest first.
        Assert.Equal(["MoneyOut", "MoneyIn"], history.Items.Take(2).Select(x => x.OperationType));
    }

    [Fact]
    public async Task Payroll_posts_net_pay_and_deductions_and_its_reversal_posts_the_opposite()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var before = await BalancesAsync(api);
        // Gross pay of 20000 for staff user 2, with 1000 TDS and 200 professional tax set on the
        // next line.
        var payroll = Operation("Payroll", 20000m, Bank, Salary);
        (payroll.StaffUserId, payroll.TdsAmount, payroll.ProfessionalTaxAmount) = (2, 1000m, 200m);

        Assert.True((await api.PostFinancialOperationAsync(payroll)).IsSuccess);
        var paid = await BalancesAsync(api);
        // The bank pays out the net 20000 - 1000 - 200 = 18800, salary takes the full 20000, and
        // deductions hold 1200.
        Assert.Equal((before[Bank] - 18800m, before[Salary] + 20000m, before[Deductions] + 1200m), (paid[Bank], paid[Salary], paid[Deductions]));
        var posted = (await api.GetOperationsAsync(null, "Payroll", null, null, 1, 10)).Data!.Items[0];
        Assert.Equal(("Lakshmi Rao", 18800m), (posted.StaffName, posted.NetAmount));

        // The reversal takes a reason and restores all three balances exactly.
        Assert.True((await api.ReverseFinancialOperationAsync(posted.Id, "Wrong month")).IsSuccess);
        var reversed = await BalancesAsync(api);
        Assert.Equal((before[Bank], before[Salary], before[Deductions]), (reversed[Bank], reversed[Salary], reversed[Deductions]));
        // A second reversal of the same operation is refused.
        Assert.False((await api.ReverseFinancialOperationAsync(posted.Id, "Again")).IsSuccess);
    }

    [Fact]
    public async Task Transfers_without_two_accounts_or_an_amount_are_refused_with_a_message()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var before = await BalancesAsync(api);

        // A missing source, the same source and target, and no amount are each refused with their
        // own message.
        var none = await api.TransferAsync(new() { ToAccountId = Bank, Amount = 10m });
        var same = await api.TransferAsync(new() { FromAccountId = Cash, ToAccountId = Cash, Amount = 10m });
        var zero = await api.TransferAsync(new() { FromAccountId = Cash, ToAccountId = Bank });

        Assert.Contains("Choose the account to move money from", none.ErrorMessage);
        Assert.Contains("same account", same.ErrorMessage);
        Assert.Contains("more than zero", zero.ErrorMessage);
        // Dictionary equality compares every account's balance, so none of the refused transfers
        // moved anything.
        Assert.Equal(before, await BalancesAsync(api));
    }

    [Fact]
    public async Task A_balanced_journal_an_opening_balance_and_a_supplier_payment_post_to_their_accounts()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var before = await BalancesAsync(api);

        // Debits of 900 equal credits of 900, so the journal posts.
        var journal = new ManualJournalRequestDto { Description = "Salary accrual", Lines = [new() { FinancialAccountId = Salary, DebitAmount = 900m }, new() { FinancialAccountId = Payable, CreditAmount = 900m }] };
        Assert.True((await api.JournalAsync(journal)).IsSuccess);
        Assert.True((await api.SetOpeningBalanceAsync(new() { FinancialAccountId = Cash, Amount = 30000m })).IsSuccess);
        // After two calls of 30000, cash ends only 5000 higher, so the amount sets the opening
        // balance rather than adding to cash.
        Assert.True((await api.SetOpeningBalanceAsync(new() { FinancialAccountId = Cash, Amount = 30000m })).IsSuccess);
        Assert.True((await api.PaySupplierAsync(new() { OutletId = 1, SupplierId = 1, FinancialAccountId = Bank, Amount = 2000m })).IsSuccess);

        var after = await BalancesAsync(api);
        Assert.Equal(before[Salary] + 900m, after[Salary]);
        Assert.Equal(before[Cash] + 5000m, after[Cash]);
        // Payable gains 900 from the journal and loses 2000 to the supplier payment, and the bank
        // pays out that 2000.
        Assert.Equal((before[Payable] + 900m - 2000m, before[Bank] - 2000m), (after[Payable], after[Bank]));
        var accounts = (await api.GetAsync()).Data!.Accounts;
        // Asset and expense balances sum to the same as all other account types, so the books stay
        // balanced after every post above.
        Assert.Equal(accounts.Where(a => a.AccountType is "Asset" or "Expense").Sum(a => a.Balance), accounts.Where(a => a.AccountType is not ("Asset" or "Expense")).Sum(a => a.Balance));
    }

    [Fact]
    public async Task A_sale_credits_revenue_and_a_collection_moves_its_receivable_to_the_bank()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var invoices = host.Context.Services.GetRequiredService<InvoicesApiClient>();
        var before = await BalancesAsync(api);

        // Two items at 250 on credit: 500 of sales.
        var sale = await invoices.CreateAsync(new() { OutletId = 1, PaymentMethod = PaymentMethod.Credit, Items = [new() { ProductId = 1, Quantity = 2, UnitPrice = 250m }] });
        Assert.Equal(525m, (await BalancesAsync(api))[Receivable] - before[Receivable]); // 500 and 5 % GST
        // 600 is more than the 525 due, so the payment is refused and nothing moves.
        Assert.False((await invoices.CollectPaymentAsync(sale.Data!.Id, new() { Amount = 600m, Method = PaymentMethod.Upi })).IsSuccess);
        // A 200 UPI collection at outlet 1 lands in the bank account.
        Assert.True((await invoices.CollectPaymentAsync(sale.Data!.Id, new() { Amount = 200m, Method = PaymentMethod.Upi })).IsSuccess);

        var after = await BalancesAsync(api);
        // Receivables end 525 - 200 = 325 above the start, sales are up 500, and the bank is up
        // 200.
        Assert.Equal((before[Sales] + 500m, before[Receivable] + 325m, before[Bank] + 200m), (after[Sales], after[Receivable], after[Bank]));
        var today = (await api.GetAsync(null, DateTime.Today, DateTime.Today)).Data!;
        var tomorrow = (await api.GetAsync(null, DateTime.Today.AddDays(1), DateTime.Today.AddDays(1))).Data!;
        // At least 500, because other tests sharing the fixture may also sell today; tomorrow has
        // no sales at all.
        Assert.True(today.SalesRevenue >= 500m);
        Assert.Equal(0m, tomorrow.SalesRevenue);
    }

    [Fact]
    public async Task A_payment_routing_sends_sales_to_its_account_and_a_reconciliation_compares_the_ledger()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var invoices = host.Context.Services.GetRequiredService<InvoicesApiClient>();
        // Routes outlet 2's UPI takings into cash instead of the bank.
        Assert.True((await api.SaveMappingAsync(new() { OutletId = 2, PaymentMethod = "Upi", FinancialAccountId = Cash })).IsSuccess);
        Assert.Equal("Cash in hand", (await api.GetWorkspaceAsync(2)).Data!.PaymentMappings.Single(m => m.PaymentMethod == "Upi").AccountName);
        var before = await BalancesAsync(api);

        await invoices.CreateAsync(new() { OutletId = 2, PaymentMethod = PaymentMethod.Upi, AmountPaid = 120m, Items = [new() { ProductId = 1, Quantity = 1, UnitPrice = 120m }] });
        // The 120 UPI sale at outlet 2 raises cash and leaves the bank unchanged.
        Assert.Equal((before[Cash] + 120m, before[Bank]), ((await BalancesAsync(api))[Cash], (await BalancesAsync(api))[Bank]));

        var ledger = (await BalancesAsync(api, null, DateTime.Today))[Bank];
        // A statement 50 below the ledger is stored as a Draft with a difference of -50, the
        // statement minus the ledger.
        Assert.True((await api.ReconcileAsync(new() { FinancialAccountId = Bank, StatementDate = DateTime.Today, StatementBalance = ledger - 50m })).IsSuccess);
        // Reconciliations[0] is the reconciliation just saved.
        var reconciliation = (await api.GetWorkspaceAsync()).Data!.Reconciliations[0];
        Assert.Equal((ledger, -50m, "Draft"), (reconciliation.LedgerBalance, reconciliation.Difference, reconciliation.Status));
    }

    [Fact]
    public async Task A_closed_period_makes_the_invoice_readiness_refuse_until_its_close_is_cancelled()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var invoices = host.Context.Services.GetRequiredService<InvoicesApiClient>();
        // A date in 2030, inside the period below and away from the dates other tests post on.
        var date = new DateTime(2030, 1, 15);

        Assert.True((await api.SavePeriodAsync(new() { Name = "Jan 2030", StartDate = new(2030, 1, 1), EndDate = new(2030, 1, 31), ClosePeriod = true })).IsSuccess);
        var period = (await api.GetWorkspaceAsync()).Data!.Periods.Single(p => p.Name == "Jan 2030");
        // A cash invoice dated inside the closed period is not ready, and its single error names
        // the period.
        var refused = (await invoices.GetAccountingReadinessAsync(1, date, [PaymentMethod.Cash])).Data!;
        Assert.Equal("Closed", period.Status);
        Assert.False(refused.IsReady);
        Assert.Contains("closed accounting period Jan 2030", Assert.Single(refused.Errors));

        // Saving the period again without ClosePeriod cancels the close and reopens it.
        Assert.True((await api.SavePeriodAsync(new() { Id = period.Id, Name = period.Name, StartDate = period.StartDate, EndDate = period.EndDate })).IsSuccess);
        Assert.Equal("Open", (await api.GetWorkspaceAsync()).Data!.Periods.Single(p => p.Id == period.Id).Status);
        Assert.True((await invoices.GetAccountingReadinessAsync(1, date, [PaymentMethod.Cash])).Data!.IsReady);
        // A period given only a start date is refused.
        Assert.False((await api.SavePeriodAsync(new() { StartDate = date })).IsSuccess);
    }

    [Fact]
    public async Task Governance_fails_on_an_open_shift_and_planning_reads_budget_actuals_from_the_postings()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        // March 2031, so the budget's actual figure counts only the spend posted below.
        var (from, to) = (new DateTime(2031, 3, 1), new DateTime(2031, 3, 31));
        // Posts an open shift straight to the shifts endpoint so the governance checks can find
        // it.
        await host.Http.PostAsJsonAsync("api/shifts", new { outletId = 1, status = "Open", openedAt = from, openingCash = 500 });

        var governance = (await api.GetGovernanceAsync(null, from, to)).Data!;
        Assert.False(governance.Checks.Single(c => c.Title == "No open shifts").IsReady);
        // The governed close is refused while the open-shift check is failing.
        Assert.False((await api.ClosePeriodGovernedAsync(new() { Name = "Mar 2031", StartDate = from, EndDate = to })).IsSuccess);

        Assert.True((await api.SaveBudgetAsync(new() { OutletId = 1, FinancialAccountId = Expense, PeriodStart = from, PeriodEnd = to, BudgetAmount = 5000m })).IsSuccess);
        var spend = Operation("MoneyOut", 1500m, Cash, Expense);
        spend.OccurredAt = from.AddDays(3);
        Assert.True((await api.PostFinancialOperationAsync(spend)).IsSuccess);
        // The budget's actual figure is read from postings: the 1500 spent on 4 March.
        var budget = (await api.GetControlsAsync(null)).Data!.Budgets.Single(b => b.PeriodStart == from);
        Assert.Equal(("Operating expenses", 1500m), (budget.AccountName, budget.ActualAmount));
        // A schedule with an amount but no name is refused.
        Assert.Contains("needs a name and an amount", (await api.SaveRecurringExpenseAsync(new() { Amount = 100m })).ErrorMessage);
    }

    [Fact]
    public async Task A_delivered_repair_and_its_collections_post_repair_revenue_and_cash_and_the_trial_balance_balances()
    {
        var (host, api) = await OpenAsync(standIn);
        await using var _ = host;
        var before = await BalancesAsync(api);

        (await host.Http.PostAsJsonAsync("api/jobsheets/deliver", new JobsheetDeliveryRequestDto { JobsheetId = 1, CashAmount = 2000m, IsOutstanding = true })).EnsureSuccessStatusCode();
        (await host.Http.PostAsJsonAsync("api/jobsheets/collect-outstanding", new JobsheetReceivablePaymentDto { JobsheetId = 2, Amount = 500m })).EnsureSuccessStatusCode();

        var after = await BalancesAsync(api);
        // After jobsheet 1 is delivered with 2000 in cash and 500 is collected on jobsheet 2,
        // repair revenue rises by 3500, cash by 3000 and receivables by a net 500.
        Assert.Equal((before[RepairRevenue] + 3500m, before[Cash] + 500m + 2000m + 500m, before[Receivable] + 1000m - 500m), (after[RepairRevenue], after[Cash], after[Receivable]));
        var cut = FinancialAccountsPageTests.Open(host, "Overview");
        // The overview card shows repair revenue formatted as N2, matched after stripping Blazor's
        // markers.
        cut.WaitForAssertion(() => Assert.Contains($"Repair revenue</b><small>Jobsheets</small></div><strong>₹ {after[RepairRevenue]:N2}", cut.Markup.Replace("<!--!-->", string.Empty)));
        // Starting from DateTime.MinValue, the trial balance covers every posting, and its debit
        // and credit columns sum to the same amount.
        var trial = (await api.GetReportsAsync(null, DateTime.MinValue, DateTime.Today)).Data!.TrialBalance;
        Assert.Equal(trial.Sum(r => r.Debit), trial.Sum(r => r.Credit));
    }
}
