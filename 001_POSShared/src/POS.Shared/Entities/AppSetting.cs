namespace POS.Shared.Entities;

/// <summary>
/// A simple key-value bag for app-wide configuration shared across modules.
/// </summary>
public class AppSetting
{
    public int Id { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
