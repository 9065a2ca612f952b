/*
 * Holds the jobsheet numbering series for one outlet of a tenant. It keeps a prefix defaulting to
 * "JOB", an optional date token, the next number starting at 1, a padding width defaulting to 4
 * and an active flag.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Entities
{
    public class JobsheetSeriesSettings
    {
        public int Id { get; set; }
        public int ClientTenantId { get; set; }
        public int OutletId { get; set; }

        [Required]
        [MaxLength(30)]
        public string Prefix { get; set; } = "JOB";

        [MaxLength(20)]
        public string DateToken { get; set; } = string.Empty;

        [Required]
        public int NextNumber { get; set; } = 1;

        public int NumberPadding { get; set; } = 4;
        public bool IsActive { get; set; } = true;

        public Outlet? Outlet { get; set; }
    }
}
