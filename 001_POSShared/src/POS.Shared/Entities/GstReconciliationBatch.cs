/*
 * Summarises one import of GST portal data for a tenant and return period. It keeps the source
 * file name and a SHA-256 string, a count of portal documents, and how many of them matched,
 * differed or were missing. It also holds the portal ITC total beside the matched ITC total, while
 * the per-document results are in Lines.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class GstReconciliationBatch
    {
        public long Id { get; set; }
        public int ClientTenantId { get; set; }
        public string ReturnPeriod { get; set; } = string.Empty;
        public string SourceFileName { get; set; } = string.Empty;
        public string SourceSha256 { get; set; } = string.Empty;
        public int PortalDocumentCount { get; set; }
        public int MatchedCount { get; set; }
        public int DifferenceCount { get; set; }
        public int MissingCount { get; set; }
        public decimal PortalItcAmount { get; set; }
        public decimal MatchedItcAmount { get; set; }
        public string Status { get; set; } = "Imported";
        public string ImportedBy { get; set; } = string.Empty;
        public DateTime ImportedAt { get; set; }
        public ICollection<GstReconciliationLine> Lines { get; set; } = new List<GstReconciliationLine>();
    }
}
