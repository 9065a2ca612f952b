/*
 * Defines the two hub role names and the request and result shapes for enrolling or pairing a
 * device with an outlet hub. Both requests limit HubRole to the same two literals through
 * validation, and OutletHubRoles.Normalize maps loose input onto them. Enrollment identifies the
 * device by id and app version, while pairing supplies a cloud API base URL instead.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public static class OutletHubRoles
{
    public const string Primary = "Primary";
    public const string ReadReplica = "ReadReplica";

    /// <summary>
    /// Only a case-insensitive match on ReadReplica gives ReadReplica; null, empty and any other
    /// text fall back to Primary, so "readreplica" gives ReadReplica and "Replica" gives Primary.
    /// </summary>
    public static string Normalize(string? value)
        => string.Equals(value, ReadReplica, StringComparison.OrdinalIgnoreCase)
            ? ReadReplica
            : Primary;
}

public sealed class OutletHubEnrollRequestDto
{
    /// <summary>
    /// The pattern is case-sensitive and must cover the whole value, so "primary" fails validation
    /// even though Normalize would accept it.
    /// </summary>
    [Required]
    [RegularExpression("Primary|ReadReplica")]
    public string HubRole { get; set; } = OutletHubRoles.Primary;

    [Required]
    [MaxLength(30)]
    public string SyncCode { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string DeviceId { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string DeviceName { get; set; } = string.Empty;

    [Required]
    [MaxLength(50)]
    public string AppVersion { get; set; } = string.Empty;
}

public sealed class OutletHubEnrollResultDto
{
    public bool IsSuccess { get; set; }
    public string HubRole { get; set; } = OutletHubRoles.Primary;
    public string Message { get; set; } = string.Empty;
    public string HubToken { get; set; } = string.Empty;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletCode { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public DateTime EntitlementExpiresAtUtc { get; set; }
}

public sealed class OutletHubPairRequestDto
{
    [Required]
    [RegularExpression("Primary|ReadReplica")]
    public string HubRole { get; set; } = OutletHubRoles.Primary;

    [Required]
    [Url]
    [MaxLength(500)]
    public string CloudApiBaseUrl { get; set; } = string.Empty;

    [Required]
    [MaxLength(30)]
    public string SyncCode { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string DeviceName { get; set; } = string.Empty;
}
