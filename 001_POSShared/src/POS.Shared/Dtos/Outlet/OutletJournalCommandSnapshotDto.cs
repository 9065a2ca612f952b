/*
 * Carries one journal command for an outlet: its kind, operation id, amount, debit and credit
 * account codes, reference, actor and time. It also holds an optional opening amount and account,
 * supplier invoice fields, per-receipt supplier allocations and the resulting postings. A second
 * type extends the approval audit log with a sync id, a tenant and an optional approval rule.
 */
using POS.Shared.Entities;
namespace POS.Shared.Dtos;
public sealed class OutletJournalCommandSnapshotDto
{
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string Kind { get; set; } = "";
    public Guid OperationId { get; set; }
    public decimal Amount { get; set; }
    public string DebitAccountCode { get; set; } = "";
    public string CreditAccountCode { get; set; } = "";
    public string ReferenceNumber { get; set; } = "";
    public string Description { get; set; } = "";
    public DateTime OccurredAt { get; set; }
    public string Actor { get; set; } = "";
    public decimal OpeningAmount { get; set; }
    public string OpeningAccountCode { get; set; } = "";
    /// <summary>
    /// Nullable, so a command can omit the supplier sync link.
    /// </summary>
    public Guid? SupplierSyncId { get; set; }
    public string InvoiceNumber { get; set; } = "";
    public List<OutletSupplierAllocationDto> SupplierAllocations { get; set; } = new();
    public List<OutletFinancialPosting> Postings { get; set; } = new();
}
public sealed class OutletSupplierAllocationDto
{
    public Guid ReceiptSyncId { get; set; }
    public decimal Amount { get; set; }
}
/// <summary>
/// Adds sync, tenant and nullable rule ids to the inherited audit fields.
/// </summary>
public sealed class OutletApprovalAuditDto : ApprovalAuditLogDto
{
    public Guid SyncId { get; set; }
    public int ClientTenantId { get; set; }
    public int? ApprovalRuleId { get; set; }
}
