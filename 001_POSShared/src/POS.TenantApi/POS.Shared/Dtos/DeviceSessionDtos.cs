/*
 * Holds the reason for revoking a device session and the client's session state, whose Mode string
 * alone drives the derived offline, read-only and revalidating flags.
 */
namespace POS.Shared.Dtos;

public sealed class RevokeDeviceSessionRequestDto
{
    public string Reason { get; set; } = string.Empty;
}

public sealed class ClientSessionStatusDto
{
    public bool IsAuthenticated { get; set; }
    public string Mode { get; set; } = "SignedOut";
    public string Message { get; set; } = "Sign in to continue.";
    public DateTime? LastValidatedAtUtc { get; set; }
    public DateTime? OfflineAccessExpiresAtUtc { get; set; }

    /// <summary>
    /// Both offline modes count as offline, but only the replica mode is also read-only.
    /// </summary>
    public bool IsOffline => Mode is "PrimaryOffline" or "ReplicaReadOnly";
    public bool IsReadOnly => Mode == "ReplicaReadOnly";
    public bool IsRevalidating => Mode == "Revalidating";
}
