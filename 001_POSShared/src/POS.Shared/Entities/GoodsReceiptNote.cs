/*
 * Records one receipt of goods from a supplier into an outlet. It holds the supplier invoice and
 * purchase order details, stored money totals broken out by GST component, the amount paid with
 * its account and reference, and a Status string that starts at "Draft". Lines hold the
 * per-product receipt rows, and PurchaseReturns hang off the same note. Every total is a stored
 * value: nothing in this class works out GrandTotal from its parts.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class GoodsReceiptNote
    {
        public int Id { get; set; }
        /// <summary>
        /// ClientTenantId is nullable here, while OutletId and SupplierId are plain required ints.
        /// </summary>
        public int? ClientTenantId { get; set; }
        public int OutletId { get; set; }
        public int SupplierId { get; set; }

        /// <summary>
        /// A new Guid is made each time an instance is constructed, so a record keeps the same
        /// SyncId only if the stored value is assigned back over this default.
        /// </summary>
        public Guid SyncId { get; set; } = Guid.NewGuid();
        [Required] public string GrnNumber { get; set; } = string.Empty;
        public DateTime GrnDate { get; set; }
        [Required] public string SupplierInvoiceNumber { get; set; } = string.Empty;
        public DateTime? SupplierInvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        /// <summary>
        /// PurchaseOrderNumber and HasPurchaseOrder are stored independently; the flag is not
        /// derived from the number being non-empty.
        /// </summary>
        public string PurchaseOrderNumber { get; set; } = string.Empty;
        public bool HasPurchaseOrder { get; set; }

        public decimal SubTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal CgstAmount { get; set; }
        public decimal SgstAmount { get; set; }
        public decimal UtgstAmount { get; set; }
        public decimal IgstAmount { get; set; }
        public decimal CessAmount { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal OtherCharges { get; set; }
        public decimal RoundOff { get; set; }
        public decimal GrandTotal { get; set; }

        /// <summary>
        /// The GST text fields default to "CGST + SGST" for GstType and "Not Eligible" for
        /// ItcEligibility, with schema version 2. The component amounts above are set separately
        /// from these labels.
        /// </summary>
        public string GstType { get; set; } = "CGST + SGST";
        public string SupplierStateCode { get; set; } = string.Empty;
        public string RecipientStateCode { get; set; } = string.Empty;
        public string ItcEligibility { get; set; } = "Not Eligible";
        public int GstSchemaVersion { get; set; } = 2;
        public decimal AmountPaid { get; set; }
        public int? PaymentAccountId { get; set; }
        public string PaymentReference { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public string Status { get; set; } = "Draft";
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public DateTime? CompletedAt { get; set; }

        public Outlet? Outlet { get; set; }
        public Supplier? Supplier { get; set; }
        public ICollection<GoodsReceiptNoteLine> Lines { get; set; } = new List<GoodsReceiptNoteLine>();
        public ICollection<PurchaseReturn> PurchaseReturns { get; set; } = new List<PurchaseReturn>();
    }
}
