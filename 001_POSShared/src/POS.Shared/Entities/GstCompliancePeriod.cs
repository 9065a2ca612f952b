/*
 * Describes one GST return period for a tenant, with the return type defaulting to GSTR-3B and a
 * date range. Its Status string has the listed values Open, Locked, Filed and Amended. The lock
 * details and the filing reference, acknowledgement number and filing time sit on the same row.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class GstCompliancePeriod
    {
        public int Id { get; set; }
        public int ClientTenantId { get; set; }
        [Required] public string ReturnType { get; set; } = "GSTR-3B";
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string Status { get; set; } = "Open"; // Open|Locked|Filed|Amended
        public DateTime? LockedAt { get; set; }
        public string LockedBy { get; set; } = string.Empty;
        [Required] public string FilingReference { get; set; } = string.Empty;
        [Required] public string AcknowledgementNumber { get; set; } = string.Empty;
        public DateTime? FiledAt { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}
