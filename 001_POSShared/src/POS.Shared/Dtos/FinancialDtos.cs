/*
 * Carries the data for financial reports, the accounting workspace and period-close governance as
 * plain property containers. Every collection starts as an empty list, so a consumer can iterate
 * it without a null check even when nothing was filled in. The only logic is the computed
 * readiness flag on the governance type.
 */
namespace POS.Shared.Dtos
{
    public class FinancialReportDto
    {
        public List<FinancialReportRowDto> TrialBalance { get; set; } = new();
        public List<FinancialReportRowDto> ProfitAndLoss { get; set; } = new();
        public List<FinancialReportRowDto> BalanceSheet { get; set; } = new();
        public List<FinancialReportRowDto> CashFlow { get; set; } = new();
        public List<PartyAgeingRowDto> Receivables { get; set; } = new();
        public List<OutstandingInvoiceDto> OutstandingInvoices { get; set; } = new();
        public List<OutstandingJobsheetDto> OutstandingJobsheets { get; set; } = new();
        public List<PartyAgeingRowDto> Payables { get; set; } = new();
        public List<SupplierAccountDto> SupplierAccounts { get; set; } = new();
        public List<JobsheetProfitabilityDto> JobsheetProfitability { get; set; } = new();
    }

    public class AccountingWorkspaceDto
    {
        public FinancialAccountSummaryDto Summary { get; set; } = new();
        public List<PaymentAccountMappingDto> PaymentMappings { get; set; } = new();
        public List<AccountingPeriodDto> Periods { get; set; } = new();
        public List<BankReconciliationDto> Reconciliations { get; set; } = new();
    }

    public class FinancialGovernanceDto
    {
        public int AuditSnapshotCount { get; set; }
        /// <summary>
        /// Nullable, so the absence of any snapshot time can be expressed separately from the count
        /// above.
        /// </summary>
        public DateTime? LastAuditSnapshotAt { get; set; }
        public List<PeriodCloseProgressDto> PeriodClosings { get; set; } = new();
        public List<FinancialReadinessCheckDto> Checks { get; set; } = new();
        /// <summary>
        /// Derived on every read and never stored. With no checks it is false, so an empty list
        /// never reports ready. For example, three checks with one not ready also give false, and
        /// it is true only when at least one check exists and all of them are ready.
        /// </summary>
        public bool IsReadyToClose => Checks.Count > 0 && Checks.All(x => x.IsReady);
        public List<OutletFinancialKpiDto> OutletPerformance { get; set; } = new();
    }

    public sealed class PeriodCloseProgressDto
    {
        public string Name { get; set; } = "";
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RequiredHubs { get; set; }
        public int AcknowledgedHubs { get; set; }
    }
}
