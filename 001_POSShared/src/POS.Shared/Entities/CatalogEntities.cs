/*
 * Declares the catalog, menu, dining table and stock movement entities as plain classes with
 * integer keys and nullable navigation properties. MenuCategory and MenuProduct have no Id of
 * their own; each pairs a menu with one category or product. StockMovement has a long key and
 * names a product plus an optional variant.
 */
using POS.Shared.Enums;

namespace POS.Shared.Entities;

public class Product
{
    public int Id { get; set; }
    /// <summary>
    /// Each constructed instance gets a different Guid until something assigns this property.
    /// </summary>
    public Guid SyncId { get; set; } = Guid.NewGuid();
}

public class ProductVariant
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();

    public Product? Product { get; set; }
}

public class Category
{
    public int Id { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
}

public class Menu
{
    public int Id { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
}

public class MenuCategory
{
    public int MenuId { get; set; }
    public int CategoryId { get; set; }

    public Menu? Menu { get; set; }
    public Category? Category { get; set; }
}

public class MenuProduct
{
    public int MenuId { get; set; }
    public int ProductId { get; set; }

    public Menu? Menu { get; set; }
    public Product? Product { get; set; }
}

public class DiningTable
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public Guid SyncId { get; set; } = Guid.NewGuid();
    public DiningTableStatus Status { get; set; }

    public Outlet? Outlet { get; set; }
}

public class StockMovement
{
    public long Id { get; set; }
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }

    public Product? Product { get; set; }
    public ProductVariant? ProductVariant { get; set; }
}
