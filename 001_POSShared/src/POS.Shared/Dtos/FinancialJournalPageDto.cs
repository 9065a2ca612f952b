/*
 * Holds one page of journal rows with per-account summaries; TotalPages rounds up, so 51 rows at
 * 25 per page give 3.
 */
namespace POS.Shared.Dtos;

public class FinancialJournalPageDto
{
    public List<FinancialJournalDto> Items { get; set; } = new();
    public List<FinancialCashbookAccountSummaryDto> AccountSummaries { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;
}
