/*
 * Holds print layout choices for a tenant's jobsheets. These cover the header title, business
 * contact details, header and footer text, terms, bullet style, theme, content layout and whether
 * a QR code is shown.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class JobsheetTemplateSettings
    {
        public int Id { get; set; }
        public int ClientTenantId { get; set; }
        /// <summary>
        /// Nullable, so a row need not be tied to any one outlet.
        /// </summary>
        public int? OutletId { get; set; }

        [MaxLength(80)]
        public string HeaderTitle { get; set; } = "SERVICE JOB SHEET";

        [MaxLength(180)]
        public string BusinessName { get; set; } = string.Empty;

        [MaxLength(40)]
        public string PhoneNumber { get; set; } = string.Empty;

        [MaxLength(40)]
        public string WhatsAppNumber { get; set; } = string.Empty;

        [MaxLength(600)]
        public string Address { get; set; } = string.Empty;

        [MaxLength(220)]
        public string HeaderText { get; set; } = string.Empty;

        [MaxLength(220)]
        public string FooterText { get; set; } = string.Empty;

        /// <summary>
        /// Terms are kept twice: here as a plain-text default paragraph, and in TermsJson below,
        /// which defaults to "[]", an empty JSON array. Nothing in this class keeps the two in
        /// step.
        /// </summary>
        [MaxLength(4000)]
        public string TermsAndConditions { get; set; } = "Jobsheet must be produced when taking delivery. Warranty applies only to the repair recorded on this jobsheet. Uncollected devices may be handled according to store policy.";

        [MaxLength(8000)]
        public string TermsJson { get; set; } = "[]";

        [MaxLength(40)]
        public string BulletStyle { get; set; } = "Numbered";

        [MaxLength(40)]
        public string Theme { get; set; } = "Premium Emerald";

        [MaxLength(80)]
        public string ContentLayout { get; set; } = "Service Classic";

        public bool ShowQrCode { get; set; } = true;
    }
}
