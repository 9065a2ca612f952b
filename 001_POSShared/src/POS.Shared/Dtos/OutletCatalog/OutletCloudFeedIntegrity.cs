/*
 * Produces and checks SHA-256 hashes for three feed envelopes: a row change, a source transaction
 * batch and a delivery. Each Compute method copies its envelope into a fresh instance with that
 * envelope's own hash field set to empty. It then serialises the copy with fixed JSON options and
 * hex-encodes the digest, so a stored hash never feeds into its own value. Each Verify method
 * recomputes the hash and compares it in fixed time against the supplied one, after a hex-format
 * check.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace POS.Shared.Dtos;

/// <summary>
/// Deterministic hashes for cloud-feed contract envelopes, computed over a stable
/// serialization with the envelope's own hash field cleared.
/// </summary>
public static class OutletCloudFeedIntegrity
{
    /// <summary>
    /// Never writes every property even when it is null or default, and Strict keeps numbers as
    /// JSON numbers. Equal field values therefore produce equal bytes and equal hashes.
    /// </summary>
    private static readonly JsonSerializerOptions CanonicalJson = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        NumberHandling = JsonNumberHandling.Strict,
        WriteIndented = false
    };

    public static string ComputeRowChangeHash(OutletCloudRowChangeDto change)
    {
        ArgumentNullException.ThrowIfNull(change);
        // Copying field by field leaves the caller's PayloadHash untouched. A property added to
        // the DTO must also be copied here, or it takes its default value and drops out of the
        // hash.
        return Hash(new OutletCloudRowChangeDto
        {
            ChangeId = change.ChangeId,
            BatchId = change.BatchId,
            ClientTenantId = change.ClientTenantId,
            OutletId = change.OutletId,
            HubId = change.HubId,
            Sequence = change.Sequence,
            ChangeOrdinal = change.ChangeOrdinal,
            SchemaName = change.SchemaName,
            TableName = change.TableName,
            Action = change.Action,
            RecordKeyJson = change.RecordKeyJson,
            BeforeJson = change.BeforeJson,
            AfterJson = change.AfterJson,
            SchemaHash = change.SchemaHash,
            PayloadHash = string.Empty,
            OccurredAtUtc = change.OccurredAtUtc
        });
    }

    public static string ComputeBatchHash(OutletCloudSourceTransactionBatchDto batch)
    {
        ArgumentNullException.ThrowIfNull(batch);
        // Changes is carried over as is, so every nested row change, including its PayloadHash, is
        // covered by the batch hash. Editing any row therefore changes both hashes.
        return Hash(new OutletCloudSourceTransactionBatchDto
        {
            BatchId = batch.BatchId,
            SourceInstanceId = batch.SourceInstanceId,
            SourceTransactionId = batch.SourceTransactionId,
            ClientTenantId = batch.ClientTenantId,
            OutletId = batch.OutletId,
            HubId = batch.HubId,
            OriginHubId = batch.OriginHubId,
            FirstSequence = batch.FirstSequence,
            LastSequence = batch.LastSequence,
            ChangeCount = batch.ChangeCount,
            IsComplete = batch.IsComplete,
            SourceStartedAtUtc = batch.SourceStartedAtUtc,
            CommittedAtUtc = batch.CommittedAtUtc,
            ContentHash = string.Empty,
            Changes = batch.Changes
        });
    }

    public static string ComputeDeliveryHash(OutletCloudFeedDeliveryDto delivery)
    {
        ArgumentNullException.ThrowIfNull(delivery);
        // Batches go in whole, so the delivery hash covers each batch's ContentHash and every
        // nested change.
        return Hash(new OutletCloudFeedDeliveryDto
        {
            DeliveryId = delivery.DeliveryId,
            ClientTenantId = delivery.ClientTenantId,
            OutletId = delivery.OutletId,
            HubId = delivery.HubId,
            PreviousSequence = delivery.PreviousSequence,
            ThroughSequence = delivery.ThroughSequence,
            ContentHash = string.Empty,
            Batches = delivery.Batches
        });
    }

    /// <summary>
    /// A null envelope skips hashing and is compared against an empty string, so the result rests
    /// on the hex check of a null supplied value.
    /// </summary>
    public static bool VerifyRowChangeHash(OutletCloudRowChangeDto? change) =>
        FixedTimeEquals(change?.PayloadHash, change is null ? string.Empty : ComputeRowChangeHash(change));

    public static bool VerifyBatchHash(OutletCloudSourceTransactionBatchDto? batch) =>
        FixedTimeEquals(batch?.ContentHash, batch is null ? string.Empty : ComputeBatchHash(batch));

    public static bool VerifyDeliveryHash(OutletCloudFeedDeliveryDto? delivery) =>
        FixedTimeEquals(delivery?.ContentHash, delivery is null ? string.Empty : ComputeDeliveryHash(delivery));

    /// <summary>
    /// A SHA-256 digest is 32 bytes, which ToHexString renders as 64 uppercase hex characters.
    /// </summary>
    private static string Hash<T>(T value) =>
        Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value, CanonicalJson)));

    private static bool FixedTimeEquals(string? supplied, string computed)
    {
        // Checking the format first keeps FromHexString from throwing on malformed or odd-length
        // input.
        if (!OutletCloudFeedValidator.IsSha256Hex(supplied))
        {
            return false;
        }

        // Comparing decoded bytes makes the case of the supplied hex irrelevant. The comparison's
        // running time does not depend on where the first mismatch falls.
        return CryptographicOperations.FixedTimeEquals(
            Convert.FromHexString(supplied!),
            Convert.FromHexString(computed));
    }
}
