using System.Text.Json;

namespace POS.Shared.Dtos;

public sealed class OutletJobsheetSnapshotDto
{
    public string Action { get; set; } = "";
    public string Actor { get; set; } = "";
    public OutletJobsheetStateDto Before { get; set; } = new();
    public OutletJobsheetStateDto After { get; set; } = new();
    public Guid? PreviousEstimateId { get; set; }
    public DateTime? EstimateOccurredAt { get; set; }
    // Each device owns its own local jobsheet id and token. Carry the optional durable
    // command ID plus a stable public token in the immutable accepted snapshot.
    public Guid? CommandId { get; set; }
    public string? CommandHash { get; set; }
    public Guid PublicToken { get; set; }
    public JsonElement Request { get; set; }
}
