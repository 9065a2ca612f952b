/*
 * One supplier invoice compared between the portal figures and the books, identified by supplier
 * GSTIN and invoice number. MatchStatus and ResolutionStatus are two separate strings, defaulting
 * to "Missing" and "Open".
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class GstReconciliationLine
    {
        public long Id { get; set; }
        public long GstReconciliationBatchId { get; set; }
        /// <summary>
        /// Nullable, so a line can exist with no goods receipt note linked to it.
        /// </summary>
        public int? GoodsReceiptNoteId { get; set; }
        [Required] public string SupplierGstin { get; set; } = string.Empty;
        [Required] public string SupplierInvoiceNumber { get; set; } = string.Empty;
        public DateTime? SupplierInvoiceDate { get; set; }
        public decimal PortalTaxableAmount { get; set; }
        public decimal PortalTaxAmount { get; set; }
        public decimal PortalCgstAmount { get; set; }
        public decimal PortalSgstAmount { get; set; }
        public decimal PortalIgstAmount { get; set; }
        public decimal PortalCessAmount { get; set; }
        /// <summary>
        /// The books side keeps only the taxable amount and the total tax. The per-component CGST,
        /// SGST, IGST and cess split is held for the portal side only.
        /// </summary>
        public decimal BooksTaxableAmount { get; set; }
        public decimal BooksTaxAmount { get; set; }
        public string MatchStatus { get; set; } = "Missing"; // Matched|Mismatch|Missing|PortalOnly|BooksOnly
        public string ResolutionStatus { get; set; } = "Open"; // Open|Accepted|Resolved|Ignored
        [Required] public string ResolutionNote { get; set; } = string.Empty;
        /// <summary>
        /// Declared non-nullable but initialised with null!, which silences compiler nullability
        /// warnings. The property still holds null until a batch is assigned.
        /// </summary>
        public GstReconciliationBatch Batch { get; set; } = null!;
    }
}
