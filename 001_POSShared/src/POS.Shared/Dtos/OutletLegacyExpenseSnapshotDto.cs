using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// Immutable pre/post delta for edits to already-settled expenses. Replays
/// subtract the stored before rows for the targeted expense and add the after
/// rows. Postings require a feature-created marker; a row missing it cannot
/// be mistaken for user data at an outlet tenant.
/// </summary>
public sealed class OutletLegacyExpenseSnapshotDto
{
    public OperatingExpense Before { get; set; } = new();
    public OperatingExpense After { get; set; } = new();
    public List<OutletFinancialPosting> Postings { get; set; } = [];
}
