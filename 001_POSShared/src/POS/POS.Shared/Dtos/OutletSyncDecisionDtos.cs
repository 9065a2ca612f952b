/*
 * Carries sync records for outlet-side decisions and money movements: an estimate decision,
 * finance setting changes as an After row with an optional Before row, financial operations with
 * their ledger postings, and payment gateway evidence with paid amounts before and after. Each
 * record names its client tenant and outlet. The financial and gateway snapshots share one posting
 * row type with an account code, debit, credit and time.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public sealed record OutletEstimateDecisionDto(
    Guid Id,
    Guid EstimateId,
    Guid JobsheetToken,
    int ClientTenantId,
    int OutletId,
    string Decision,
    DateTime DecidedAt);

public sealed class OutletFinanceSettingSnapshotDto
{
    public string Kind { get; set; } = "";
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    /// <summary>
    /// After starts as an empty row, so it is never null on a new instance; Before stays null
    /// unless set.
    /// </summary>
    public OutletFinanceSettingRow After { get; set; } = new();
    public OutletFinanceSettingRow? Before { get; set; }
}

public sealed class OutletFinanceSettingRow
{
    public string AccountCode { get; set; } = "";
    public string PaymentMethod { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal Amount { get; set; }
    public decimal LedgerBalance { get; set; }
    public decimal Difference { get; set; }
    public string Status { get; set; } = "";
    public string Note { get; set; } = "";
    public string Actor { get; set; } = "";
    public DateTime? CompletedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public sealed class OutletFinancialSnapshotDto
{
    /// <summary>
    /// This is set to null with the null-forgiving operator, so a new instance holds null here
    /// despite the non-nullable type; assign it before reading.
    /// </summary>
    public FinancialOperationCreateDto Request { get; set; } = null!;
    public Guid OperationId { get; set; }
    public int OutletId { get; set; }
    public int ClientTenantId { get; set; }
    public string PaymentAccountCode { get; set; } = "";
    public string CounterAccountCode { get; set; } = "";
    public string Actor { get; set; } = "";
    public string ReversalReason { get; set; } = "";
    public DateTime? ReversedAt { get; set; }
    public List<OutletFinancialPosting> Postings { get; set; } = new();
}

public sealed class OutletFinancialPosting
{
    public string PostingKey { get; set; } = "";
    public string AccountCode { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public DateTime OccurredAt { get; set; }
}

public sealed record OutletGatewayEvidenceDto(
    Guid PublicId,
    long PaymentOrderId,
    int ClientTenantId,
    int OutletId,
    string DocumentType,
    Guid DocumentToken,
    decimal Amount,
    string ProviderTransactionId,
    string UtrNumber,
    DateTime ReceivedAt,
    string ConfirmedBy);

public sealed class OutletGatewaySnapshotDto
{
    /// <summary>
    /// Like Request in the financial snapshot, this is null until assigned.
    /// </summary>
    public OutletGatewayEvidenceDto Evidence { get; set; } = null!;
    public decimal BeforePaid { get; set; }
    public decimal DocumentAmount { get; set; }
    public decimal AfterPaid { get; set; }
    public List<OutletFinancialPosting> Postings { get; set; } = new();
}
