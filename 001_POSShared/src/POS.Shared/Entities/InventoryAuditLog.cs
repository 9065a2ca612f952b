/*
 * Records one inventory change for a product, or a variant of it. It stores an Action label, the
 * before and after values as strings, and the actor as a name rather than a user id.
 * ClientTenantId is nullable.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class InventoryAuditLog
    {
        public int Id { get; set; }
        public int? ClientTenantId { get; set; }
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        [Required] public string Action { get; set; } = string.Empty;
        [Required] public string BeforeValue { get; set; } = string.Empty;
        [Required] public string AfterValue { get; set; } = string.Empty;
        [Required] public string ActorName { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }

        public Product? Product { get; set; }
        public ProductVariant? ProductVariant { get; set; }
    }
}
