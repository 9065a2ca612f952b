/*
 * Data shapes for table-service orders: a table snapshot with its current order, a full order
 * record, the payload used to create or change an order, and a queue entry whose source defaults
 * to QR. The types only carry values, so totals and item counts are stored fields, not computed
 * from Items. Whoever fills them must keep them consistent.
 */
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

/// <summary>
/// Snapshot of one dining table; the order-related fields describe whatever order is attached to
/// it.
/// </summary>
public class DiningTableDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Section { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a table can be listed with no order attached.
    /// </summary>
    public int? ActiveOrderId { get; set; }
    public int OutletId { get; set; }
    public DiningTableStatus Status { get; set; }
    public int GuestCount { get; set; }
    public int ElapsedMinutes { get; set; }
    /// <summary>
    /// Carried as a value; nothing here sums Items to produce it.
    /// </summary>
    public decimal Total { get; set; }
    public List<TableOrderItemDto> Items { get; set; } = [];
    public string? Token { get; set; }
    /// <summary>
    /// Defaults to "POS", while the queue DTO defaults the same field to "QR".
    /// </summary>
    public string OrderSource { get; set; } = "POS";
    public bool HasQrOrder { get; set; }
    public string ExternalOrderStatus { get; set; } = string.Empty;
    public DateTime? AcceptedAt { get; set; }
    public DateTime? RejectedAt { get; set; }
}

/// <summary>
/// Full order record; unlike the upsert payload it carries its own Id, table and outlet details,
/// and StartedAt.
/// </summary>
public class TableOrderDto
{
    public int Id { get; set; }
    public int DiningTableId { get; set; }
    public int OutletId { get; set; }
    public int? CustomerId { get; set; }
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string TableSection { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    /// <summary>
    /// These three defaults match the ones in UpsertTableOrderDto.
    /// </summary>
    public string ServiceMode { get; set; } = "Dine In";
    public string AssignedTo { get; set; } = "Counter Desk";
    public string AssignedRole { get; set; } = "Counter Desk";
    public DateTime StartedAt { get; set; }
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
    public bool IsSalesReturn { get; set; }
    public string OrderSource { get; set; } = "POS";
    public string ExternalOrderStatus { get; set; } = string.Empty;
    public DateTime? AcceptedAt { get; set; }
    public DateTime? RejectedAt { get; set; }
    public List<TableOrderItemDto> Items { get; set; } = [];
}

/// <summary>
/// Write payload for an order; it has no Id, table or outlet fields of its own.
/// </summary>
public class UpsertTableOrderDto
{
    public int? CustomerId { get; set; }
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }
    public string ServiceMode { get; set; } = "Dine In";
    public string AssignedTo { get; set; } = "Counter Desk";
    public string AssignedRole { get; set; } = "Counter Desk";
    public decimal Discount { get; set; }
    public decimal Tax { get; set; }
    public decimal AmountPaid { get; set; }
    public bool IsSalesReturn { get; set; }
    public List<UpsertTableOrderItemDto> Items { get; set; } = [];
}

public class UpsertTableOrderItemDto
{
    /// <summary>
    /// Per-line origin details; SourceOrderId may be null and the two strings default to empty.
    /// </summary>
    public int? SourceOrderId { get; set; }
    public string SourceToken { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>
    /// Defaults to "Regular" rather than empty.
    /// </summary>
    public string Note { get; set; } = "Regular";
}

/// <summary>
/// Queue entry for an incoming order, with status defaulting to "New".
/// </summary>
public class DigitalOrderQueueItemDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string TableCode { get; set; } = string.Empty;
    public string TableSection { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public List<TableOrderItemDto> Items { get; set; } = [];
    /// <summary>
    /// ItemCount and Total sit beside Items as separate values, so they can disagree with the list
    /// if not set together.
    /// </summary>
    public int ItemCount { get; set; }
    public decimal Total { get; set; }
    public string OrderSource { get; set; } = "QR";
    public string ExternalOrderStatus { get; set; } = "New";
    public string AssignedTo { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? AcceptedAt { get; set; }
    public DateTime? RejectedAt { get; set; }
    /// <summary>
    /// Only this DTO carries ClosedAt.
    /// </summary>
    public DateTime? ClosedAt { get; set; }
}
