/*
 * Records and classes for cake size options, custom order receipts, customer document lines,
 * repair estimates, jobsheet repair items, status history and owner SMS messages.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Positional record: each option must be built with all four values, and options with equal values
/// compare as equal.
/// </summary>
public sealed record CustomOrderCakeSizeOption(string Label, decimal WeightKg, int SuggestedServings, string Description);

public class CustomOrderReceipt
{
    public decimal Amount { get; set; }
    public string Method { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public DateTime AtUtc { get; set; }
}

public class CustomerDocumentLineDto
{
    public string Description { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Total is stored, not computed from Quantity and UnitPrice, so whoever fills the line must
    /// keep them consistent.
    /// </summary>
    public decimal Total { get; set; }
}

public class CustomerRepairEstimateDto
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public string Scope { get; set; } = string.Empty;
    public string Decision { get; set; } = "Pending";
    public DateTime? DecidedAt { get; set; }
    public string PendingResponse { get; set; } = string.Empty;
    /// <summary>
    /// Each new instance gets a fresh Guid, and Decision starts as "Pending". A deserialised
    /// payload that includes these fields overwrites both defaults.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();
}

public class JobsheetRepairItemDto
{
    public string ProductName { get; set; } = string.Empty;
    public string VariantName { get; set; } = string.Empty;
    /// <summary>
    /// Quantity is a whole number here, unlike the decimal quantity on CustomerDocumentLineDto.
    /// </summary>
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal LineTotal { get; set; }
}

public class JobsheetStatusHistoryDto
{
    public string ToStatus { get; set; } = string.Empty;
    public string UpdatedBy { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

public class SmsAuditDto
{
}

public class SmsOwnerMessageDto
{
    public DateTime CreatedAt { get; set; }
    public string Notification { get; set; } = string.Empty;
    public string Recipient { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}

public class SmsQueueItemDto
{
}

public class SubscriptionCatalogFeatureDto
{
}

public class SubscriptionFeatureDto
{
}
