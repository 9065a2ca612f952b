namespace POS.Shared.Dtos;

public class FinancialJournalDto
{
    public long Id { get; set; }
    public int? OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string ReferenceType { get; set; } = string.Empty;
    public int ReferenceId { get; set; }
    public DateTime OccurredAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public int FinancialAccountId { get; set; }
    public string AccountCode { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public decimal DebitAmount { get; set; }
    public decimal CreditAmount { get; set; }
    public decimal MoneyInAmount { get; set; }
    public decimal MoneyOutAmount { get; set; }
    public decimal RunningBalance { get; set; }
    /// <summary>
    /// Represents the single cash amount to use for UI consumers that only want
    /// the movement amount. The larger side covers both ordinary cash legs and
    /// reversal legs where debits and credits are intentionally swapped.
    /// </summary>
    public decimal DisplayAmount => Math.Max(Math.Max(MoneyInAmount, MoneyOutAmount), Math.Max(DebitAmount, CreditAmount));
    public string MovementLabel => MoneyInAmount > 0 && MoneyOutAmount > 0 ? "Transfer"
        : MoneyInAmount > 0 ? "Money in"
        : MoneyOutAmount > 0 ? "Money out"
        : Description.Contains("revers", StringComparison.OrdinalIgnoreCase) ? "Reversal"
        : ReferenceType == "Invoice" ? "Revenue posted"
        : "Journal posted";
}
