/*
 * Read models for financial reports and ledgers: accounting periods with a text status, bank
 * statement lines, accounts with balances, cashbook summaries, operation history, readiness
 * checks, report rows, outlet KPIs, outstanding invoices, party ageing buckets, payment method
 * mappings, supplier statements with activity lists, and expense and profit-and-loss breakdowns.
 * Money is decimal throughout. Account and outlet names often travel as display text beside their
 * ids, so a screen can render rows without further lookups.
 */
namespace POS.Shared.Dtos;

public class AccountingPeriodDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Status is free text defaulting to "Open", so a new object reads as open until set.
    /// Comparisons against it depend on exact spelling.
    /// </summary>
    public string Status { get; set; } = "Open";
}

public class BankStatementLineDto
{
    public DateTime TransactionDate { get; set; }
    public string Description { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    /// <summary>
    /// Debit and credit are separate columns rather than one signed amount. A line with DebitAmount
    /// 250 and CreditAmount 0 nets to -250 when read as credits minus debits.
    /// </summary>
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
}

public class FinancialAccountDto
{
    public int Id { get; set; }
    /// <summary>
    /// The nullable outlet id lets an account exist without an outlet. In that case OutletName
    /// stays at its empty default unless set.
    /// </summary>
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public decimal Balance { get; set; }
    public bool IsActive { get; set; }
    public bool IsSystem { get; set; }
}

public class FinancialCashbookAccountSummaryDto
{
    public int FinancialAccountId { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public decimal MoneyIn { get; set; }
    public decimal MoneyOut { get; set; }
    /// <summary>
    /// Stored, not derived from MoneyIn and MoneyOut. With an opening of 1000, money in of 500 and
    /// money out of 200, the consistent value is 1300.
    /// </summary>
    public decimal ClosingBalance { get; set; }
}

public class FinancialOperationDto
{
    /// <summary>
    /// Uses a 64-bit id, unlike the int ids on most other types here.
    /// </summary>
    public long Id { get; set; }
    public string OperationType { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public DateTime OccurredAt { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string StaffName { get; set; } = string.Empty;
    public string PartyName { get; set; } = string.Empty;
    public string ReferenceNumber { get; set; } = string.Empty;
    public decimal NetAmount { get; set; }
}

public class FinancialReadinessCheckDto
{
    public bool IsReady { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
}

public class FinancialReportRowDto
{
    public string AccountName { get; set; } = string.Empty;
    public string AccountCode { get; set; } = string.Empty;
    public string AccountType { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    /// <summary>
    /// Balance sits beside Debit and Credit rather than being derived. Read as debit minus credit,
    /// Debit 800 and Credit 300 give 500.
    /// </summary>
    public decimal Balance { get; set; }
}

public class OutletFinancialKpiDto
{
    public string OutletName { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    public decimal Expenses { get; set; }
    /// <summary>
    /// Stored next to Revenue and Expenses. The consistent value is Revenue minus Expenses, for
    /// example 12000 - 9500 = 2500.
    /// </summary>
    public decimal NetResult { get; set; }
}

public class OutstandingInvoiceDto
{
    public int InvoiceId { get; set; }
    public int PartyId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public DateTime InvoiceDate { get; set; }
    public DateTime DueDate { get; set; }
    public decimal InvoiceTotal { get; set; }
    public decimal PaidAmount { get; set; }
    /// <summary>
    /// Stored, not computed. A consistent row has it equal to InvoiceTotal minus PaidAmount: a
    /// total of 5000 with 1800 paid leaves 3200.
    /// </summary>
    public decimal BalanceDue { get; set; }
    public decimal CreditLimit { get; set; }
}

public class PartyAgeingRowDto
{
    public int PartyId { get; set; }
    public string PartyName { get; set; } = string.Empty;
    public decimal Days1To30 { get; set; }
    public decimal Days31To60 { get; set; }
    public decimal Days61To90 { get; set; }
    public decimal Over90Days { get; set; }
    /// <summary>
    /// Stored alongside the four day buckets. A consistent row equals their sum, for example 100 +
    /// 0 + 250 + 50 = 400.
    /// </summary>
    public decimal Total { get; set; }
}

public class PaymentAccountMappingDto
{
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public int FinancialAccountId { get; set; }
    /// <summary>
    /// Text, so mapping lookups must match its spelling exactly. A null OutletId leaves the mapping
    /// unbound to any single outlet.
    /// </summary>
    public string PaymentMethod { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
}

public class SupplierAccountDto
{
    public int SupplierId { get; set; }
    public string SupplierName { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Gstin { get; set; } = string.Empty;
    public decimal TotalPurchases { get; set; }
    public decimal PaidAtReceipt { get; set; }
    public decimal LaterPayments { get; set; }
    public decimal PurchaseReturns { get; set; }
    /// <summary>
    /// Stored rather than computed from the other columns. Taking the three deductions off
    /// purchases, 10000 - 4000 - 3000 - 500 leaves 2500.
    /// </summary>
    public decimal OutstandingBalance { get; set; }
    public DateTime? LastActivityAt { get; set; }
    public List<SupplierAccountActivityDto> Activities { get; set; } = new();
}

public class OperatingExpenseCategorySummaryDto
{
    /// <summary>
    /// Same fields as ProfitLossExpenseCategoryDto but a separate type, so each can change alone. A
    /// row with Amount 1000 and TaxAmount 180 carries TotalAmount 1180.
    /// </summary>
    public string Category { get; set; } = string.Empty;
    public int Count { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
}

public class ProfitLossExpenseCategoryDto
{
    public string Category { get; set; } = string.Empty;
    public int Count { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
}

public class ProfitLossLineDto
{
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public int SoldQuantity { get; set; }
    public int ReturnedQuantity { get; set; }
    public decimal NetRevenue { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    /// <summary>
    /// Stored, like GrossProfit. NetRevenue 1200 less CostOfGoodsSold 900 gives GrossProfit 300,
    /// and 300 over 1200 gives a margin of 25.
    /// </summary>
    public decimal MarginPercent { get; set; }
}
