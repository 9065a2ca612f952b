/*
 * Data shapes for correcting or cancelling an expense that is split across outlets. A request
 * carries the new figures, a reason and the ExpectedUpdatedAt value it was based on. A correction
 * pairs the expense before and after, with one part per outlet. The view and application records
 * tie a correction to outlet ids.
 */
using System.Text.Json.Serialization;
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public sealed class SharedExpenseCorrectionRequest
{
    /// <summary>
    /// Each new instance gets a fresh id unless the caller or the deserializer overwrites it.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public Guid ExpenseId { get; set; }
    public DateTime ExpectedUpdatedAt { get; set; }
    public decimal Amount { get; set; }
    public decimal TaxAmount { get; set; }
    public DateTime ExpenseDate { get; set; }
    public string Description { get; set; } = "";
    public string Reason { get; set; } = "";
    public bool CancelExpense { get; set; }
}

public sealed record SharedExpensePart(
    int OutletId,
    decimal BeforeAmount,
    decimal BeforeTax,
    decimal AfterAmount,
    decimal AfterTax,
    Guid? PreviousOperationId,
    List<OutletFinancialPosting> OriginalPostings);
public sealed class SharedExpenseCorrection
{
    public Guid OperationId { get; set; }
    public OperatingExpense Before { get; set; } = new();
    public OperatingExpense After { get; set; } = new();
    public string Reason { get; set; } = "";
    public string RequestedBy { get; set; } = "";
    public List<SharedExpensePart> Parts { get; set; } = [];
}

public sealed record SharedExpenseCorrectionView(
    SharedExpenseCorrection Correction,
    List<int> AppliedOutlets,
    string Status,
    string? LastError);

public sealed record SharedExpenseApplication(SharedExpenseCorrection Correction, int OutletId);
