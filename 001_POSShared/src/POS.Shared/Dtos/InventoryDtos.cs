/*
 * Summarises inventory, holding tracked-product and low-stock counts together with product rows
 * and recent stock movements.
 */
namespace POS.Shared.Dtos
{
    public class InventoryOverviewDto
    {
        public int TotalTrackedProducts { get; set; }
        public int LowStockCount { get; set; }
        public List<InventoryProductDto> Products { get; set; } = new();
        public List<StockMovementDto> RecentMovements { get; set; } = new();
    }
}
