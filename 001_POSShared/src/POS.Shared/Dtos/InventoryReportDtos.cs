/*
 * Inventory read models and request shapes: per-item stock and tax views, reorder suggestions,
 * valuation rows and category totals, stock movement history, purchase order lines, bulk import
 * results, product variants and their upsert form, tax mapping edits, and the stock ledger filter.
 * Items are identified by ProductId plus a nullable ProductVariantId, so a row can describe either
 * a base product or one variant of it. StockMovementDto takes its movement and reference kinds
 * from POS.Shared.Enums, which is why that namespace is imported.
 */
using POS.Shared.Enums;

namespace POS.Shared.Dtos;

public class InventoryProductDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string HsnCode { get; set; } = string.Empty;
    public string GstType { get; set; } = string.Empty;
    /// <summary>
    /// Text rather than an enum, defaulting to "None". Comparisons must match that exact spelling.
    /// </summary>
    public string TrackingMode { get; set; } = "None";
    public decimal TaxRate { get; set; }
    public decimal CessRate { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public decimal StockValue { get; set; }
    /// <summary>
    /// Quantities are int, so fractional stock cannot be expressed. StockValue is stored
    /// separately: 40 units at a purchase price of 12.50 give 500 when valued at cost.
    /// </summary>
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public DateTime? LatestExpiryDate { get; set; }
    public bool TrackStock { get; set; }
    public bool IsTaxMapped { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// The five Is flags are independent stored booleans. Nothing here keeps them in step with
    /// StockQuantity, ReorderLevel or each other.
    /// </summary>
    public bool IsLowStock { get; set; }
    public bool IsOutOfStock { get; set; }
    public bool IsNearExpiry { get; set; }
    public bool IsExpired { get; set; }
}

public class InventoryReorderRowDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string HsnCode { get; set; } = string.Empty;
    public string Uom { get; set; } = string.Empty;
    public string GstType { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    public string? ThumbnailUrl { get; set; }
    public int? SupplierId { get; set; }
    public string? SupplierName { get; set; }
    public string SupplierPriceSource { get; set; } = string.Empty;
    public DateTime? LastPurchasedAt { get; set; }
    public int CurrentStock { get; set; }
    public int ReorderLevel { get; set; }
    public int Sold30Days { get; set; }
    public int UnitsSold30Days { get; set; }
    /// <summary>
    /// At cost, this multiplied by PurchasePrice gives EstimatedPurchaseCost: 24 units at 35.00
    /// come to 840.00.
    /// </summary>
    public int SuggestedOrderQuantity { get; set; }
    /// <summary>
    /// Decimal while the sales counts are int, so 45 units over 30 days gives 1.5 rather than a
    /// rounded 1.
    /// </summary>
    public decimal AverageDailySale { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal EstimatedPurchaseCost { get; set; }
    /// <summary>
    /// Priority and Reason are display text, not enums.
    /// </summary>
    public string Priority { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

public class InventoryValuationCategoryDto
{
    public string CategoryName { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public int Quantity { get; set; }
    public decimal CostValue { get; set; }
    public decimal RetailValue { get; set; }
    /// <summary>
    /// Pairs with the two value columns: a retail value of 15000 against a cost value of 11000
    /// leaves 4000.
    /// </summary>
    public decimal PotentialMargin { get; set; }
}

public class InventoryValuationRowDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string BrandName { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string HsnCode { get; set; } = string.Empty;
    public string Uom { get; set; } = string.Empty;
    public string? ThumbnailUrl { get; set; }
    public int ExpiryAlertDays { get; set; }
    public int Quantity { get; set; }
    public int ReorderLevel { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    /// <summary>
    /// Cost/StockValue/CostValue and Mrp/RetailStockValue/RetailValue are separate stored fields.
    /// Nothing in this class links them to one another.
    /// </summary>
    public decimal Cost { get; set; }
    public decimal Mrp { get; set; }
    public decimal StockValue { get; set; }
    public decimal RetailStockValue { get; set; }
    public decimal CostValue { get; set; }
    public decimal RetailValue { get; set; }
    public decimal PotentialMargin { get; set; }
    public bool IsLowStock { get; set; }
}

public class StockMovementDto
{
    public long Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public StockMovementType MovementType { get; set; }
    public int Quantity { get; set; }
    public ReferenceType ReferenceType { get; set; }
    /// <summary>
    /// Nullable, so a movement can exist without a source document. ReferenceType still always
    /// holds an enum value.
    /// </summary>
    public int? ReferenceId { get; set; }
    public string Reason { get; set; } = string.Empty;
}

public class GrnLineDto
{
}

public class PurchaseOrderLineDto
{
    public string DisplayName { get; set; } = string.Empty;
    public string CategoryName { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public int SuggestedQuantity { get; set; }
    public decimal UnitCost { get; set; }
    /// <summary>
    /// Stored, not computed: 10 suggested units at 22.50 give 225.00.
    /// </summary>
    public decimal LineTotal { get; set; }
}

public class ProductBulkImportRowResultDto
{
    /// <summary>
    /// RowNumber ties a result back to its line in the import. Product is nullable, so a failed row
    /// can report only Message.
    /// </summary>
    public int RowNumber { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public ProductDto? Product { get; set; }
}

public class ProductVariantDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// Mirrors ProductVariantDto field for field, so a read object can be copied into an edit form one
/// property at a time.
/// </summary>
public class ProductVariantUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Barcode { get; set; } = string.Empty;
    public string UniversalBarcode { get; set; } = string.Empty;
    public decimal PurchasePrice { get; set; }
    public decimal SellingPrice { get; set; }
    public bool TrackStock { get; set; }
    public int StockQuantity { get; set; }
    public int ReorderLevel { get; set; }
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; }
}

public class InventoryTaxMappingDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public string GstType { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    public decimal CessRate { get; set; }
}

public class StockLedgerFilterDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int? OutletId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    /// <summary>
    /// Take caps results at 100 by default. ProductId is not nullable, so a filter always names a
    /// product, holding 0 when unset.
    /// </summary>
    public int Take { get; set; } = 100;
}
