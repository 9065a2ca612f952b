/*
 * Builds the display data for a financial accounts page from two models: a workspace of accounts,
 * payment mappings and periods, and a report set of ledgers, statements, supplier accounts, ageing
 * rows and outstanding borrows. Nearly every member is a computed property that is evaluated again
 * on each read. Results are filtered by the selected outlet, report tab or borrow view, and lists
 * are cut into pages using 1-based page fields. Changing the borrow view clears its search and
 * risk filter and resets paging, so old criteria do not carry over.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Pages
{
    public partial class FinancialAccountsPage : ComponentBase
    {
        /// <summary>
        /// Only accounts that carry an outlet id contribute, so an outlet with no accounts never
        /// appears. Grouping by id lists each outlet once, named after its first account's
        /// OutletName, and the list is sorted by that name.
        /// </summary>
        private IEnumerable<(int Id, string Name)> Outlets => _workspace.Summary.Accounts.Where(x => x.OutletId.HasValue).GroupBy(x => x.OutletId!.Value).Select(g => (Id: g.Key, Name: g.First().OutletName)).OrderBy(x => x.Name);
        private IReadOnlyList<(int Id, string Name)> OperationOutlets => Outlets.ToList();
        private IEnumerable<FinancialAccountDto> VisibleAccounts => _workspace.Summary.Accounts.Where(x => _outletId is null || x.OutletId == _outletId);
        /// <summary>
        /// Page numbers start at 1: page 1 skips nothing, and page 3 skips 2 × AccountPageSize
        /// accounts.
        /// </summary>
        private IEnumerable<FinancialAccountDto> PagedAccounts => VisibleAccounts.Skip((_accountPage - 1) * AccountPageSize).Take(AccountPageSize);
        /// <summary>
        /// Rounds up, so 41 visible accounts with a page size of 20 give 2.05, which becomes 3
        /// pages; no accounts gives 0 pages.
        /// </summary>
        private int AccountPageCount => (int)Math.Ceiling(VisibleAccounts.Count() / (double)AccountPageSize);
        private IEnumerable<FinancialAccountDto> AssetAccounts => VisibleAccounts.Where(x => x.AccountType == "Asset" && x.IsActive);
        /// <summary>
        /// Limited to active asset accounts coded CASH or BANK, with BANK sorted ahead of CASH.
        /// </summary>
        private IEnumerable<FinancialAccountDto> CashbookAccounts => AssetAccounts.Where(x => x.Code is "CASH" or "BANK").OrderBy(x => x.Code).ThenBy(x => x.Name);
        /// <summary>
        /// Includes every active asset account except CASH, not only those coded BANK.
        /// </summary>
        private IEnumerable<FinancialAccountDto> BankAccounts => AssetAccounts.Where(x => x.Code != "CASH");
        private IEnumerable<PaymentAccountMappingDto> Mappings => _workspace.PaymentMappings
            .Where(x => _outletId is null || x.OutletId == _outletId);
        private IEnumerable<PaymentAccountMappingDto> PagedMappings => Mappings.Skip((_mappingPage - 1) * ListPageSize).Take(ListPageSize);
        private int MappingPageCount => (int)Math.Ceiling(Mappings.Count() / (double)ListPageSize);
        private IEnumerable<AccountingPeriodDto> PagedPeriods => _workspace.Periods.Skip((_periodPage - 1) * ListPageSize).Take(ListPageSize);
        private int PeriodPageCount => (int)Math.Ceiling(_workspace.Periods.Count / (double)ListPageSize);
        private IEnumerable<FinancialAccountDto> AccountsFor(int outletId) => _workspace.Summary.Accounts.Where(x => x.OutletId == outletId && x.AccountType == "Asset" && x.IsActive);
        /// <summary>
        /// Any tab other than pl, balance or cashflow, including the ageing tabs, shows the trial
        /// balance.
        /// </summary>
        private IEnumerable<FinancialReportRowDto> ReportRows => _reportTab is "pl" ? _reports.ProfitAndLoss : _reportTab is "balance" ? _reports.BalanceSheet : _reportTab is "cashflow" ? _reports.CashFlow : _reports.TrialBalance;
        private string ReportBalanceLabel => _reportTab is "pl" or "cashflow" ? "Period net" : "Closing balance";
        private string ReportPeriodLabel => $"{_from?.ToString("dd MMM yyyy") ?? "—"} to {_to?.ToString("dd MMM yyyy") ?? "—"}";
        private IEnumerable<FinancialReportRowDto> LedgerRows => _reports.TrialBalance.Where(x => x.Debit != 0 || x.Credit != 0 || x.Balance != 0);
        private decimal LedgerDebitTotal => _reports.TrialBalance.Sum(x => x.Debit);
        private decimal LedgerCreditTotal => _reports.TrialBalance.Sum(x => x.Credit);
        /// <summary>
        /// Rounded to 2 places; any value other than zero means total debits and credits differ.
        /// </summary>
        private decimal LedgerDifference => Math.Round(LedgerDebitTotal - LedgerCreditTotal, 2);
        /// <summary>
        /// Works back from the closing balance to the opening balance by removing the period's
        /// movement on the account's natural side. For an asset with balance 500, debit 300 and
        /// credit 100, the movement is 200 and the opening is 300. For income with balance 1000,
        /// credit 400 and debit 50, the opening is 650.
        /// </summary>
        private static decimal LedgerOpening(FinancialReportRowDto row)
        {
            var movement = row.AccountType is "Asset" or "Expense"
                ? row.Debit - row.Credit
                : row.Credit - row.Debit;

            return row.Balance - movement;
        }
        private static string FormatLedgerBalance(decimal balance, string accountType)
        {
            if (balance == 0) return "₹ 0.00";
            var natural = accountType is "Asset" or "Expense";
            // A positive balance sits on the natural side: an asset at 250 shows "Dr", at −250
            // shows "Cr", and a liability at 250 shows "Cr".
            var side = balance > 0 == natural ? "Dr" : "Cr";
            return $"₹ {Math.Abs(balance):N2} {side}";
        }
        private IEnumerable<FinancialReportRowDto> ProfitIncome => _reports.ProfitAndLoss.Where(x => x.AccountType == "Income" && x.Balance != 0);
        private IEnumerable<FinancialReportRowDto> ProfitExpenses => _reports.ProfitAndLoss.Where(x => x.AccountType == "Expense" && x.Balance != 0);
        private decimal TotalIncome => ProfitIncome.Sum(x => x.Balance); private decimal TotalExpenses => ProfitExpenses.Sum(x => x.Balance); private decimal NetProfit => TotalIncome - TotalExpenses;
        private IEnumerable<FinancialReportRowDto> CashFlowRows => _reports.CashFlow.Where(x => x.Debit != 0 || x.Credit != 0 || x.Balance != 0);
        private decimal CashInTotal => _reports.CashFlow.Sum(x => x.Debit);
        private decimal CashOutTotal => _reports.CashFlow.Sum(x => x.Credit);
        private decimal NetCashFlow => CashInTotal - CashOutTotal;
        /// <summary>
        /// Closing cash is taken from the CASH and BANK balance sheet rows. The opening figure
        /// below counts cash-flow debits as inflows: a closing balance of 10000, with 4000 in and
        /// 1500 out, gives an opening balance of 7500.
        /// </summary>
        private decimal ClosingCashBalance => _reports.BalanceSheet.Where(x => x.AccountCode is "CASH" or "BANK").Sum(x => x.Balance);
        private decimal OpeningCashBalance => ClosingCashBalance - NetCashFlow;
        private IEnumerable<FinancialReportRowDto> BalanceAssets => _reports.BalanceSheet.Where(x => x.AccountType == "Asset" && x.Balance != 0);
        private IEnumerable<FinancialReportRowDto> BalanceLiabilities => _reports.BalanceSheet.Where(x => x.AccountType == "Liability" && x.Balance != 0);
        private IEnumerable<FinancialReportRowDto> BalanceEquity => _reports.BalanceSheet.Where(x => x.AccountType == "Equity" && x.Balance != 0);
        private decimal TotalAssets => BalanceAssets.Sum(x => x.Balance); private decimal TotalLiabilities => BalanceLiabilities.Sum(x => x.Balance); private decimal TotalEquity => BalanceEquity.Sum(x => x.Balance); private decimal LiabilitiesAndEquity => TotalLiabilities + TotalEquity; private decimal BalanceDifference => Math.Round(TotalAssets - LiabilitiesAndEquity, 2);
        /// <summary>
        /// Suppliers owed 0.01 or less are left out, and the most recent activity comes first.
        /// </summary>
        private IEnumerable<SupplierAccountDto> PayableSupplierAccounts => _reports.SupplierAccounts.Where(x => x.OutstandingBalance > .01m).OrderByDescending(x => x.LastActivityAt).ThenBy(x => x.SupplierName);
        private SupplierAccountDto? SelectedSupplierAccount => _reports.SupplierAccounts.FirstOrDefault(x => x.SupplierId == _supplierPayment.SupplierId);
        private decimal SupplierPurchaseTotal => _reports.SupplierAccounts.Sum(x => x.TotalPurchases);
        private decimal SupplierSettledTotal => _reports.SupplierAccounts.Sum(x => x.PaidAtReceipt + x.LaterPayments);
        private decimal SupplierReturnTotal => _reports.SupplierAccounts.Sum(x => x.PurchaseReturns);
        private decimal SupplierOutstandingTotal => _reports.SupplierAccounts.Sum(x => x.OutstandingBalance);
        /// <summary>
        /// Needs positive outlet, supplier and account ids and an amount above zero and no higher
        /// than the selected supplier's outstanding balance. With no supplier matched, the limit
        /// falls to 0, so posting is never allowed.
        /// </summary>
        private bool CanPostSupplierPayment => _supplierPayment.OutletId > 0 && _supplierPayment.SupplierId > 0 && _supplierPayment.FinancialAccountId > 0 && _supplierPayment.Amount > 0 && _supplierPayment.Amount <= (SelectedSupplierAccount?.OutstandingBalance ?? 0);
        private string SupplierPaymentHelp => SelectedSupplierAccount is null ? "Select a supplier with an outstanding balance." : $"Maximum payable now: ₹{SelectedSupplierAccount.OutstandingBalance:N2}";

        /// <summary>
        /// Joins the non-blank phone number and GSTIN with " · ". If both are blank, the fallback
        /// label is shown instead; the `is var` pattern names the filtered sequence inline.
        /// </summary>
        private static string SupplierIdentity(SupplierAccountDto supplier) =>
            string.Join(" · ", new[] { supplier.PhoneNumber, supplier.Gstin }.Where(x => !string.IsNullOrWhiteSpace(x)) is var parts && parts.Any() ? parts : new[] { "Supplier master account" });

        private static string SupplierActivityIcon(string type) => type switch { "PAYMENT" => "payments", "RETURN" => "assignment_return", "PURCHASE" => "inventory_2", _ => "receipt_long" };
        private static string SupplierActivityLabel(SupplierAccountActivityDto activity) => activity.ActivityType switch { "PAYMENT" => $"Payment · {activity.DocumentNumber}", "RETURN" => $"Purchase return · {activity.DocumentNumber}", _ => $"Purchase · {activity.DocumentNumber}" };
        /// <summary>
        /// Every tab except "payable" shows receivables.
        /// </summary>
        private IEnumerable<PartyAgeingRowDto> AgeingRows => _reportTab == "payable" ? _reports.Payables : _reports.Receivables;
        private bool ShowInvoiceBorrows => _borrowView is "all" or "invoice";
        private bool ShowJobsheetBorrows => _borrowView is "all" or "jobsheet";
        private int TotalBorrowRecords => _reports.OutstandingInvoices.Count + _reports.OutstandingJobsheets.Count;
        private string BorrowSearchPlaceholder => _borrowView switch { "invoice" => "Search invoice customer or account number", "jobsheet" => "Search repair customer, mobile or jobsheet number", _ => "Search all customers, accounts, invoices or jobsheets" };
        private string BorrowViewClass(string view) => _borrowView == view ? "active" : string.Empty;
        /// <summary>
        /// The invoice figures come from the filtered outstanding range and count, while jobsheets
        /// are counted directly; the "all" view reports both.
        /// </summary>
        private string BorrowResultsLabel => _borrowView switch
        {
            "jobsheet" => $"Showing {FilteredOutstandingJobsheets.Count()} repair job(s)",
            "invoice" => $"Showing {OutstandingRangeStart}–{OutstandingRangeEnd} of {FilteredOutstandingCount} invoice customer accounts",
            _ => $"Showing {OutstandingRangeStart}–{OutstandingRangeEnd} of {FilteredOutstandingCount} invoice accounts · {FilteredOutstandingJobsheets.Count()} repair job(s)"
        };
        /// <summary>
        /// True only when a section the current view shows has at least one filtered result.
        /// </summary>
        private bool HasFilteredBorrowResults => (ShowInvoiceBorrows && FilteredOutstandingCount > 0) || (ShowJobsheetBorrows && FilteredOutstandingJobsheets.Any());
        private void SelectBorrowView(string view)
        {
            // Clearing the search and resetting the risk filter to "all" and the page keeps a
            // search meant for one view from hiding rows in the next.
            _borrowView = view; _outstandingSearch = string.Empty; _outstandingRisk = "all"; ResetOutstandingPage();
        }
    }
}
