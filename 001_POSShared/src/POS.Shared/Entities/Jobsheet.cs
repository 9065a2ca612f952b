/*
 * Captures one device repair job at an outlet: customer contact, the device and its faults, and
 * estimated and advance amounts. It also holds the status, which starts at "Received", the
 * delivery timing, technician notes and optional device unlock details. Each text field is capped
 * with MaxLength.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class Jobsheet
    {
        public int Id { get; set; }
        public int ClientTenantId { get; set; }
        public int OutletId { get; set; }

        [Required]
        [MaxLength(50)]
        public string JobsheetNumber { get; set; } = string.Empty;

        /// <summary>
        /// A new Guid is made for each constructed instance, independent of the int Id and the
        /// JobsheetNumber.
        /// </summary>
        public Guid PublicToken { get; set; } = Guid.NewGuid();

        [Required]
        [MaxLength(150)]
        public string CustomerName { get; set; } = string.Empty;

        [Required]
        [MaxLength(20)]
        public string Mobile { get; set; } = string.Empty;

        [Required]
        [MaxLength(60)]
        public string DeviceType { get; set; } = "Mobile";

        [Required]
        [MaxLength(80)]
        public string Brand { get; set; } = string.Empty;

        [Required]
        [MaxLength(120)]
        public string ModelName { get; set; } = string.Empty;

        [MaxLength(120)]
        public string SerialOrImei { get; set; } = string.Empty;

        [MaxLength(1000)]
        public string ReportedFault { get; set; } = string.Empty;

        [MaxLength(500)]
        public string OtherFault { get; set; } = string.Empty;

        [MaxLength(500)]
        public string Accessories { get; set; } = string.Empty;

        /// <summary>
        /// The estimate and the advance are separate amounts; no balance due is stored or derived
        /// here.
        /// </summary>
        public decimal EstimatedAmount { get; set; }
        public decimal AdvanceAmount { get; set; }

        [Required]
        [MaxLength(40)]
        public string AdvancePaymentMethod { get; set; } = "Cash";

        [Required]
        [MaxLength(30)]
        public string Status { get; set; } = "Received";

        public DateTime ReceivedAt { get; set; }
        public DateTime? ExpectedDeliveryAt { get; set; }

        [MaxLength(100)]
        public string ReceivedBy { get; set; } = string.Empty;

        [MaxLength(1000)]
        public string TechnicianNotes { get; set; } = string.Empty;

        /// <summary>
        /// HasDeviceUnlock and the DeviceUnlockType and DeviceUnlockValue strings are independent
        /// fields. Nothing in this class ties the flag to the other two.
        /// </summary>
        public bool HasDeviceUnlock { get; set; }

        [MaxLength(30)]
        public string DeviceUnlockType { get; set; } = string.Empty;

        [MaxLength(250)]
        public string DeviceUnlockValue { get; set; } = string.Empty;

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }

        public Outlet? Outlet { get; set; }
    }
}
