/*
 * Holds an outlet's jobsheet numbering settings: prefix, date token, next number, padding width
 * and whether the series is active.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public class JobsheetSeriesSettingsDto
{
    public int Id { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string Prefix { get; set; } = "JOB";
    public string DateToken { get; set; } = string.Empty;
    public int NextNumber { get; set; } = 1;
    public int NumberPadding { get; set; } = 4;
    public bool IsActive { get; set; } = true;
}
