/*
 * Release manifest for a channel: schema version, publish time with offset, and product list.
 */
namespace POS.Shared.Dtos;

public sealed class DeviceReleaseManifestDto
{
    public int SchemaVersion { get; set; }
    public string Channel { get; set; } = string.Empty;
    public DateTimeOffset PublishedAtUtc { get; set; }
    public List<DeviceReleaseProductDto> Products { get; set; } = [];
}
