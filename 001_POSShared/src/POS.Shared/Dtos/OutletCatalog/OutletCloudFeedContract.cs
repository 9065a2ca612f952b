/*
 * Fixed string vocabularies for the outlet cloud feed: the three row change actions and six
 * protocol error codes. Each vocabulary comes with an internal membership check.
 */
namespace POS.Shared.Dtos;

/// <summary>
/// Action vocabulary used by the Shared contract.
/// </summary>
public static class OutletCloudChangeActions
{
    public const string Insert = "Insert";
    public const string Update = "Update";
    public const string Delete = "Delete";

    /// <summary>
    /// The comparison is exact and case-sensitive, so "insert", an empty string or null are not
    /// known actions.
    /// </summary>
    internal static bool IsKnown(string? value) =>
        value == Insert || value == Update || value == Delete;
}

/// <summary>Stable error taxonomy for the Shared protocol contract.</summary>
public static class OutletCloudFeedErrorCodes
{
    public const string BaselineRequired = "BaselineRequired";
    public const string RetentionGap = "RetentionGap";
    public const string SchemaMismatch = "SchemaMismatch";
    public const string ContractMismatch = "ContractMismatch";
    public const string InvalidCheckpoint = "InvalidCheckpoint";
    public const string BatchTooLarge = "BatchTooLarge";

    /// <summary>
    /// The same exact-match rule applies here: a null, empty or differently cased code is rejected.
    /// </summary>
    internal static bool IsKnown(string? value) =>
        value == BaselineRequired
        || value == RetentionGap
        || value == SchemaMismatch
        || value == ContractMismatch
        || value == InvalidCheckpoint
        || value == BatchTooLarge;
}
