/*
 * Describes one entry in a supplier's account history: the kind of activity, its document, the
 * amount and when it happened.
 */
namespace POS.Shared.Dtos;

public class SupplierAccountActivityDto
{
    public string ActivityType { get; set; } = string.Empty;
    public string DocumentNumber { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public DateTime OccurredAt { get; set; }
}
