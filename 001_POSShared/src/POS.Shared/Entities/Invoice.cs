/*
 * Models a sale document and the amounts later allocated against it. Invoice carries the customer,
 * staff and service assignment, money totals, GST e-invoice and e-way bill fields, payment status,
 * refund data, and its items and payments. A sales return is another Invoice with IsSalesReturn
 * set, pointing back to the source through OriginalInvoiceId, OriginalInvoiceNumber and
 * OriginalInvoice. All totals and GST splits are stored values, and none is computed here.
 */
using System.ComponentModel.DataAnnotations;
using POS.Shared.Enums;

namespace POS.Shared.Entities
{
    public class Invoice
    {
        public int Id { get; set; }
        /// <summary>
        /// SourceOperationId, ClientCommandId and ClientCommandHash are all optional, so an invoice
        /// can exist with none of them set.
        /// </summary>
        public Guid? SourceOperationId { get; set; }
        public Guid? ClientCommandId { get; set; }
        public string? ClientCommandHash { get; set; }
        public int? ClientTenantId { get; set; }
        public int? OutletId { get; set; }
        public int? ShiftSessionId { get; set; }
        public int? CustomerId { get; set; }
        public int? AssignedStaffUserId { get; set; }
        public string? AssignedStaffName { get; set; }
        /// <summary>
        /// A new Guid is made for each constructed instance, separate from the int Id and the
        /// InvoiceNumber.
        /// </summary>
        public Guid PublicToken { get; set; } = Guid.NewGuid();

        [Required]
        [StringLength(50)]
        public string InvoiceNumber { get; set; } = string.Empty;

        [StringLength(40)]
        public string ServiceMode { get; set; } = "Counter Sale";

        [StringLength(120)]
        public string AssignedTo { get; set; } = "Counter Desk";

        [StringLength(40)]
        public string AssignedRole { get; set; } = "Counter Desk";

        public DateTime InvoiceDate { get; set; }

        public decimal SubTotal { get; set; }

        /// <summary>
        /// Discount and BargainDiscount are two separate reductions, and nothing in this class
        /// folds them into SubTotal or GrandTotal.
        /// </summary>
        public decimal Discount { get; set; }

        public decimal BargainDiscount { get; set; }

        public string? CouponCode { get; set; }

        public string? CouponName { get; set; }

        public decimal Tax { get; set; }

        /// <summary>
        /// Buyer GST details are optional. Empty strings, not nulls, mark them as absent, and the
        /// GSTIN is capped at 15 characters.
        /// </summary>
        [StringLength(15)] public string CustomerGstin { get; set; } = string.Empty;
        [StringLength(120)] public string CustomerLegalName { get; set; } = string.Empty;
        [StringLength(60)] public string PlaceOfSupply { get; set; } = string.Empty;
        [StringLength(10)] public string SupplierStateCode { get; set; } = string.Empty;
        [StringLength(10)] public string PlaceOfSupplyStateCode { get; set; } = string.Empty;
        public int GstSchemaVersion { get; set; } = 2;
        [StringLength(20)] public string GstDocumentType { get; set; } = "B2C"; // B2B | B2C | Export
        [StringLength(20)] public string GstSupplyType { get; set; } = "Intra-State";
        /// <summary>
        /// The IRN, acknowledgement, signed QR payload (up to 4000 characters), e-way bill and
        /// transporter fields all start empty or null.
        /// </summary>
        [StringLength(80)] public string Irn { get; set; } = string.Empty;
        [StringLength(40)] public string GstAcknowledgementNumber { get; set; } = string.Empty;
        public DateTime? GstAcknowledgementDate { get; set; }
        [StringLength(4000)] public string SignedQrPayload { get; set; } = string.Empty;
        [StringLength(40)] public string EWayBillNumber { get; set; } = string.Empty;
        public DateTime? EWayBillValidUntil { get; set; }
        [StringLength(20)] public string TransporterId { get; set; } = string.Empty;
        [StringLength(20)] public string GstCancellationStatus { get; set; } = string.Empty; // Not Cancelled | Cancelled | Failed
        [StringLength(250)] public string GstCancellationReason { get; set; } = string.Empty;
        public decimal CgstAmount { get; set; }
        public decimal SgstAmount { get; set; }
        public decimal UtgstAmount { get; set; }
        public decimal IgstAmount { get; set; }
        public decimal CessAmount { get; set; }

        public decimal GrandTotal { get; set; }

        public PaymentStatus PaymentStatus { get; set; }

        public bool IsSalesReturn { get; set; }

        /// <summary>
        /// The original invoice id, number and reference are stored separately, so the number can
        /// be read even when the reference is not populated.
        /// </summary>
        public int? OriginalInvoiceId { get; set; }

        public string? OriginalInvoiceNumber { get; set; }

        /// <summary>
        /// RefundMethod is nullable, RefundAmount defaults to zero, and RefundStatus is a free
        /// string capped at 30 characters.
        /// </summary>
        public PaymentMethod? RefundMethod { get; set; }

        public decimal RefundAmount { get; set; }

        public string? RefundReferenceNumber { get; set; }

        [StringLength(30)] public string RefundStatus { get; set; } = string.Empty; // Cash Only Refund | Refunded | Pending Review

        public DateTime CreatedAt { get; set; }

        public Outlet? Outlet { get; set; }
        public ShiftSession? ShiftSession { get; set; }
        public Customer? Customer { get; set; }
        public Invoice? OriginalInvoice { get; set; }
        public ICollection<InvoiceItem> Items { get; set; } = new List<InvoiceItem>();

        public ICollection<Payment> Payments { get; set; } = new List<Payment>();
        public ICollection<InvoiceReceivableAllocation> ReceivableAllocations { get; set; } = new List<InvoiceReceivableAllocation>();
    }

    /// <summary>
    /// Each allocation records one Amount against a single invoice in a tenant and outlet. It also
    /// keeps a reference number, a note, the allocation time, the creator's name and an OperationId
    /// Guid. Its string fields default to empty and are length-limited.
    /// </summary>
    public sealed class InvoiceReceivableAllocation
    {
        public long Id { get; set; }
        public int ClientTenantId { get; set; }
        public int OutletId { get; set; }
        public int InvoiceId { get; set; }
        public decimal Amount { get; set; }
        [StringLength(80)] public string ReferenceNumber { get; set; } = "";
        [StringLength(250)] public string Note { get; set; } = "";
        public DateTime AllocatedAt { get; set; }
        public Guid OperationId { get; set; }
        [StringLength(80)] public string CreatedBy { get; set; } = "";
    }
}
