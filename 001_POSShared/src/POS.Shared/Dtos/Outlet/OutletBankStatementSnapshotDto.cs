/*
 * Carries one bank statement import for an outlet account: a header naming the tenant, outlet,
 * account code, import batch and request hash, plus the statement rows in that batch. Each row
 * keeps debit and credit as separate amounts, along with a match status and an optional journal
 * key.
 */
using POS.Shared.Entities;
namespace POS.Shared.Dtos;
public sealed class OutletBankStatementSnapshotDto
{
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string AccountCode { get; set; } = "";
    public Guid ImportBatchId { get; set; }
    public string RequestHash { get; set; } = "";
    public List<OutletBankStatementRow> Lines { get; set; } = new();
}
/// <summary>
/// One statement row; the string fields default to empty rather than null, and only JournalKey may
/// be null.
/// </summary>
public sealed class OutletBankStatementRow
{
    public DateTime StatementDate { get; set; }
    public DateTime TransactionDate { get; set; }
    public string Description { get; set; } = "";
    public string ReferenceNumber { get; set; } = "";
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
    public string MatchStatus { get; set; } = "";
    public string? JournalKey { get; set; }
    public DateTime CreatedAt { get; set; }
}
