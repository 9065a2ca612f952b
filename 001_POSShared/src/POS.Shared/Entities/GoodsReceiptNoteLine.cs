/*
 * One received product, or product variant, on a goods receipt note. It keeps snapshot copies of
 * the product name, variant name and barcode as plain strings beside the Product and
 * ProductVariant references. It also holds cost and selling prices, the tax rate, and the same GST
 * component split as the note header.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class GoodsReceiptNoteLine
    {
        public int Id { get; set; }
        public int GoodsReceiptNoteId { get; set; }
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public Guid SyncId { get; set; } = Guid.NewGuid();
        /// <summary>
        /// TrackingMode defaults to "None". The batch, serial and expiry fields exist on every line
        /// whatever the mode.
        /// </summary>
        public string TrackingMode { get; set; } = "None";
        public string ProductNameSnapshot { get; set; } = string.Empty;
        public string VariantNameSnapshot { get; set; } = string.Empty;
        public string BarcodeSnapshot { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public decimal Mrp { get; set; }
        public decimal CostPriceExcludingTax { get; set; }
        public decimal CostPriceIncludingTax { get; set; }
        public decimal SellingPrice { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxableAmount { get; set; }
        public decimal CgstAmount { get; set; }
        public decimal SgstAmount { get; set; }
        public decimal UtgstAmount { get; set; }
        public decimal IgstAmount { get; set; }
        public decimal CessAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal DiscountAmount { get; set; }
        /// <summary>
        /// Paid and free quantities are separate ints, and nothing in this class combines them.
        /// </summary>
        public int QuantityReceived { get; set; }
        public int FreeQuantity { get; set; }
        public string BatchNumber { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to "[]", an empty JSON array, so a line with no serial numbers still holds
        /// valid JSON.
        /// </summary>
        public string SerialNumbersJson { get; set; } = "[]";
        public DateTime? ExpiryDate { get; set; }
        public decimal LineTotal { get; set; }

        public GoodsReceiptNote? GoodsReceiptNote { get; set; }
        public Product? Product { get; set; }
        public ProductVariant? ProductVariant { get; set; }
    }
}
