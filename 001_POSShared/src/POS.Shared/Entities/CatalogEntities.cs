using POS.Shared.Enums;

namespace POS.Shared.Entities;

public class Product
{
    public int Id { get; set; }
    public Guid SyncId { get; set; }
}

public class ProductVariant
{
    public int Id { get; set; }
    public Guid SyncId { get; set; }
}

public class Category
{
    public int Id { get; set; }
    public Guid SyncId { get; set; }
}

public class Menu
{
    public int Id { get; set; }
    public Guid SyncId { get; set; }
}

public class MenuCategory
{
}

public class MenuProduct
{
}

public class DiningTable
{
    public int Id { get; set; }
    public Guid SyncId { get; set; }
    public int OutletId { get; set; }
    public DiningTableStatus Status { get; set; }
}

public class StockMovement
{
}
