/*
 * Holds one accounting journal entry for a tenant, and optionally an outlet, with its debit and
 * credit lines in Lines. The entry points back to its source through a string ReferenceType and an
 * int ReferenceId, not through a typed reference, and carries a PostingKey, a description and two
 * timestamps, OccurredAt and CreatedAt.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class FinancialJournal
    {
        public long Id { get; set; }
        public int ClientTenantId { get; set; }
        public int? OutletId { get; set; }
        public Guid TransactionGroupId { get; set; }
        [Required] public string ReferenceType { get; set; } = string.Empty;
        public int ReferenceId { get; set; }
        [Required] public string PostingKey { get; set; } = string.Empty;
        [Required] public string Description { get; set; } = string.Empty;
        public DateTime OccurredAt { get; set; }
        [Required] public string CreatedBy { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public ICollection<FinancialJournalLine> Lines { get; set; } = new List<FinancialJournalLine>();
    }
}
