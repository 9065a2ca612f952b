/*
 * Purchase order shapes: a read model with its lines and totals, and a create request built from
 * reorder lines whose outlet and supplier ids must both be set.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class PurchaseOrderDto
{
    public int Id { get; set; }
    public string PurchaseOrderNumber { get; set; } = string.Empty;
    public DateTime OrderDate { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public int SupplierId { get; set; }
    public string SupplierName { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public int SuggestedQuantity { get; set; }
    public decimal EstimatedTotal { get; set; }
    public List<PurchaseOrderLineDto> Lines { get; set; } = new();
}

public class PurchaseOrderCreateFromReorderDto
{
    /// <summary>
    /// Range starting at 1 makes the int default of 0 fail, so outlet and supplier must each be set
    /// to a positive id.
    /// </summary>
    [Range(1, int.MaxValue)]
    public int OutletId { get; set; }
    [Range(1, int.MaxValue)]
    public int SupplierId { get; set; }
    /// <summary>
    /// DateTime.Today is read when the object is built, giving the local date at midnight, and a
    /// deserialized value replaces it.
    /// </summary>
    public DateTime OrderDate { get; set; } = DateTime.Today;
    [StringLength(500)]
    public string Notes { get; set; } = string.Empty;
    public List<PurchaseOrderReorderLineDto> Lines { get; set; } = new();
}
