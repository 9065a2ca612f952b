/*
 * Holds a bare financial account key and an operating expense record with date, description,
 * amount, tax amount, update time and SyncId.
 */
namespace POS.Shared.Entities;

public class FinancialAccount
{
    public int Id { get; set; }
}

public class OperatingExpense
{
    public int Id { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
    public DateTime ExpenseDate { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public DateTime UpdatedAt { get; set; }
}
