/*
 * Describes one outlet of a tenant: its code, name, location, shift rules, active and deleted
 * state, and its categories, dining tables and menus. The shift rules combine start and end times,
 * a grace period defaulting to 30 minutes and a time zone. Three permission flags default to true,
 * while BlockSalesAfterShiftGrace and RequirePublishedShiftAssignment default to false.
 */
using System.ComponentModel.DataAnnotations;
namespace POS.Shared.Entities
{
    public class Outlet
    {
        public int Id { get; set; }
        public int? ClientTenantId { get; set; }
        [Required]
        [StringLength(20)]
        public string Code { get; set; } = string.Empty;

        [StringLength(20)]
        public string CaptainSyncCode { get; set; } = string.Empty;

        [Required]
        [StringLength(150)]
        public string Name { get; set; } = string.Empty;

        [StringLength(120)]
        public string City { get; set; } = string.Empty;

        [StringLength(120)]
        public string State { get; set; } = string.Empty;

        public decimal DefaultCashFloat { get; set; }

        /// <summary>
        /// Capped at five characters each, and both start empty.
        /// </summary>
        [StringLength(5)]
        public string ShiftStartTime { get; set; } = string.Empty;

        [StringLength(5)]
        public string ShiftEndTime { get; set; } = string.Empty;

        public int ShiftGraceMinutes { get; set; } = 30;

        /// <summary>
        /// An IANA time zone identifier, defaulting to Asia/Kolkata.
        /// </summary>
        [StringLength(80)]
        public string TimeZoneId { get; set; } = "Asia/Kolkata";

        public bool AllowOvernightShift { get; set; } = true;

        public bool AllowManualShiftOpen { get; set; } = true;

        public bool AllowManagerCloseOtherUsersShift { get; set; } = true;

        public bool BlockSalesAfterShiftGrace { get; set; }

        public bool RequirePublishedShiftAssignment { get; set; }

        [StringLength(3)]
        public string ShiftRosterTimeFormat { get; set; } = "12"; // 12 | 24

        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Deletion is recorded by IsDeleted, DeletedAt and DeletedByUserId, separately from the
        /// IsActive flag.
        /// </summary>
        public bool IsDeleted { get; set; }
        public DateTime? DeletedAt { get; set; }
        public int? DeletedByUserId { get; set; }
        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }

        public ICollection<Category> Categories { get; set; } = new List<Category>();

        public ICollection<DiningTable> DiningTables { get; set; } = new List<DiningTable>();

        public ICollection<Menu> Menus { get; set; } = new List<Menu>();
    }
}
