/*
 * Client session mode names. Each value equals its constant's name through nameof, so renaming a
 * constant changes the stored string.
 */
namespace POS.Shared.Dtos;

public static class ClientSessionModes
{
    public const string SignedOut = nameof(SignedOut);

    public const string CloudAuthenticated = nameof(CloudAuthenticated);

    public const string HubAuthenticated = nameof(HubAuthenticated);

    public const string PrimaryOffline = nameof(PrimaryOffline);

    public const string ReplicaReadOnly = nameof(ReplicaReadOnly);

    public const string Revalidating = nameof(Revalidating);
}
