/*
 * Plain data carriers for outlet catalog changes: a reference record that pairs a kind, a local
 * integer id and a sync Guid, a compatibility reference keyed by local id with an optional tenant
 * and code, and a mutable snapshot that holds before and after states of catalog entities
 * alongside related lists for one outlet and tenant.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;


public sealed record OutletCatalogReference(string Kind, int LocalId, Guid SyncId);

public sealed record OutletCompatibilityReference(int LocalId, int? ClientTenantId, string? Code);

/// <summary>
/// Single entities are nullable, while every collection starts as an empty list. A snapshot built
/// without them therefore serialises and enumerates as empty rather than null, and Kind starts as
/// an empty string.
/// </summary>
public sealed class OutletCatalogSnapshotDto
{
    public string Kind { get; set; } = "";
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public int BarcodeHighWater { get; set; }
    public Menu? MenuBefore { get; set; }
    public Menu? MenuAfter { get; set; }
    public List<MenuCategory> MenuCategoriesBefore { get; set; } = [];
    public List<MenuCategory> MenuCategoriesAfter { get; set; } = [];
    public Category? CategoryBefore { get; set; }
    public Category? CategoryAfter { get; set; }
    public Product? ProductBefore { get; set; }
    public Product? ProductAfter { get; set; }
    public List<MenuProduct> MenuProductsBefore { get; set; } = [];
    public List<MenuProduct> MenuProductsAfter { get; set; } = [];
    public List<ProductVariant> VariantsBefore { get; set; } = [];
    public List<ProductVariant> VariantsAfter { get; set; } = [];
    public List<StockMovement> OpeningMovements { get; set; } = [];
    public List<InventoryAuditLog> InventoryAudits { get; set; } = [];
    public DiningTable? TableBefore { get; set; }
    public DiningTable? TableAfter { get; set; }
    public List<OutletCompatibilityReference> CompatibilityReferences { get; set; } = [];
}
