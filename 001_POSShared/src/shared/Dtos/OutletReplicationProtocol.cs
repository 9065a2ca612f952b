/*
 * Replication limits. The JSON limit counts UTF-16 code units, which is string Length, not bytes.
 */
namespace POS.Shared.Dtos;

public static class OutletReplicationProtocol
{
    public const int MaximumWireBytes = 64 * 1024 * 1024;

    public const int MaximumChangesPerTransaction = 512;

    public const int MaximumAffectedRowsPerTransaction = 10_000;

    public const int MaximumJsonCodeUnitsPerChangeImage = 10 * 1024 * 1024;
}
