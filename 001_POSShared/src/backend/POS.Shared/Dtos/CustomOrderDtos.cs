namespace POS.Shared.Dtos;

/// <summary>
/// Last four members default to empty or zero, so callers can omit them; balance is passed in as
/// given, not computed from total and paid.
/// </summary>
public sealed record CustomOrderSummary(
    Guid Id,
    string OrderNumber,
    string Source,
    string Status,
    string CustomerName,
    string Mobile,
    string DesignTitle,
    DateTime PromiseAtUtc,
    string FulfilmentType,
    decimal TotalAmount,
    decimal PaidAmount,
    decimal BalanceAmount,
    string ProofStatus,
    string AssignedTo,
    string Flavour = "",
    decimal WeightKg = 0,
    int Servings = 0,
    string CakeMessage = "");

/// <summary>
/// One status entry: the note and actor that recorded it, timestamped in UTC.
/// </summary>
public sealed record CustomOrderTimelineItem(
    string Status,
    string Note,
    string Actor,
    DateTime AtUtc);
