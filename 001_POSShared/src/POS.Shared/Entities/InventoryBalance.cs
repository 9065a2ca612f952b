/*
 * Holds the stock figures for one product, optionally narrowed to one variant, at one outlet of a
 * tenant. Quantity and ReservedQuantity are kept as separate ints with an UpdatedAt stamp, and no
 * derived figure is stored.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class InventoryBalance
    {
        public long Id { get; set; }
        public int ClientTenantId { get; set; }
        public int OutletId { get; set; }
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public int Quantity { get; set; }
        public int ReservedQuantity { get; set; }
        public DateTime UpdatedAt { get; set; }

        public Outlet? Outlet { get; set; }
        public Product? Product { get; set; }
        public ProductVariant? ProductVariant { get; set; }
    }
}
