using System.Text.Json.Serialization;

namespace POS.Shared.Dtos;

public sealed record OutletStockChoiceDto(Guid Product, Guid? Variant, string Label, string Uom, string TrackingMode = "None");

public sealed record OutletStockOutletDto(int Id, string Name);

/// <summary>What one dispatch moves: a quantity of identical items, or the named units themselves.</summary>
public sealed class OutletStockDispatchRequest
{
    public int OutletId { get; set; }
    public Guid RouteId { get; set; }

    /// <summary>One per dispatch.</summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();

    public int Quantity { get; set; } = 1;
    public string Reason { get; set; } = "Stock replenishment";

    /// <summary>The units to move, when a unit-tracked product is dispatched instead of a quantity. Absent for every other
    /// dispatch, which is the existing quantity movement.</summary>
    public OutletStockUnitSelection? Units { get; set; }
}

public sealed class OutletStockReceiptRequest
{
    public int OutletId { get; set; }
    public Guid TransferId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
}

public sealed record OutletStockDispatchDto(Guid Id, OutletStockRouteDto Route, int Quantity, string Reason,
    DateTime DispatchedAt, string DispatchedBy)
{
    /// <summary>The actual named units that were dispatched, when the transfer moved particular units rather than a
    /// quantity of them. Absent for a quantity transfer.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OutletStockUnitSelection? Units { get; init; }

    /// <summary>The state of each unit the transfer worked on, present only for a unit-tracked transfer and absent
    /// (so the quantity-transfer wire form is unchanged) for every other.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<OutletStockUnitState>? UnitFacts { get; init; }
}

public sealed record OutletStockReceiptDto(
    Guid OperationId,
    Guid TransferId,
    int ClientTenantId,
    int SourceOutletId,
    int DestinationOutletId,
    string DispatchHash,
    DateTime ReceivedAt,
    string ReceivedBy);

public sealed record OutletStockTransferView(OutletStockDispatchDto Dispatch, OutletStockReceiptDto? Receipt);

public sealed class OutletStockTransferSnapshot
{
    public string Action { get; set; } = "";
    public OutletStockDispatchDto? Dispatch { get; set; }
    public OutletStockReceiptDto? Receipt { get; set; }
    public OutletStockAdjustmentSnapshotDto Stock { get; set; } = new();
}

public sealed class OutletStockTransferDelivery
{
    public List<OutletStockDispatchDto> Dispatches { get; set; } = new();
    public List<OutletStockReceiptDto> Receipts { get; set; } = new();
}

public sealed class OutletSyncCoverageDto
{
    public DateTime CheckedAtUtc { get; set; }
    public List<OutletTableCoverageDto> Tables { get; set; } = new();
    public List<string> Problems { get; set; } = new();
}
