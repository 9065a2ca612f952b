/*
 * A settable data record holding an id, a UTC timestamp, two strings and a JSON element.
 */
namespace POS.Shared.Services;

public sealed class PendingInventoryCommand
{
    public Guid Id { get; set; }
    /// <summary>
    /// Defaults to the UTC time of construction unless assigned later.
    /// </summary>
    public DateTime SavedAt { get; set; } = DateTime.UtcNow;
    public string Path { get; set; } = "";
    public string Authority { get; set; } = "";
    public System.Text.Json.JsonElement Request { get; set; }
}
