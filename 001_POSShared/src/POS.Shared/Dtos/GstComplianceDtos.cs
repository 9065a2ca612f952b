/*
 * Carries GST compliance data: return-period state, a request to move a period to another status,
 * per-invoice e-invoice and e-way bill identifiers, and GSTR-2B import lines with the
 * reconciliation counts from an import. Return types and statuses are free strings, not enums.
 * Code that compares them must therefore match the exact text, such as "GSTR-3B", "Open" or
 * "Locked".
 */
namespace POS.Shared.Dtos
{
    public class GstCompliancePeriodDto
    {
        public int Id { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string ReturnType { get; set; } = "GSTR-3B";
        /// <summary>
        /// A new period object starts as "Open", while a transition built without setting Status
        /// carries "Locked", so the two types have different defaults.
        /// </summary>
        public string Status { get; set; } = "Open";
        /// <summary>
        /// Nullable, so a period that has not been locked or filed keeps these timestamps null.
        /// </summary>
        public DateTime? LockedAt { get; set; }
        public string LockedBy { get; set; } = string.Empty;
        public DateTime? FiledAt { get; set; }
        public string FilingReference { get; set; } = string.Empty;
        public string AcknowledgementNumber { get; set; } = string.Empty;
    }

    public class GstPeriodTransitionDto
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string ReturnType { get; set; } = "GSTR-3B";
        public string Status { get; set; } = "Locked";
        public string FilingReference { get; set; } = string.Empty;
        public string AcknowledgementNumber { get; set; } = string.Empty;
    }

    public class GstDocumentComplianceDto
    {
        public int InvoiceId { get; set; }
        public string Irn { get; set; } = string.Empty;
        public string AcknowledgementNumber { get; set; } = string.Empty;
        public DateTime? AcknowledgementDate { get; set; }
        public string SignedQrPayload { get; set; } = string.Empty;
        public string EWayBillNumber { get; set; } = string.Empty;
        public DateTime? EWayBillValidUntil { get; set; }
        public string TransporterId { get; set; } = string.Empty;
        public string VehicleNumber { get; set; } = string.Empty;
    }

    public class Gstr2bImportLineDto
    {
        public string SupplierGstin { get; set; } = string.Empty;
        public string SupplierInvoiceNumber { get; set; } = string.Empty;
        public DateTime? SupplierInvoiceDate { get; set; }
        /// <summary>
        /// The taxable value and the tax on it are held as two separate decimals, so neither one
        /// includes the other.
        /// </summary>
        public decimal TaxableAmount { get; set; }
        public decimal TaxAmount { get; set; }
    }

    public class Gstr2bImportResultDto
    {
        /// <summary>
        /// Declared as long, unlike the int identifiers elsewhere in these types.
        /// </summary>
        public long BatchId { get; set; }
        public bool WasAlreadyImported { get; set; }
        public int MatchedCount { get; set; }
        public int DifferenceCount { get; set; }
        public int MissingCount { get; set; }
    }
}
