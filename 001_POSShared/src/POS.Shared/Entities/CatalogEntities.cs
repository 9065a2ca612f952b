using POS.Shared.Enums;

namespace POS.Shared.Entities;

public class Product
{
}

public class ProductVariant
{
}

public class Category
{
}

public class Menu
{
}

public class MenuCategory
{
}

public class MenuProduct
{
}

public class DiningTable
{
    public int OutletId { get; set; }
    public DiningTableStatus Status { get; set; }
}

public class StockMovement
{
}
