/*
 * Checks the feed protocol's pull requests and responses, deliveries, baselines and both kinds of
 * acknowledgement. It throws InvalidOperationException through Fail at the first broken rule
 * instead of returning a result. Each response check takes the request it answers, requires the
 * same tenant, outlet and Hub scope, and requires echoed identifiers, hashes and sequence numbers
 * to match. Deliveries are checked from the top down: the envelope, then every transaction batch,
 * then every row change, with hash checks handed to OutletCloudFeedIntegrity. The class holds no
 * state, and the pairwise checks call the single-object checks first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace POS.Shared.Dtos;

/// <summary>Validates feed envelopes without depending on Web pipeline infrastructure.</summary>
public static class OutletCloudFeedValidator
{
    /// <summary>
    /// Rejects a malformed pull request before any response is compared with it;
    /// ValidatePullResponse runs this as its first step.
    /// </summary>
    public static void ValidatePullRequest(OutletCloudFeedPullRequestDto request)
    {
        ArgumentNullException.ThrowIfNull(request);
        RequireProtocol(request.ProtocolVersion);
        RequireScope(request.ClientTenantId, request.OutletId, request.HubId);
        // Sequence 0 is allowed and means no checkpoint yet; only a positive PreviousSequence
        // counts as a resumed feed below.
        RequireNonNegative(request.PreviousSequence, nameof(request.PreviousSequence));
        if (request.FeedSchemaVersion <= 0)
            Fail($"{nameof(request.FeedSchemaVersion)} must be positive.");
        // A resumed request (PreviousSequence above zero) must carry a well-formed contract hash,
        // while a fresh request at 0 may omit it.
        if (request.PreviousSequence > 0 && !IsSha256Hex(request.KnownContractHash))
            Fail("A resumed feed request must include a valid contract hash.");
        // On a fresh request a supplied hash must still be well formed; a null or empty value
        // skips this check.
        if (!string.IsNullOrEmpty(request.KnownContractHash) && !IsSha256Hex(request.KnownContractHash))
            Fail($"{nameof(request.KnownContractHash)} must be a SHA-256 hexadecimal value.");
        // The relational pattern fails values on either side of the range, so 0 and MaximumBatches
        // + 1 fail while 1 and MaximumBatches pass.
        if (request.MaxBatches is < 1 or > OutletCloudFeedProtocol.MaximumBatches)
            Fail($"MaxBatches must be between 1 and {OutletCloudFeedProtocol.MaximumBatches}.");
        // This uses the same inclusive range check for the byte budget, bounded by the protocol's
        // minimum and maximum constants.
        if (request.MaxBytes is < OutletCloudFeedProtocol.MinimumMaxBytes or > OutletCloudFeedProtocol.MaximumMaxBytes)
            Fail($"MaxBytes must be between {OutletCloudFeedProtocol.MinimumMaxBytes} and {OutletCloudFeedProtocol.MaximumMaxBytes}.");
        RequireUtc(request.RequestedAtUtc, nameof(request.RequestedAtUtc));
    }

    /// <summary>
    /// Checks a response against the request that produced it, then takes exactly one of three
    /// paths: a baseline demand, a batch-size error, or a normal response that either stays put or
    /// carries one delivery.
    /// </summary>
    public static void ValidatePullResponse(
        OutletCloudFeedPullRequestDto request,
        OutletCloudFeedPullResponseDto response)
    {
        // The request is validated again so that every request field compared below is known to be
        // well formed.
        ValidatePullRequest(request);

        ArgumentNullException.ThrowIfNull(response);
        RequireProtocol(response.ProtocolVersion);
        RequireSameScope(request.ClientTenantId, request.OutletId, request.HubId,
            response.ClientTenantId, response.OutletId, response.HubId, "pull response");
        // The server must answer from the checkpoint the client asked for, so a request from 100
        // cannot be answered with a window that starts at 90.
        if (response.PreviousSequence != request.PreviousSequence)
            Fail("The response checkpoint does not match the requested checkpoint.");
        // Requires 0 <= PreviousSequence <= ThroughSequence <= HighWatermark, for example 100, 120
        // and 150.
        RequireSequenceWindow(response.PreviousSequence, response.ThroughSequence, response.HighWatermark);
        RequireRetentionWindow(response.RetentionFloorSequence, response.HighWatermark);
        if (response.FeedSchemaVersion <= 0)
            Fail("The response feed schema version must be positive.");
        RequireHash(response.ContractHash, nameof(response.ContractHash));
        RequireUtc(response.ServerTimeUtc, nameof(response.ServerTimeUtc));

        // This path returns before the schema-version and contract-hash equality checks below, so
        // a response that differs from the request on those can still pass here. It must not
        // deliver data, move the checkpoint or report more pending data, and it must carry a valid
        // error.
        if (response.RequiresBaseline)
        {
            if (response.Delivery is not null || response.ThroughSequence != response.PreviousSequence || response.HasMore)
                Fail("A baseline-required response cannot deliver or advance feed data.");
            ValidateError(response.Error, required: true);
            return;
        }

        // Outside the baseline path, only the batch-size error code is accepted, and that response
        // must also leave the checkpoint unchanged.
        if (response.Error is not null)
        {
            if (response.Error.Code != "BatchTooLarge")
                Fail("A normal feed response can contain only an actionable batch-size error.");
            if (response.Delivery is not null || response.ThroughSequence != response.PreviousSequence)
                Fail("A batch-size response cannot deliver or advance feed data.");
            // The error must show that data is still pending: previous 100, through 100, high 150
            // and HasMore true pass, but a high watermark of 100 fails.
            if (!response.HasMore || response.HighWatermark <= response.PreviousSequence)
                Fail("A batch-size response must retain pending feed data at the current checkpoint.");
            ValidateError(response.Error, required: true);
            return;
        }

        // From here on the response is a normal one, so it must use the request's schema version.
        // When the request named a contract hash, the response must use the same hash, ignoring
        // letter case.
        if (request.FeedSchemaVersion != response.FeedSchemaVersion)
            Fail("The response feed schema version differs from the request.");
        if (!string.IsNullOrEmpty(request.KnownContractHash) &&
            !string.Equals(request.KnownContractHash, response.ContractHash, StringComparison.OrdinalIgnoreCase))
            Fail("The response contract hash differs from the request.");
        // HasMore must state exactly whether data remains past ThroughSequence: through 120 with
        // high 150 needs true, and through 150 with high 150 needs false.
        if (response.HasMore != response.ThroughSequence < response.HighWatermark)
            Fail("HasMore contradicts the response watermark.");
        // An empty scan, where through equals previous, is valid only without a delivery, for
        // example a caught-up client at 150 with a high watermark of 150.
        if (response.ThroughSequence == response.PreviousSequence)
        {
            if (response.Delivery is not null)
                Fail("A response that did not scan new sequences cannot contain a delivery.");
            return;
        }

        // Fail is marked DoesNotReturn, so after this check nullable analysis treats Delivery as
        // non-null in the lines that follow.
        if (response.Delivery is null)
            Fail("An advancing response must contain a durable delivery envelope.");

        // The delivery is validated in full, then tied to its envelope by scope and by its exact
        // sequence window.
        ValidateDelivery(response.Delivery);
        RequireSameScope(response.ClientTenantId, response.OutletId, response.HubId,
            response.Delivery.ClientTenantId, response.Delivery.OutletId, response.Delivery.HubId, "delivery");
        if (response.Delivery.PreviousSequence != response.PreviousSequence ||
            response.Delivery.ThroughSequence != response.ThroughSequence)
            Fail("The delivery sequence window differs from its response envelope.");
    }

    /// <summary>
    /// Validates one delivery envelope and every batch and row change in it. Ordering and
    /// uniqueness are enforced across the whole delivery as well as within each batch.
    /// </summary>
    public static void ValidateDelivery(OutletCloudFeedDeliveryDto delivery)
    {
        ArgumentNullException.ThrowIfNull(delivery);

        RequireId(delivery.DeliveryId, nameof(delivery.DeliveryId));
        RequireScope(delivery.ClientTenantId, delivery.OutletId, delivery.HubId);
        // Passing ThroughSequence as the high watermark limits this to a non-negative start and an
        // end that does not go backwards; the next check then requires a strict advance.
        RequireSequenceWindow(delivery.PreviousSequence, delivery.ThroughSequence, delivery.ThroughSequence);
        if (delivery.ThroughSequence <= delivery.PreviousSequence)
            Fail("A delivery must advance beyond PreviousSequence.");
        // The hash format is checked first, then the integrity helper must accept the hash against
        // the delivery's contents.
        RequireHash(delivery.ContentHash, nameof(delivery.ContentHash));
        if (!OutletCloudFeedIntegrity.VerifyDeliveryHash(delivery))
            Fail("The delivery content hash is invalid.");
        if (delivery.Batches is null)
            Fail("Delivery batches cannot be null.");

        // Batch IDs and change IDs are tracked over the whole delivery, so a change ID repeated in
        // two different batches fails here even though each batch passes on its own.
        var batchIds = new HashSet<Guid>();
        var changeIds = new HashSet<Guid>();
        // Each batch must start after the previous batch's LastSequence, and the first batch must
        // start after the delivery's PreviousSequence. With previous 10, batches 11-13 then 14-20
        // pass, but 11-13 then 13-20 fail as overlapping.
        long expectedBatchFirstSequence = delivery.PreviousSequence;
        long previousChangeSequence = delivery.PreviousSequence;

        foreach (var batch in delivery.Batches)
        {
            if (!batchIds.Add(batch.BatchId))
                Fail("A delivery cannot contain the same source transaction batch twice.");

            ValidateBatch(batch, delivery.ClientTenantId, delivery.OutletId, delivery.HubId);
            if (batch.FirstSequence <= expectedBatchFirstSequence)
                Fail("Transaction batches must be ordered and have non-overlapping sequence ranges.");
            // A batch may end at ThroughSequence but not past it, so a delivery window from 10 to
            // 20 rejects a batch that ends at 21.
            if (batch.LastSequence > delivery.ThroughSequence)
                Fail("A transaction batch falls outside the delivery sequence window.");
            expectedBatchFirstSequence = batch.LastSequence;

            foreach (var change in batch.Changes)
            {
                if (!changeIds.Add(change.ChangeId))
                    Fail("A delivery cannot contain the same row change twice.");
                // This counter is never reset per batch, so change sequences must keep rising
                // across batch boundaries.
                if (change.Sequence <= previousChangeSequence)
                    Fail("Row change sequences must be strictly increasing across a delivery.");
                previousChangeSequence = change.Sequence;
            }
        }
    }

    /// <summary>
    /// Checks a baseline envelope together with its full snapshot and the watermark the client
    /// resumes from after applying it.
    /// </summary>
    public static void ValidateBaseline(OutletCloudFeedBaselineResponseDto baseline)
    {
        ArgumentNullException.ThrowIfNull(baseline);
        RequireProtocol(baseline.ProtocolVersion);
        RequireId(baseline.BaselineId, nameof(baseline.BaselineId));
        RequireScope(baseline.ClientTenantId, baseline.OutletId, baseline.HubId);
        if (baseline.FeedSchemaVersion <= 0)
            Fail("The baseline feed schema version must be positive.");
        RequireHash(baseline.ContractHash, nameof(baseline.ContractHash));
        RequireHash(baseline.ContentHash, nameof(baseline.ContentHash));
        RequireUtc(baseline.ServerTimeUtc, nameof(baseline.ServerTimeUtc));

        // Both parts are required, because the checks below read from each one without further
        // null checks.
        if (baseline.Snapshot is null || baseline.Watermark is null)
            Fail("A baseline must contain both a full snapshot and its atomic watermark.");
        if (!baseline.Snapshot.IsFullSnapshot)
            Fail("A feed baseline must contain a full snapshot.");
        // Only tenant and outlet are compared against the snapshot; the Hub is compared on the
        // watermark below.
        if (baseline.Snapshot.ClientTenantId != baseline.ClientTenantId ||
            baseline.Snapshot.OutletId != baseline.OutletId)
            Fail("The baseline snapshot scope differs from its envelope.");
        // The snapshot must carry the same content hash as the envelope, compared without regard
        // to letter case.
        if (!string.Equals(baseline.Snapshot.ContentHash, baseline.ContentHash, StringComparison.OrdinalIgnoreCase))
            Fail("The baseline snapshot hash differs from its envelope.");
        RequireUtc(baseline.Snapshot.GeneratedAtUtc, nameof(baseline.Snapshot.GeneratedAtUtc));

        var watermark = baseline.Watermark;
        RequireSameScope(baseline.ClientTenantId, baseline.OutletId, baseline.HubId,
                watermark.ClientTenantId, watermark.OutletId, watermark.HubId, "baseline watermark");
        if (watermark.BaselineId != baseline.BaselineId)
            Fail("The watermark does not belong to this baseline.");
        if (watermark.FeedSchemaVersion != baseline.FeedSchemaVersion)
            Fail("The watermark feed schema version differs from its baseline.");
        if (!string.Equals(watermark.ContractHash, baseline.ContractHash, StringComparison.OrdinalIgnoreCase))
            Fail("The watermark contract hash differs from its baseline.");
        // With a start of 0 this requires 0 <= ThroughSequence <= HighWatermark. The next check
        // then pins ThroughSequence to the high watermark, for example both at 500.
        RequireSequenceWindow(0, watermark.ThroughSequence, watermark.HighWatermark);
        if (watermark.ThroughSequence != watermark.HighWatermark)
            Fail("An atomic baseline watermark must start at the captured high watermark.");
        // The retention floor may sit at most one past the captured high watermark.
        RequireRetentionWindow(watermark.RetentionFloorSequence, watermark.HighWatermark);
        RequireUtc(watermark.CapturedAtUtc, nameof(watermark.CapturedAtUtc));
    }

    /// <summary>
    /// Validates the baseline first, then requires the acknowledgement to echo its scope, ID,
    /// schema version, watermark position and both hashes.
    /// </summary>
    public static void ValidateBaselineAckRequest(
        OutletCloudFeedBaselineAckRequestDto acknowledgement,
        OutletCloudFeedBaselineResponseDto baseline)
    {
        ArgumentNullException.ThrowIfNull(acknowledgement);
        ValidateBaseline(baseline);
        RequireProtocol(acknowledgement.ProtocolVersion);
        RequireSameScope(baseline.ClientTenantId, baseline.OutletId, baseline.HubId,
            acknowledgement.ClientTenantId, acknowledgement.OutletId, acknowledgement.HubId,
            "baseline acknowledgement");
        // Every identifying field must match at once, so acknowledging a baseline with the right
        // ID but a stale content hash fails.
        if (acknowledgement.BaselineId != baseline.BaselineId ||
            acknowledgement.FeedSchemaVersion != baseline.FeedSchemaVersion ||
            acknowledgement.ThroughSequence != baseline.Watermark.ThroughSequence ||
            !string.Equals(acknowledgement.ContractHash, baseline.ContractHash, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(acknowledgement.ContentHash, baseline.ContentHash, StringComparison.OrdinalIgnoreCase))
            Fail("The baseline acknowledgement does not identify the issued baseline exactly.");
        RequireUtc(acknowledgement.AppliedAtUtc, nameof(acknowledgement.AppliedAtUtc));
    }

    /// <summary>
    /// Checks the server's answer to a baseline acknowledgement against the acknowledgement it
    /// answers; the baseline itself is not examined again here.
    /// </summary>
    public static void ValidateBaselineAckResponse(
        OutletCloudFeedBaselineAckRequestDto acknowledgement,
        OutletCloudFeedBaselineAckResponseDto response)
    {
        ArgumentNullException.ThrowIfNull(acknowledgement);
        ArgumentNullException.ThrowIfNull(response);
        RequireProtocol(response.ProtocolVersion);
        RequireSameScope(acknowledgement.ClientTenantId, acknowledgement.OutletId, acknowledgement.HubId,
            response.ClientTenantId, response.OutletId, response.HubId, "baseline acknowledgement response");
        if (response.BaselineId != acknowledgement.BaselineId ||
            response.FeedSchemaVersion != acknowledgement.FeedSchemaVersion ||
            response.ThroughSequence != acknowledgement.ThroughSequence ||
            !string.Equals(response.ContractHash, acknowledgement.ContractHash, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(response.ContentHash, acknowledgement.ContentHash, StringComparison.OrdinalIgnoreCase))
            Fail("The baseline acknowledgement response does not identify the request exactly.");
        // CurrentSequence must lie between 0 and the Cloud high watermark.
        RequireNonNegative(response.CurrentSequence, nameof(response.CurrentSequence));
        RequireNonNegative(response.HighWatermark, nameof(response.HighWatermark));
        if (response.CurrentSequence > response.HighWatermark)
            Fail("The baseline acknowledgement checkpoint exceeds the Cloud high watermark.");
        // An accepted answer has no error and a checkpoint at or past the acknowledged position,
        // so for through 500 a current sequence of 500 or 520 passes and 480 fails. A rejected
        // answer must carry a valid error and cannot also claim an earlier acknowledgement.
        if (response.Accepted)
        {
            if (response.Error is not null || response.CurrentSequence < response.ThroughSequence)
                Fail("An accepted baseline acknowledgement must preserve the issued watermark.");
        }
        else
        {
            if (response.AlreadyAcknowledged)
                Fail("A rejected baseline acknowledgement cannot be marked as already acknowledged.");
            ValidateError(response.Error, required: true);
        }
        RequireUtc(response.ServerTimeUtc, nameof(response.ServerTimeUtc));
    }

    /// <summary>
    /// Validates the delivery, then requires the acknowledgement to name that delivery exactly and
    /// to list its applied batches.
    /// </summary>
    public static void ValidateAckRequest(
        OutletCloudFeedAckRequestDto acknowledgement,
        OutletCloudFeedDeliveryDto delivery)
    {
        ArgumentNullException.ThrowIfNull(acknowledgement);
        ValidateDelivery(delivery);
        RequireProtocol(acknowledgement.ProtocolVersion);
        RequireSameScope(delivery.ClientTenantId, delivery.OutletId, delivery.HubId,
            acknowledgement.ClientTenantId, acknowledgement.OutletId, acknowledgement.HubId, "acknowledgement");
        if (acknowledgement.DeliveryId != delivery.DeliveryId ||
            acknowledgement.PreviousSequence != delivery.PreviousSequence ||
            acknowledgement.ThroughSequence != delivery.ThroughSequence ||
            !string.Equals(acknowledgement.ContentHash, delivery.ContentHash, StringComparison.OrdinalIgnoreCase))
            Fail("The acknowledgement does not identify the delivered envelope exactly.");
        if (acknowledgement.AppliedBatchIds is null)
            Fail($"{nameof(acknowledgement.AppliedBatchIds)} cannot be null.");

        // SequenceEqual compares element by element, so the applied list must match the delivery's
        // IDs in count and order; a delivery of A, B acknowledged as B, A fails.
        var deliveredBatchIds = delivery.Batches.Select(batch => batch.BatchId).ToArray();
        if (!acknowledgement.AppliedBatchIds.SequenceEqual(deliveredBatchIds))
            Fail("The acknowledgement must list every delivered batch once and in delivery order.");
        // A null list has already failed above, so Count and Distinct can run here.
        if (acknowledgement.AppliedBatchIds.Distinct().Count() != acknowledgement.AppliedBatchIds.Count)
            Fail("An acknowledgement cannot contain duplicate batch IDs.");

        RequireUtc(acknowledgement.AppliedAtUtc, nameof(acknowledgement.AppliedAtUtc));
    }

    /// <summary>
    /// Checks the server's answer to a delivery acknowledgement. It requires the request's identity
    /// to be echoed, then branches on Accepted.
    /// </summary>
    public static void ValidateAckResponse(
        OutletCloudFeedAckRequestDto acknowledgement,
        OutletCloudFeedAckResponseDto response)
    {
        ArgumentNullException.ThrowIfNull(acknowledgement);
        ArgumentNullException.ThrowIfNull(response);
        RequireProtocol(response.ProtocolVersion);
        RequireSameScope(acknowledgement.ClientTenantId, acknowledgement.OutletId, acknowledgement.HubId,
            response.ClientTenantId, response.OutletId, response.HubId, "acknowledgement response");
        if (response.DeliveryId != acknowledgement.DeliveryId ||
            response.PreviousSequence != acknowledgement.PreviousSequence ||
            response.ThroughSequence != acknowledgement.ThroughSequence ||
            !string.Equals(response.ContentHash, acknowledgement.ContentHash, StringComparison.OrdinalIgnoreCase))
            Fail("The acknowledgement response does not identify the request exactly.");
        // This window includes HighWatermark, so through 40 requires a high watermark of at least
        // 40.
        RequireSequenceWindow(response.PreviousSequence, response.ThroughSequence, response.HighWatermark);
        if (response.Accepted)
        {
            // Accepted means no error and CurrentSequence at least ThroughSequence, so for through
            // 40 a current sequence of 40 or 45 passes and 39 fails.
            if (response.Error is not null || response.CurrentSequence < response.ThroughSequence)
                Fail("An accepted acknowledgement must advance or preserve the committed checkpoint.");
        }
        else
        {
            if (response.AlreadyAcknowledged)
                Fail("A rejected acknowledgement cannot be marked as already acknowledged.");
            ValidateError(response.Error, required: true);
        }
        RequireUtc(response.ServerTimeUtc, nameof(response.ServerTimeUtc));
    }

    /// <summary>
    /// Returns true only for a non-null string of exactly the protocol's SHA-256 hex length made
    /// only of hex digits. Uri.IsHexDigit accepts both letter cases, which matches the
    /// case-insensitive hash comparisons elsewhere.
    /// </summary>
    public static bool IsSha256Hex(string? value)
    {
        return value is { Length: OutletCloudFeedProtocol.Sha256HexLength } && value.All(Uri.IsHexDigit);
    }

    /// <summary>
    /// Validates one batch against the delivery's scope, then walks its changes in list order; the
    /// rules across batches are applied in ValidateDelivery.
    /// </summary>
    private static void ValidateBatch(
        OutletCloudSourceTransactionBatchDto? batch,
        int clientTenantId,
        int outletId,
        string hubId)
    {
        if (batch is null)
            Fail("A delivery cannot contain a null transaction batch.");
        RequireId(batch.BatchId, nameof(batch.BatchId));
        RequireId(batch.SourceInstanceId, nameof(batch.SourceInstanceId));
        if (batch.SourceTransactionId <= 0)
            Fail($"{nameof(batch.SourceTransactionId)} must be positive.");
        RequireSameScope(clientTenantId, outletId, hubId,
            batch.ClientTenantId, batch.OutletId, batch.HubId, "transaction batch");
        // OriginHubId is optional, but when present it must be a non-blank Hub ID within the
        // length limit; it is not required to equal HubId.
        if (batch.OriginHubId is not null)
            RequireHubId(batch.OriginHubId, nameof(batch.OriginHubId));
        // A batch must hold a complete source transaction; a partial batch fails here.
        if (!batch.IsComplete)
            Fail("A source transaction batch cannot be split across deliveries.");
        if (batch.Changes is null || batch.Changes.Count == 0)
            Fail("A source transaction batch must contain at least one row change.");
        // The null-or-empty guard runs first, so Changes is known to be non-null by this line.
        if (batch.Changes.Count > OutletCloudFeedProtocol.MaximumChangesPerSourceTransaction)
            Fail($"A source transaction batch cannot contain more than {OutletCloudFeedProtocol.MaximumChangesPerSourceTransaction:N0} row changes.");
        if (batch.ChangeCount != batch.Changes.Count)
            Fail("The transaction batch ChangeCount does not match its row changes.");
        // The range must start above zero and must not be inverted; a batch with one change may
        // have FirstSequence equal to LastSequence.
        if (batch.FirstSequence <= 0 || batch.LastSequence < batch.FirstSequence)
            Fail("The transaction batch sequence range is invalid.");
        RequireUtc(batch.SourceStartedAtUtc, nameof(batch.SourceStartedAtUtc));
        RequireUtc(batch.CommittedAtUtc, nameof(batch.CommittedAtUtc));
        // Commit time must not come before the source start time; equal times pass.
        if (batch.CommittedAtUtc < batch.SourceStartedAtUtc)
            Fail("A transaction cannot commit before its source instance started.");
        RequireHash(batch.ContentHash, nameof(batch.ContentHash));
        if (!OutletCloudFeedIntegrity.VerifyBatchHash(batch))
            Fail("The transaction batch content hash is invalid.");

        // Starting one below FirstSequence lets the first change sit exactly at FirstSequence.
        // Sequences must rise but may skip: a batch from 5 to 9 accepts 5, 7, 9 and rejects 5, 5
        // or 4.
        long expectedSequence = batch.FirstSequence - 1;
        var batchChangeIds = new HashSet<Guid>();
        for (int ordinal = 0; ordinal < batch.Changes.Count; ordinal++)
        {
            var change = batch.Changes[ordinal];
            // The loop index is the ordinal each change must report, so ordinals must run 0, 1, 2
            // and so on in list order with no gaps.
            ValidateChange(change, batch, ordinal);
            if (!batchChangeIds.Add(change.ChangeId))
                Fail("A transaction batch cannot contain a duplicate row change ID.");
            if (change.Sequence < batch.FirstSequence || change.Sequence > batch.LastSequence)
                Fail("A scoped row change falls outside its complete source-transaction range.");
            if (change.Sequence <= expectedSequence)
                Fail("Row changes must be ordered by a strictly increasing sequence.");
            expectedSequence = change.Sequence;
        }
    }

    /// <summary>
    /// Validates one row change: its link to the batch, its scope and position, its names, action
    /// and key, its hashes, and the before and after images its action allows.
    /// </summary>
    private static void ValidateChange(
        OutletCloudRowChangeDto? change,
        OutletCloudSourceTransactionBatchDto batch,
        int expectedOrdinal)
    {
        if (change is null)
            Fail("A transaction batch cannot contain a null row change.");
        RequireId(change.ChangeId, nameof(change.ChangeId));
        if (change.BatchId != batch.BatchId)
            Fail("A row change references a different transaction batch.");
        RequireSameScope(batch.ClientTenantId, batch.OutletId, batch.HubId,
            change.ClientTenantId, change.OutletId, change.HubId, "row change");
        if (change.Sequence <= 0)
            Fail("A row change sequence must be positive.");
        if (change.ChangeOrdinal != expectedOrdinal)
            Fail("Row change ordinals must be complete and ordered from zero.");
        RequireName(change.SchemaName, nameof(change.SchemaName));
        RequireName(change.TableName, nameof(change.TableName));
        if (!OutletCloudChangeActions.IsKnown(change.Action))
            Fail($"Unsupported row change action '{change.Action}'.");
        RequireJsonObject(change.RecordKeyJson, nameof(change.RecordKeyJson));
        RequireHash(change.SchemaHash, nameof(change.SchemaHash));
        RequireHash(change.PayloadHash, nameof(change.PayloadHash));
        // Both hash formats are checked first; the integrity helper must then accept the payload
        // hash for this change.
        if (!OutletCloudFeedIntegrity.VerifyRowChangeHash(change))
            Fail("The row change payload hash is invalid.");
        RequireUtc(change.OccurredAtUtc, nameof(change.OccurredAtUtc));

        // Insert allows only an after image, Delete only a before image, and Update needs both; a
        // blank or whitespace image counts as absent.
        switch (change.Action)
        {
            case "Insert":
                if (!string.IsNullOrWhiteSpace(change.BeforeJson))
                    Fail("An insert change cannot contain a before image.");
                RequireJsonObject(change.AfterJson, nameof(change.AfterJson));
                break;

            case "Update":
                RequireJsonObject(change.BeforeJson, nameof(change.BeforeJson));
                RequireJsonObject(change.AfterJson, nameof(change.AfterJson));
                break;

            case "Delete":
                RequireJsonObject(change.BeforeJson, nameof(change.BeforeJson));
                if (!string.IsNullOrWhiteSpace(change.AfterJson))
                    Fail("A delete change cannot contain an after image.");
                break;
        }
    }

    /// <summary>
    /// A null error fails only when required is true. A supplied error must use a known code, give
    /// non-blank detail and have well-formed optional fields.
    /// </summary>
    private static void ValidateError(OutletCloudFeedErrorDto? error, bool required)
    {
        if (error is null)
        {
            if (required)
                Fail("The response must explain why a baseline is required.");
            return;
        }

        if (!OutletCloudFeedErrorCodes.IsKnown(error.Code))
            Fail($"Unsupported feed error code '{error.Code}'.");
        if (string.IsNullOrWhiteSpace(error.Detail))
            Fail("A feed error must contain actionable detail.");
        // On nullable numbers the relational pattern does not match null, so absent values pass
        // and only supplied out-of-range values fail, such as a floor of -1 or a schema version of
        // 0.
        if (error.RetentionFloorSequence is < 0)
            Fail("The error retention floor cannot be negative.");
        if (error.RequiredFeedSchemaVersion is <= 0 || error.SuppliedFeedSchemaVersion is <= 0)
            Fail("Error schema versions must be positive when supplied.");
        // A null or empty hash counts as not supplied; any other value must be a valid SHA-256 hex
        // string.
        if (!string.IsNullOrEmpty(error.RequiredContractHash))
            RequireHash(error.RequiredContractHash, nameof(error.RequiredContractHash));
        if (!string.IsNullOrEmpty(error.SuppliedContractHash))
            RequireHash(error.SuppliedContractHash, nameof(error.SuppliedContractHash));
    }

    /// <summary>
    /// The version must equal the single protocol version constant, so both older and newer
    /// versions fail.
    /// </summary>
    private static void RequireProtocol(int version)
    {
        if (version != OutletCloudFeedProtocol.Version)
            Fail($"Protocol version {version} is not galdano-cloud-feed-v3.");
    }

    /// <summary>
    /// Tenant and outlet IDs must be positive, and the Hub ID must be non-blank and within the
    /// protocol's length limit.
    /// </summary>
    private static void RequireScope(int clientTenantId, int outletId, string? hubId)
    {
        if (clientTenantId <= 0 || outletId <= 0)
            Fail("ClientTenantId and OutletId must be positive.");
        RequireHubId(hubId, nameof(hubId));
    }

    /// <summary>
    /// Validates the actual scope on its own first, then requires an exact match with the expected
    /// scope. Hub IDs are compared ordinally and so are case-sensitive, unlike the hash
    /// comparisons.
    /// </summary>
    private static void RequireSameScope(
        int expectedTenantId,
        int expectedOutletId,
        string? expectedHubId,
        int actualTenantId,
        int actualOutletId,
        string? actualHubId,
        string subject)
    {
        RequireScope(actualTenantId, actualOutletId, actualHubId);
        if (actualTenantId != expectedTenantId ||
            actualOutletId != expectedOutletId ||
            !string.Equals(actualHubId, expectedHubId, StringComparison.Ordinal))
            Fail($"The {subject} crosses the authenticated tenant, outlet, or Hub boundary.");
    }

    private static void RequireHubId(string? hubId, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(hubId) || hubId.Length > OutletCloudFeedProtocol.MaximumHubIdLength)
            Fail($"{parameterName} must identify one Hub.");
    }

    private static void RequireSequenceWindow(long previous, long through, long highWatermark)
    {
        RequireNonNegative(previous, nameof(previous));
        if (through < previous)
            Fail($"{nameof(OutletCloudFeedDeliveryDto.ThroughSequence)} cannot precede {nameof(OutletCloudFeedDeliveryDto.PreviousSequence)}.");
        if (highWatermark < through)
            Fail($"{nameof(OutletCloudFeedWatermarkDto.HighWatermark)} cannot precede {nameof(OutletCloudFeedDeliveryDto.ThroughSequence)}.");
    }

    /// <summary>
    /// The floor may reach one past the high watermark, so a high watermark of 150 allows a floor
    /// of up to 151. The long.MaxValue guard skips the check where highWatermark + 1 would
    /// overflow.
    /// </summary>
    private static void RequireRetentionWindow(long retentionFloor, long highWatermark)
    {
        RequireNonNegative(retentionFloor, nameof(retentionFloor));
        if (highWatermark != long.MaxValue && retentionFloor > highWatermark + 1)
            Fail($"{nameof(OutletCloudFeedWatermarkDto.RetentionFloorSequence)} cannot be beyond the next feed sequence.");
    }

    private static void RequireId(Guid value, string parameterName)
    {
        // Guid.Empty is the only value rejected; any other GUID passes.
        if (value == Guid.Empty)
            Fail($"{parameterName} cannot be empty.");
    }

    private static void RequireNonNegative(long value, string parameterName)
    {
        if (value < 0)
            Fail($"{parameterName} cannot be negative.");
    }

    private static void RequireHash(string? value, string parameterName)
    {
        if (!IsSha256Hex(value))
            Fail($"{parameterName} must be a SHA-256 hexadecimal value.");
    }

    /// <summary>
    /// Names must be non-blank and at most 128 characters long.
    /// </summary>
    private static void RequireName(string? value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value) || value.Length > 128)
            Fail($"{parameterName} is required and cannot exceed 128 characters.");
    }

    /// <summary>
    /// Requires text that parses as JSON with an object at the root, so arrays, strings and numbers
    /// fail even when they are valid JSON.
    /// </summary>
    private static void RequireJsonObject(string? value, string parameterName)
    {
        if (string.IsNullOrWhiteSpace(value))
            Fail($"{parameterName} must contain a JSON object.");

        try
        {
            // The document is disposed once its root kind has been read. A Fail inside this try
            // throws InvalidOperationException, which the JsonException catch does not intercept.
            using var document = JsonDocument.Parse(value);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                Fail($"{parameterName} must contain a JSON object.");
        }
        catch (JsonException ex)
        {
            // Parse errors are rethrown as InvalidOperationException, keeping the parser error as
            // the inner exception, so callers see one exception type for every validation failure.
            throw new InvalidOperationException($"{parameterName} is not valid JSON.", ex);
        }
    }

    /// <summary>
    /// Rejects the default DateTime and any value whose Kind is Local or Unspecified, even when the
    /// clock value itself is UTC.
    /// </summary>
    private static void RequireUtc(DateTime value, string parameterName)
    {
        if (value == default || value.Kind != DateTimeKind.Utc)
            Fail($"{parameterName} must be a non-default UTC timestamp.");
    }

    /// <summary>
    /// The DoesNotReturn attribute lets nullable analysis treat every Fail call as ending its path,
    /// which the null checks before member access above rely on.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DoesNotReturn]
    private static void Fail(string message) => throw new InvalidOperationException(message);
}
