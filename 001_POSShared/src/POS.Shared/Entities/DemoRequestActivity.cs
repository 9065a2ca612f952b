/*
 * Records one activity on a demo request, keyed by a 64-bit Id and the int DemoRequestId, with
 * string fields that default to empty.
 */
namespace POS.Shared.Entities;

public sealed class DemoRequestActivity
{
    public long Id { get; set; }
    public int DemoRequestId { get; set; }
    public string ActivityType { get; set; } = string.Empty;
    public string DeliveryStatus { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ProviderMessageId { get; set; } = string.Empty;
    public string ActorName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}
