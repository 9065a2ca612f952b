/*
 * One suggested purchase-order reorder line, with data-annotation ranges on product id, quantity
 * and the optional unit cost.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class PurchaseOrderReorderLineDto
{
    [Range(1, int.MaxValue)] public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    [Range(1, 999_999)] public int SuggestedQuantity { get; set; }
    [Range(typeof(decimal), "0", "999999999")] public decimal? UnitCost { get; set; }
}
