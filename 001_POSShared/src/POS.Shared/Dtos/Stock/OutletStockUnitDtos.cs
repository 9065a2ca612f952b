using System.Text.Json.Serialization;

namespace POS.Shared.Dtos;

/// <summary>
/// Stock route between two outlets of the same client tenant, mapping a source item to a destination item.
/// </summary>
public sealed record OutletStockRouteDto
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public int ClientTenantId { get; set; }
    public int SourceOutletId { get; set; }
    public int DestinationOutletId { get; set; }
    public Guid SourceProduct { get; set; }
    public Guid? SourceVariant { get; set; }
    public Guid DestinationProduct { get; set; }
    public Guid? DestinationVariant { get; set; }
    public string Label { get; set; } = "";
    public string Uom { get; set; } = "";
    /// <summary>
    /// How units are identified on this route. Null is left out when serialized.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TrackingMode { get; set; }
}

/// <summary>
/// Per-line serial(s) + optional batch capture when dispatching a line.
/// <see cref="Mode"/> defaults to "None".
/// </summary>
public sealed record OutletStockUnitSelection
{
    public string Mode { get; set; } = "None";
    public List<string> Serials { get; set; } = new();
    public string BatchNumber { get; set; } = "";
    public DateTime? ManufacturedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public decimal? UnitCost { get; set; }
}

/// <summary>
/// Before/after outlet unit state.
/// </summary>
public sealed record OutletStockUnitState
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? TransferId { get; set; }
    public string Number { get; set; } = "";
    public string Status { get; set; } = "";
    public string Imei2 { get; set; } = "";
    public int Quantity { get; set; }
    public int ReservedQuantity { get; set; }
    public decimal UnitCost { get; set; }
    public DateTime? ManufacturedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public DateTime? WarrantyStartsAt { get; set; }
    public DateTime? WarrantyEndsAt { get; set; }
    public int? SoldInvoiceItemId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public sealed record OutletStockUnitChange(
    OutletStockUnitState Before,
    OutletStockUnitState After);
