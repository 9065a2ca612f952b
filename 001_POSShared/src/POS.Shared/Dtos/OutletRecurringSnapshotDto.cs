namespace POS.Shared.Dtos;

/// <summary>
/// A recurring expense rule's full "before" and "after" images.
/// </summary>
public sealed class OutletRecurringSnapshotDto
{
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }

    /// <summary>null for a newly created rule.</summary>
    public OutletRecurringRuleRow? Before { get; set; }
    public OutletRecurringRuleRow After { get; set; } = new();
}
