/*
 * Describes goods received notes. There is a list row, a detail view that extends it with the tax
 * breakdown, payment and lines, the upsert payloads for saving a note with its lines, and a line
 * used to return received goods. The DataAnnotations attributes are present only on the upsert and
 * line types. They constrain input only when a validator runs them, so the read shapes carry no
 * validation.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos
{
    public class GrnListDto
    {
        public int Id { get; set; }
        public string GrnNumber { get; set; } = string.Empty;
        public string SupplierInvoiceNumber { get; set; } = string.Empty;
        public DateTime GrnDate { get; set; }
        public DateTime? SupplierInvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public int OutletId { get; set; }
        public string OutletName { get; set; } = string.Empty;
        public int SupplierId { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        public string SupplierGstin { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public decimal GrandTotal { get; set; }
    }

    /// <summary>
    /// Inherits every list field, so a detail response also carries the number, dates, status, item
    /// count and grand total. It adds the per-component tax amounts, payment details and lines.
    /// </summary>
    public class GrnDetailDto : GrnListDto
    {
        public bool HasPurchaseOrder { get; set; }
        public string PurchaseOrderNumber { get; set; } = string.Empty;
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
        public decimal AmountPaid { get; set; }
        /// <summary>
        /// Has the same default label as GrnUpsertDto.GstType, so a newly built object of either
        /// type starts with the same GST type text.
        /// </summary>
        public string GstType { get; set; } = "CGST + SGST";
        /// <summary>
        /// Declared nullable but initialised empty, so it is null only if something sets it to null
        /// explicitly, such as a deserializer.
        /// </summary>
        public string? SupplierStateCode { get; set; } = string.Empty;
        public string? RecipientStateCode { get; set; } = string.Empty;
        public string ItcEligibility { get; set; } = string.Empty;
        public int? PaymentAccountId { get; set; }
        public string PaymentAccountName { get; set; } = string.Empty;
        public string PaymentReference { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public List<GrnLineDto> Lines { get; set; } = new();
    }

    public class PurchaseReturnLineCreateDto
    {
        /// <summary>
        /// Identifies the received line being returned. QuantityReturned and SerialNumbers carry no
        /// validation attributes here.
        /// </summary>
        public int GoodsReceiptNoteLineId { get; set; }
        public int QuantityReturned { get; set; }
        public List<string> SerialNumbers { get; set; } = new();
    }

    public class GrnUpsertDto
    {
        /// <summary>
        /// Unlike OutletId and SupplierId, it has no range attribute, so zero passes validation.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Range(1, int.MaxValue) rejects zero and negatives, so an outlet or supplier left at its
        /// default of 0 fails validation.
        /// </summary>
        [Range(1, int.MaxValue)] public int OutletId { get; set; }
        [Range(1, int.MaxValue)] public int SupplierId { get; set; }
        /// <summary>
        /// DateTime.Today is evaluated when the object is constructed and gives the local date at
        /// midnight with no time part.
        /// </summary>
        public DateTime GrnDate { get; set; } = DateTime.Today;
        /// <summary>
        /// Defaults to today as well, but stays nullable so the invoice date can be cleared.
        /// </summary>
        public DateTime? SupplierInvoiceDate { get; set; } = DateTime.Today;
        public bool HasPurchaseOrder { get; set; }
        public string PurchaseOrderNumber { get; set; } = string.Empty;
        public string GstType { get; set; } = "CGST + SGST";
        /// <summary>
        /// StringLength(60) caps the invoice number at 60 characters. PaymentReference is capped at
        /// 100.
        /// </summary>
        [StringLength(60)] public string SupplierInvoiceNumber { get; set; } = string.Empty;
        public decimal OtherCharges { get; set; }
        public decimal AmountPaid { get; set; }
        [StringLength(100)] public string PaymentReference { get; set; } = string.Empty;
        public string Notes { get; set; } = string.Empty;
        public int? PaymentAccountId { get; set; }
        public List<GrnLineUpsertDto> Lines { get; set; } = new();
    }

    public class GrnLineUpsertDto
    {
        [Range(1, int.MaxValue)] public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        /// <summary>
        /// Defaults to 1 so that a new line already satisfies the range. A value of 0 or less fails
        /// validation.
        /// </summary>
        [Range(1, int.MaxValue)] public int QuantityReceived { get; set; } = 1;
        public string BatchNumber { get; set; } = string.Empty;
        public decimal Mrp { get; set; }
        public decimal CostPriceExcludingTax { get; set; }
        public decimal CostPriceIncludingTax { get; set; }
        public decimal SellingPrice { get; set; }
        public decimal TaxRate { get; set; }
        public decimal DiscountAmount { get; set; }
        /// <summary>
        /// Kept separate from QuantityReceived and has no range attribute, so 0 or any other value
        /// passes validation.
        /// </summary>
        public int FreeQuantity { get; set; }
        public string HsnCode { get; set; } = string.Empty;
        public DateTime? ExpiryDate { get; set; }
        public List<string> SerialNumbers { get; set; } = new();
    }
}
