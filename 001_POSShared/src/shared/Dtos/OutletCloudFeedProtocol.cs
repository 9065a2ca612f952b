/*
 * Fixed name, versions and bounds for the cloud feed protocol.
 */
namespace POS.Shared.Dtos;

public static class OutletCloudFeedProtocol
{
    public const string Name = "galdano-cloud-feed-v3";
    public const int Version = 3;
    public const int FeedSchemaVersion = 1;
    public const string HashAlgorithm = "SHA-256";
    /// <summary>
    /// SHA-256 yields 32 bytes, written as 64 hex characters.
    /// </summary>
    public const int Sha256HexLength = 64;
    public const int DefaultMaxBatches = 100;
    public const int MaximumBatches = 250;
    /// <summary>
    /// The default is 32 MiB, and a chosen limit sits between 64 KiB and 64 MiB.
    /// </summary>
    public const int DefaultMaxBytes = 32 * 1024 * 1024;
    public const int MinimumMaxBytes = 64 * 1024;
    public const int MaximumMaxBytes = 64 * 1024 * 1024;
    public const int MaximumChangesPerSourceTransaction = 10_000;
    public const int MaximumHubIdLength = 120;
}
