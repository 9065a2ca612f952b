/*
 * Carries the data for one outlet's digital menu: outlet details, an optional table, the menu
 * name, a service mode defaulting to "Dine In", category names with item counts, and the items.
 */
namespace POS.Shared.Dtos;

public class DigitalMenuDto
{
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string OutletCode { get; set; } = string.Empty;
    public int? TableId { get; set; }
    public string TableCode { get; set; } = string.Empty;
    public string MenuName { get; set; } = string.Empty;
    public string ServiceMode { get; set; } = "Dine In";
    public List<DigitalMenuCategoryDto> Categories { get; set; } = new();
    public List<DigitalMenuItemDto> Items { get; set; } = new();
}

public class DigitalMenuCategoryDto
{
    public string Name { get; set; } = string.Empty;
    public int ItemCount { get; set; }
}
