using System.Text.Json;
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

/// <summary>
/// Exact jobsheet state replayed by a device that did not originate the command.
/// The outlet copies only schema-listed jobsheet facts at the device's exact
/// authority checkpoint; no device time, random ID, or attachment path crosses.
/// </summary>
public sealed class OutletJobsheetStateDto
{
    public Jobsheet? Job { get; set; }
    public Dictionary<string, List<Dictionary<string, JsonElement>>> Facts { get; set; } = [];
}
