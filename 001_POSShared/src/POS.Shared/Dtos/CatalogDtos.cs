/*
 * Category, unit-of-measure, variant-name and compatibility-group shapes for the catalogue, as
 * mutable classes with non-null string defaults.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Read shape. ParentCategoryName lets the product dialog label a child as "Parent / Child", and
/// the two counts have no counterpart in CategoryUpsertDto.
/// </summary>
public class CategoryDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public string? OutletName { get; set; }
    public int? ParentCategoryId { get; set; }
    public string? ParentCategoryName { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int ProductCount { get; set; }
    public int SubCategoryCount { get; set; }
    public bool IsActive { get; set; } = true;
}

public class CategoryUpsertDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public int? OutletId { get; set; }
    public int? ParentCategoryId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// CategoryEditDialog fills this only for a new category (Id 0) and sends an empty list on
    /// edits.
    /// </summary>
    public List<string> SubCategoryNames { get; set; } = new();
}

public class ProductUomDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Inactive units stay in the list; the product dialog hides them unless the product already
    /// uses one.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

public class ProductVariantNameDto
{
    public string Name { get; set; } = string.Empty;
}

public class ProductCompatibilityGroupUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string SupportedModels { get; set; } = string.Empty;
}
