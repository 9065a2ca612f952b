/*
 * Request and result shapes for the finance area: account, transfer and manual journal requests,
 * accounting period upserts and period-close requests, an audit package result, a GSTR-2B import,
 * invoice accounting readiness, and operating expense create, filter and list payloads. The types
 * are plain property bags. Their only behavior is property defaults and the Empty factories.
 * Several requests carry a nullable ClientTenantId beside their own fields. The defaults chosen
 * here decide what a freshly constructed object holds before any caller fills it.
 */
namespace POS.Shared.Dtos;

public class FinancialAccountUpsertDto
{
    public int? ClientTenantId { get; set; }
}

public class FinancialTransferRequestDto
{
    /// <summary>
    /// Expression-bodied, so each read builds a new instance. A caller that edits the returned
    /// object never changes what the next read of Empty gives back.
    /// </summary>
    public static FinancialTransferRequestDto Empty => new();

    public int? ClientTenantId { get; set; }
    /// <summary>
    /// Defaults to the local clock time at construction, not UTC. An unset request therefore
    /// carries the moment it was created, in the machine's time zone.
    /// </summary>
    public DateTime OccurredAt { get; set; } = DateTime.Now;
    public int FromAccountId { get; set; }
    public int ToAccountId { get; set; }
    public decimal Amount { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
}

public class ManualJournalRequestDto
{
    /// <summary>
    /// Built per read in the same way as the transfer request, so each copy starts with its own two
    /// blank lines.
    /// </summary>
    public static ManualJournalRequestDto Empty => new();

    public int? ClientTenantId { get; set; }
    public DateTime OccurredAt { get; set; } = DateTime.Now;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Starts with two blank lines, each with account id 0 and zero debit and credit, so a new
    /// journal opens with two rows ready to fill. A request posted unchanged sends exactly those
    /// two empty rows.
    /// </summary>
    public List<ManualJournalLineDto> Lines { get; set; } = [new(), new()];
}

public class ManualJournalLineDto
{
    public int FinancialAccountId { get; set; }
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
    public string Memo { get; set; } = string.Empty;
}

public class AccountingPeriodUpsertDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// A flag carried beside the period data. It is false by default, so an upsert does not ask for
    /// a close unless this is set.
    /// </summary>
    public bool ClosePeriod { get; set; }
}

public class GovernedPeriodCloseDto
{
    public int? ClientTenantId { get; set; }
    public string Name { get; set; } = string.Empty;
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class FinancialAuditPackageDto
{
    public string FileName { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    /// <summary>
    /// Holds a SHA-256 digest as text next to Content, so a receiver can hash Content itself and
    /// compare the two.
    /// </summary>
    public string Sha256 { get; set; } = string.Empty;
}

public class Gstr2bImportDto
{
    public string ReturnPeriod { get; set; } = string.Empty;
    public string SourceFileName { get; set; } = string.Empty;
    public List<Gstr2bImportLineDto> Lines { get; set; } = new();
}

public class InvoiceAccountingReadinessDto
{
    /// <summary>
    /// Starts true with an empty Errors list, so an untouched result reads as ready. Code that adds
    /// an error must also clear this flag, because nothing here links the two.
    /// </summary>
    public bool IsReady { get; set; } = true;
    public List<string> Errors { get; set; } = new();
}

public class SalesReportRequestDto
{
    public string Period { get; set; } = string.Empty;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int? OutletId { get; set; }
}

public class OperatingExpenseDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string OutletName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string VendorName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    /// <summary>
    /// Present here but not on the upsert shape, so it is a value reported back rather than one a
    /// caller submits.
    /// </summary>
    public decimal TotalAmount { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
    public bool IsAccountManaged { get; set; }
    public bool IsShared { get; set; }
}

public class OperatingExpenseUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public DateTime ExpenseDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string VendorName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    /// <summary>
    /// Not echoed in OperatingExpenseDto, which carries only the PaymentMethod text.
    /// </summary>
    public int PaymentAccountId { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public string ReferenceNumber { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool IsRecurring { get; set; }
}

public class OperatingExpenseFilterDto
{
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public int? OutletId { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Search { get; set; } = string.Empty;
    /// <summary>
    /// Defaults are Take 500, PageNumber 1 and PageSize 25. Take and the paging pair are separate
    /// fields, so a default request asks for page 1 of 25 rows while also carrying a cap of 500.
    /// </summary>
    public int Take { get; set; } = 500;
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
}

public class OperatingExpenseListResultDto
{
    public List<OperatingExpenseDto> Expenses { get; set; } = new();
    public OperatingExpenseSummaryDto Summary { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
    /// <summary>
    /// Set by whoever fills the result; nothing here derives it from TotalCount and PageSize. For
    /// 60 rows at size 25, the expected 3 must be written explicitly.
    /// </summary>
    public int TotalPages { get; set; }
    public int PendingSharedCorrections { get; set; }
}
