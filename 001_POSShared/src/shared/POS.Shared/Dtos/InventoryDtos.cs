/*
 * Carries inventory requests and report results as plain property bags. Adjustment and transfer
 * requests declare DataAnnotations bounds, which apply only when a validator runs over them, and
 * each new request gets a fresh OperationId. The valuation, ageing and reorder report types pair
 * detail rows with grouped rows and headline totals, and their lists start empty rather than null.
 */
using System.ComponentModel.DataAnnotations;
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

public class InventoryAdjustmentDto
{
    /// <summary>
    /// Starts as null under the null-forgiving operator and has no Required attribute, so it stays
    /// null until a caller or deserializer assigns it.
    /// </summary>
    public OutletStockUnitSelection Units { get; set; } = null!;

    [Range(1, int.MaxValue)]
    public int OutletId { get; set; }

    [Range(1, int.MaxValue)]
    public int ProductId { get; set; }

    /// <summary>
    /// Nullable with no range attribute, unlike ProductId, so validation accepts null, zero or
    /// negative values.
    /// </summary>
    public int? ProductVariantId { get; set; }

    /// <summary>
    /// Zero is inside this inclusive range, unlike the transfer quantity, so an adjustment of 0
    /// passes validation.
    /// </summary>
    [Range(0, int.MaxValue)]
    public int Quantity { get; set; }

    /// <summary>
    /// The initialiser runs for each instance, so a payload that omits this field gets a new Guid
    /// every time it is deserialized. A repeated request keeps its id only if the value is sent
    /// explicitly.
    /// </summary>
    public Guid OperationId { get; set; } = Guid.NewGuid();

    public StockMovementType MovementType { get; set; } = StockMovementType.Adjustment;

    public ReferenceType ReferenceType { get; set; } = ReferenceType.ManualAdjustment;

    /// <summary>
    /// Required rejects null, empty and whitespace-only text by default, so the empty default fails
    /// until a reason of at most 250 characters is set.
    /// </summary>
    [Required]
    [StringLength(250)]
    public string Reason { get; set; } = string.Empty;
}

public class InventoryTransferDto
{
    [Range(1, int.MaxValue)]
    public int SourceOutletId { get; set; }

    /// <summary>
    /// The attributes check each outlet id on its own and do not compare source with destination.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int DestinationOutletId { get; set; }

    [Range(1, int.MaxValue)]
    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    [Range(1, int.MaxValue)]
    public int DestinationProductId { get; set; }

    public int? DestinationProductVariantId { get; set; }

    public Guid OperationId { get; set; } = Guid.NewGuid();

    [Range(1, int.MaxValue)]
    public int Quantity { get; set; } = 1;

    [Required]
    [StringLength(200)]
    public string Reason { get; set; } = "Inter-outlet stock transfer";
}

public class InventoryAvailabilityDto
{
    [Range(1, int.MaxValue)]
    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    public bool IsActive { get; set; }
}

public class StockLedgerLineDto : StockMovementDto
{
    public int InQuantity { get; set; }

    public int OutQuantity { get; set; }

    public int BalanceAfter { get; set; }
}

/// <summary>
/// Nothing here derives the totals from Rows or Categories, so the code filling this type must keep
/// them consistent.
/// </summary>
public class InventoryValuationDto
{
    public List<InventoryValuationRowDto> Rows { get; set; } = [];

    public List<InventoryValuationCategoryDto> Categories { get; set; } = [];

    public int TotalItems { get; set; }

    public int TotalQuantity { get; set; }

    public decimal TotalCostValue { get; set; }

    public decimal TotalRetailValue { get; set; }

    public decimal TotalPotentialMargin { get; set; }
}

public class InventoryAgeingReportDto
{
    public List<InventoryAgeingRowDto> Rows { get; set; } = [];

    public List<InventoryAgeingBucketDto> Buckets { get; set; } = [];

    public int TotalItems { get; set; }

    public int DormantItems { get; set; }

    public int SlowMovingItems { get; set; }

    public decimal DormantStockValue { get; set; }

    public decimal SlowMovingStockValue { get; set; }
}

public class InventoryAgeingRowDto
{
    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    public string DisplayName { get; set; } = string.Empty;

    public string CategoryName { get; set; } = string.Empty;

    public string Barcode { get; set; } = string.Empty;

    public string BrandName { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    public string ProductCode { get; set; } = string.Empty;

    public string Uom { get; set; } = string.Empty;

    public string HsnCode { get; set; } = string.Empty;

    public string GstType { get; set; } = string.Empty;

    public decimal TaxRate { get; set; }

    public int ExpiryAlertDays { get; set; }

    public int Quantity { get; set; }

    public decimal PurchasePrice { get; set; }

    public decimal StockValue { get; set; }

    public DateTime? LastSoldAt { get; set; }

    public DateTime? LastReceivedAt { get; set; }

    public int DaysSinceLastSale { get; set; }

    public int QuantitySold30Days { get; set; }

    public int QuantitySold90Days { get; set; }

    public string Bucket { get; set; } = string.Empty;

    public string Recommendation { get; set; } = string.Empty;

    public string? ThumbnailUrl { get; set; }

    public string? SupplierName { get; set; }
}

public class InventoryAgeingBucketDto
{
    public string Bucket { get; set; } = string.Empty;

    public int ItemCount { get; set; }

    public int Quantity { get; set; }

    public decimal StockValue { get; set; }
}

public class InventoryReorderReportDto
{
    public List<InventoryReorderRowDto> Rows { get; set; } = [];

    public List<InventoryReorderSupplierGroupDto> SupplierGroups { get; set; } = [];

    public int TotalSuggestedItems { get; set; }

    public int UrgentItems { get; set; }

    public int SuggestedOrderQuantity { get; set; }

    public decimal EstimatedPurchaseCost { get; set; }
}

public class InventoryReorderSupplierGroupDto
{
    public int? SupplierId { get; set; }

    public string SupplierName { get; set; } = string.Empty;

    public int ItemCount { get; set; }

    public int SuggestedOrderQuantity { get; set; }

    public decimal EstimatedPurchaseCost { get; set; }

    public int UrgentItems { get; set; }
}
