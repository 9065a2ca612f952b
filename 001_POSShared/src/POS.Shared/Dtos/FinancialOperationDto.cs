/*
 * Defines request and result shapes for financial work: paged operation lists, money movement
 * requests with tax and contribution breakdowns, recurring expenses, budgets, receivable
 * allocations, accountant export settings, approval thresholds, reconciliations, supplier
 * payments, opening balances, statement imports and repair-job reporting. The types hold data
 * only, and the only computed members are page count and budget variance. Several request types
 * create a fresh Guid as OperationId, SyncId or ImportBatchId when constructed. Each new instance
 * therefore carries its own id unless a caller or deserialiser sets one.
 */
namespace POS.Shared.Dtos;

public class FinancialOperationPageDto
{
    public List<FinancialOperationDto> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    /// <summary>
    /// Page count rounds up: TotalCount 21 with PageSize 10 gives ceil(2.1) = 3. A PageSize of zero
    /// or less returns 0 instead of dividing by it.
    /// </summary>
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;
}

public class FinancialOperationCreateDto
{
    /// <summary>
    /// A new Guid is generated each time an instance is constructed. Reusing the same instance
    /// keeps the same id, while building a new one produces a different id.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int? StaffUserId { get; set; }
    /// <summary>
    /// OperationType is free text defaulting to "MoneyIn"; nothing in this type restricts which
    /// values are accepted.
    /// </summary>
    public string OperationType { get; set; } = "MoneyIn";
    public string Category { get; set; } = string.Empty;
    public string PartyName { get; set; } = string.Empty;
    public decimal GrossAmount { get; set; }
    public decimal DeductionAmount { get; set; }
    /// <summary>
    /// TaxTreatment defaults to "Salary". The TDS, professional tax, contribution and GST amounts
    /// below are independent figures, and no net total is computed from them here.
    /// </summary>
    public string TaxTreatment { get; set; } = "Salary";
    public decimal TdsAmount { get; set; }
    public decimal ProfessionalTaxAmount { get; set; }
    public decimal EmployeeContributionAmount { get; set; }
    public decimal EmployerContributionAmount { get; set; }
    public decimal GstAmount { get; set; }
    /// <summary>
    /// PaymentAccountId and CounterAccountId are non-nullable ints, so an account left unset
    /// arrives as 0 rather than null.
    /// </summary>
    public int PaymentAccountId { get; set; }
    public int CounterAccountId { get; set; }
    /// <summary>
    /// Defaults to the UTC time at construction, unlike the local DateTime.Today defaults used by
    /// the recurring expense, reconciliation, opening balance and statement import types.
    /// </summary>
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

/// <summary>
/// Groups the five control lists returned together for one workspace; each list starts empty rather
/// than null.
/// </summary>
public class FinancialControlWorkspaceDto
{
    public List<RecurringExpenseDto> RecurringExpenses { get; set; } = new();
    public List<FinancialBudgetDto> Budgets { get; set; } = new();
    public List<ReceivableAllocationDto> ReceivableAllocations { get; set; } = new();
    public List<AccountantIntegrationDto> AccountantIntegrations { get; set; } = new();
    public List<FinancialApprovalThresholdDto> ApprovalThresholds { get; set; } = new();
}

/// <summary>
/// A scheduled expense whose NextRunDate starts at today's local date. LastAttemptAt, FailureCount
/// and LastError are plain status fields with no logic in this type.
/// </summary>
public class RecurringExpenseDto
{
    public int Id { get; set; }
    /// <summary>
    /// Each new instance gets its own SyncId, so two freshly built expenses never share one.
    /// </summary>
    public Guid SyncId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = "OPERATING_EXPENSE";
    public decimal Amount { get; set; }
    public int PaymentAccountId { get; set; }
    public int ExpenseAccountId { get; set; }
    public string Frequency { get; set; } = "Monthly";
    public DateTime NextRunDate { get; set; } = DateTime.Today;
    public DateTime? EndDate { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public bool AutoPost { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime? LastAttemptAt { get; set; }
    public int FailureCount { get; set; }
    public string LastError { get; set; } = string.Empty;
}

public class FinancialBudgetDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int FinancialAccountId { get; set; }
    public string? AccountName { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal BudgetAmount { get; set; }
    public decimal ActualAmount { get; set; }
    /// <summary>
    /// Variance is budget minus actual, so a budget of 500 against 650 actual gives -150. The value
    /// is negative whenever actual exceeds budget.
    /// </summary>
    public decimal Variance => BudgetAmount - ActualAmount;
    public string? Note { get; set; }
}

public class ReceivableAllocationDto
{
    public long Id { get; set; }
    /// <summary>
    /// A new Guid is generated for each allocation, and AllocatedAt defaults to the UTC time at
    /// construction.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public int PaymentAccountId { get; set; }
    public DateTime AllocatedAt { get; set; } = DateTime.UtcNow;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class AccountantIntegrationDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    /// <summary>
    /// Provider and ExportFormat are free-text strings with defaults; nothing here checks them
    /// against a fixed set.
    /// </summary>
    public string Provider { get; set; } = "Tally";
    public string CompanyName { get; set; } = string.Empty;
    public string ExportFormat { get; set; } = "XML";
    public bool AutoExport { get; set; }
    public string ExternalTenantKey { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

public class FinancialApprovalThresholdDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    /// <summary>
    /// Unlike the outlet-bound requests above, OutletId is nullable here, and so is ApproverRoleId.
    /// </summary>
    public int? OutletId { get; set; }
    public string ActionCode { get; set; } = "accounts.money.pay";
    public decimal ThresholdAmount { get; set; }
    public int? ApproverRoleId { get; set; }
    public bool IsActive { get; set; } = true;
}

public class FinancialStaffDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string OutletNames { get; set; } = string.Empty;
}

/// <summary>
/// Every balance and revenue figure here is a stored value; none is computed from Accounts or
/// RecentTransactions.
/// </summary>
public class FinancialAccountSummaryDto
{
    public decimal CashBalance { get; set; }
    public decimal BankBalance { get; set; }
    public decimal OutstandingReceivableBalance { get; set; }
    public decimal CustomerAdvanceBalance { get; set; }
    public decimal SalesRevenue { get; set; }
    public decimal RepairRevenue { get; set; }
    public decimal OperatingExpenses { get; set; }
    public decimal NetOperatingResult { get; set; }
    public List<FinancialAccountDto> Accounts { get; set; } = new();
    public List<FinancialJournalDto> RecentTransactions { get; set; } = new();
}

public class BankReconciliationDto
{
    public int Id { get; set; }
    public int FinancialAccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public DateTime StatementDate { get; set; }
    public decimal LedgerBalance { get; set; }
    public decimal StatementBalance { get; set; }
    /// <summary>
    /// Difference is a settable field, not derived from LedgerBalance and StatementBalance, so
    /// whoever fills it must keep the three consistent.
    /// </summary>
    public decimal Difference { get; set; }
    /// <summary>
    /// New reconciliations start with a Status of "Draft".
    /// </summary>
    public string Status { get; set; } = "Draft";
    public string Note { get; set; } = string.Empty;
}

public class BankReconciliationSaveDto
{
    public int? ClientTenantId { get; set; }
    public int FinancialAccountId { get; set; }
    public DateTime StatementDate { get; set; } = DateTime.Today;
    public decimal StatementBalance { get; set; }
    public string Note { get; set; } = string.Empty;
    public bool Complete { get; set; }
}

public class SupplierPaymentRequestDto
{
    /// <summary>
    /// A new OperationId is generated per instance, and PaymentDate defaults to UTC now.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int SupplierId { get; set; }
    public int FinancialAccountId { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; } = DateTime.UtcNow;
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class OpeningBalanceRequestDto
{
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int FinancialAccountId { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// AsOfDate defaults to today's local date, not a UTC timestamp.
    /// </summary>
    public DateTime AsOfDate { get; set; } = DateTime.Today;
    public string Note { get; set; } = string.Empty;
}

public class BankStatementImportDto
{
    /// <summary>
    /// Each new import gets its own ImportBatchId unless the caller supplies one.
    /// </summary>
    public Guid ImportBatchId { get; set; } = Guid.NewGuid();
    public int? ClientTenantId { get; set; }
    public int FinancialAccountId { get; set; }
    public DateTime StatementDate { get; set; } = DateTime.Today;
    public List<BankStatementLineDto> Lines { get; set; } = new();
}

/// <summary>
/// All figures are stored values; GrossProfit and MarginPercent are not checked against Revenue and
/// costs here.
/// </summary>
public class JobsheetProfitabilityDto
{
    public int JobsheetId { get; set; }
    public string JobsheetNumber { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    public decimal PartsCost { get; set; }
    public decimal LabourCost { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal MarginPercent { get; set; }
}

/// <summary>
/// BalanceDue is stored separately and is not computed from RepairTotal and PaidAmount.
/// </summary>
public class OutstandingJobsheetDto
{
    public int JobsheetId { get; set; }
    public string JobsheetNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public DateTime DeliveredAt { get; set; }
    public DateTime DueDate { get; set; }
    public decimal RepairTotal { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal BalanceDue { get; set; }
}
