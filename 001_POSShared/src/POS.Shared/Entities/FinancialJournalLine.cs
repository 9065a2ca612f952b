/*
 * One line of a journal entry, linked to its header by FinancialJournalId and to a
 * FinancialAccount. The amount is held in separate DebitAmount and CreditAmount columns, and both
 * reference properties are nullable, so they can be left unset.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class FinancialJournalLine
    {
        public long Id { get; set; }
        public long FinancialJournalId { get; set; }
        public int FinancialAccountId { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        [Required] public string Memo { get; set; } = string.Empty;
        public FinancialJournal? FinancialJournal { get; set; }
        public FinancialAccount? FinancialAccount { get; set; }
    }
}
