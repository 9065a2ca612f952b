/*
 * Totals operating expenses as amount, tax, overall total and count, with a per-category
 * breakdown.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public class OperatingExpenseSummaryDto
{
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public int Count { get; set; }
    public List<OperatingExpenseCategorySummaryDto> Categories { get; set; } = new();
}
