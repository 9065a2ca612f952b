/*
 * Unit-tests OutletCloudFeedValidator against hand-built feed envelopes. Request, Resumed,
 * Delivery and Response build valid instances that share tenant 1, outlet 2, one hub id and one
 * contract hash. Most tests first show the valid form passes, then break one field and expect an
 * InvalidOperationException whose message names the rule, checked through Refused. Delivery
 * recomputes its row, batch and delivery hashes after its optional edit, so a broken rule arrives
 * with correct hashes. Editing a delivery after it is returned leaves a stale hash instead.
 */
using POS.Shared.Dtos;

namespace POS.Tests.Protocol;

/// <summary>The cloud feed protocol (v3): pull request, pull response, delivery, acknowledgement and baseline envelopes.</summary>
public sealed class OutletCloudFeedValidatorTests
{
    private const string Hub = "hub-1";
    /// <summary>
    /// Captured once in UTC, because the validator refuses local-kind timestamps.
    /// </summary>
    private static readonly DateTime Now = DateTime.UtcNow;
    /// <summary>
    /// A 64-character string acts as a well-formed contract hash.
    /// </summary>
    private static readonly string Contract = new('a', 64);

    /// <summary>
    /// A fresh pull with no previous sequence, so no contract hash is needed.
    /// </summary>
    private static OutletCloudFeedPullRequestDto Request() => new() { ClientTenantId = 1, OutletId = 2, HubId = Hub, RequestedAtUtc = Now };

    /// <summary>
    /// A resumed pull after sequence 10, which must carry the known contract hash.
    /// </summary>
    private static OutletCloudFeedPullRequestDto Resumed() => new() { ClientTenantId = 1, OutletId = 2, HubId = Hub, RequestedAtUtc = Now, PreviousSequence = 10, KnownContractHash = Contract };

    /// <summary>A delivery of one complete insert transaction after sequence 10, hashed after <paramref name="change"/> edits it.</summary>
    private static OutletCloudFeedDeliveryDto Delivery(Action<OutletCloudSourceTransactionBatchDto, OutletCloudRowChangeDto>? change = null)
    {
        var batchId = Guid.NewGuid();
        // The delivery holds one change at sequence 11 with ordinal 0, directly after the
        // request's sequence 10.
        var row = new OutletCloudRowChangeDto
        {
            ChangeId = Guid.NewGuid(), BatchId = batchId, ClientTenantId = 1, OutletId = 2, HubId = Hub, Sequence = 11, ChangeOrdinal = 0,
            SchemaName = "dbo", TableName = "Products", Action = "Insert", RecordKeyJson = """{"Id":5}""", AfterJson = """{"Id":5,"Name":"Tea"}""",
            SchemaHash = Contract, OccurredAtUtc = Now
        };
        // FirstSequence and LastSequence are both 11 and ChangeCount is 1, consistent with the
        // single row.
        var batch = new OutletCloudSourceTransactionBatchDto
        {
            BatchId = batchId, SourceInstanceId = Guid.NewGuid(), SourceTransactionId = 77, ClientTenantId = 1, OutletId = 2, HubId = Hub,
            FirstSequence = 11, LastSequence = 11, ChangeCount = 1, SourceStartedAtUtc = Now.AddMinutes(-1), CommittedAtUtc = Now, Changes = [row]
        };
        // The edit runs before hashing, so the hashes match the edited content.
        change?.Invoke(batch, row);
        // Hashes are computed inside-out, row then batch then delivery, so each level covers the
        // final contents below it.
        row.PayloadHash = OutletCloudFeedIntegrity.ComputeRowChangeHash(row);
        batch.ContentHash = OutletCloudFeedIntegrity.ComputeBatchHash(batch);
        var delivery = new OutletCloudFeedDeliveryDto { DeliveryId = Guid.NewGuid(), ClientTenantId = 1, OutletId = 2, HubId = Hub, PreviousSequence = 10, ThroughSequence = 11, Batches = [batch] };
        delivery.ContentHash = OutletCloudFeedIntegrity.ComputeDeliveryHash(delivery);
        return delivery;
    }

    /// <summary>
    /// Without a delivery the response stays at 10 for both ThroughSequence and HighWatermark; with
    /// one, both advance to 11.
    /// </summary>
    private static OutletCloudFeedPullResponseDto Response(OutletCloudFeedDeliveryDto? delivery) => new()
    {
        ClientTenantId = 1, OutletId = 2, HubId = Hub, PreviousSequence = 10, ThroughSequence = delivery is null ? 10 : 11, HighWatermark = delivery is null ? 10 : 11,
        ContractHash = Contract, ServerTimeUtc = Now, Delivery = delivery
    };

    /// <summary>
    /// Passes only if validate throws InvalidOperationException and its message contains the
    /// expected text.
    /// </summary>
    private static void Refused(string message, Action validate) =>
        Assert.Contains(message, Assert.Throws<InvalidOperationException>(validate).Message);

    [Theory]
    [InlineData("protocol", "Protocol version 2 is not galdano-cloud-feed-v3.")]
    [InlineData("scope", "ClientTenantId and OutletId must be positive.")]
    [InlineData("resume", "A resumed feed request must include a valid contract hash.")]
    [InlineData("batches", "MaxBatches must be between 1 and 250.")]
    [InlineData("local time", "RequestedAtUtc must be a non-default UTC timestamp.")]
    public void Pull_request_is_refused_when_it_breaks_a_rule(string rule, string message)
    {
        var request = Request();
        // The unchanged request passes first, so the later refusal comes from the single edit.
        OutletCloudFeedValidator.ValidatePullRequest(request);
        switch (rule)
        {
            case "protocol": request.ProtocolVersion = 2; break;
            case "scope": request.OutletId = 0; break;
            // A previous sequence without KnownContractHash makes the request look resumed but
            // incomplete.
            case "resume": request.PreviousSequence = 10; break;
            case "batches": request.MaxBatches = 0; break;
            // DateTime.Now has local kind, which breaks the UTC rule.
            case "local time": request.RequestedAtUtc = DateTime.Now; break;
        }

        Refused(message, () => OutletCloudFeedValidator.ValidatePullRequest(request));
    }

    [Fact]
    public void Advancing_response_with_its_delivery_passes_and_a_tampered_or_foreign_one_is_refused()
    {
        var request = Resumed();
        OutletCloudFeedValidator.ValidatePullResponse(request, Response(Delivery()));
        // A response with no delivery that stays at 10 is also valid.
        OutletCloudFeedValidator.ValidatePullResponse(request, Response(null));

        var tampered = Delivery();
        // Changing AfterJson after the hashes were computed must be caught by the hash check.
        tampered.Batches[0].Changes[0].AfterJson = """{"Id":5,"Name":"Coffee"}""";
        Refused("The delivery content hash is invalid.", () => OutletCloudFeedValidator.ValidatePullResponse(request, Response(tampered)));

        var foreign = Response(Delivery());
        // The hub differs from the one in the request.
        foreign.HubId = "hub-2";
        Refused("The pull response crosses the authenticated tenant, outlet, or Hub boundary.", () => OutletCloudFeedValidator.ValidatePullResponse(request, foreign));

        var contradicting = Response(null);
        contradicting.HasMore = true;
        // HasMore with HighWatermark equal to ThroughSequence 10 leaves nothing more to fetch,
        // which is a contradiction.
        contradicting.HighWatermark = 10;
        Refused("HasMore contradicts the response watermark.", () => OutletCloudFeedValidator.ValidatePullResponse(request, contradicting));
    }

    [Fact]
    public void Baseline_or_batch_size_responses_must_carry_their_error_and_no_data()
    {
        var request = Resumed();
        var baseline = Response(null);
        baseline.RequiresBaseline = true;
        // RequiresBaseline alone is refused without an Error explaining it.
        Refused("The response must explain why a baseline is required.", () => OutletCloudFeedValidator.ValidatePullResponse(request, baseline));
        baseline.Error = new OutletCloudFeedErrorDto { Code = OutletCloudFeedErrorCodes.RetentionGap, Detail = "Feed rows before 10 were purged." };
        // A RetentionGap error supplies the reason, so the same response now passes.
        OutletCloudFeedValidator.ValidatePullResponse(request, baseline);

        var tooLarge = Response(null);
        // A schema-mismatch error is not a batch-size error, so a normal response may not carry
        // it.
        tooLarge.Error = new OutletCloudFeedErrorDto { Code = OutletCloudFeedErrorCodes.SchemaMismatch, Detail = "Update the hub." };
        Refused("A normal feed response can contain only an actionable batch-size error.", () => OutletCloudFeedValidator.ValidatePullResponse(request, tooLarge));
    }

    [Theory]
    [InlineData("split", "A source transaction batch cannot be split across deliveries.")]
    [InlineData("insert with before", "An insert change cannot contain a before image.")]
    [InlineData("ordinal", "Row change ordinals must be complete and ordered from zero.")]
    [InlineData("action", "Unsupported row change action 'Upsert'.")]
    [InlineData("other batch", "A row change references a different transaction batch.")]
    public void Delivery_with_a_well_hashed_but_invalid_change_is_refused(string rule, string message)
    {
        // Every edit lands before hashing, so only the structural rules can catch it.
        var delivery = Delivery((batch, row) =>
        {
            switch (rule)
            {
                case "split": batch.IsComplete = false; break;
                case "insert with before": row.BeforeJson = "{}"; break;
                // Ordinal 1 for the only change leaves a gap at zero.
                case "ordinal": row.ChangeOrdinal = 1; break;
                case "action": row.Action = "Upsert"; break;
                case "other batch": row.BatchId = Guid.NewGuid(); break;
            }
        });

        Refused(message, () => OutletCloudFeedValidator.ValidateDelivery(delivery));
    }

    [Fact]
    public void Acknowledgement_must_name_the_delivery_and_its_batches_and_the_answer_must_keep_the_checkpoint()
    {
        var delivery = Delivery();
        var ack = new OutletCloudFeedAckRequestDto
        {
            DeliveryId = delivery.DeliveryId, ClientTenantId = 1, OutletId = 2, HubId = Hub, PreviousSequence = 10, ThroughSequence = 11,
            ContentHash = delivery.ContentHash.ToLowerInvariant(), AppliedBatchIds = [delivery.Batches[0].BatchId], AppliedAtUtc = Now
        };
        OutletCloudFeedValidator.ValidateAckRequest(ack, delivery);

        var answer = new OutletCloudFeedAckResponseDto
        {
            DeliveryId = ack.DeliveryId, ClientTenantId = 1, OutletId = 2, HubId = Hub, PreviousSequence = 10, ThroughSequence = 11,
            CurrentSequence = 11, HighWatermark = 11, ContentHash = ack.ContentHash, Accepted = true, ServerTimeUtc = Now
        };
        OutletCloudFeedValidator.ValidateAckResponse(ack, answer);
        // A checkpoint of 10 is behind ThroughSequence 11.
        answer.CurrentSequence = 10;
        Refused("An accepted acknowledgement must advance or preserve the committed checkpoint.", () => OutletCloudFeedValidator.ValidateAckResponse(ack, answer));
        answer.Accepted = false;
        // A refused acknowledgement with no Error fails the rule that a baseline request needs a
        // reason.
        Refused("The response must explain why a baseline is required.", () => OutletCloudFeedValidator.ValidateAckResponse(ack, answer));

        ack.AppliedBatchIds = [];
        // An empty list omits the delivered batch.
        Refused("The acknowledgement must list every delivered batch once and in delivery order.", () => OutletCloudFeedValidator.ValidateAckRequest(ack, delivery));
    }

    [Fact]
    public void Baseline_needs_a_full_snapshot_and_an_atomic_watermark()
    {
        var id = Guid.NewGuid();
        // The same content hash is put on the baseline and on its snapshot.
        var content = new string('b', 64);
        var baseline = new OutletCloudFeedBaselineResponseDto
        {
            BaselineId = id, ClientTenantId = 1, OutletId = 2, HubId = Hub, ContractHash = Contract, ContentHash = content, ServerTimeUtc = Now,
            Snapshot = new OutletBootstrapSnapshotDto { ClientTenantId = 1, OutletId = 2, ContentHash = content, GeneratedAtUtc = Now },
            Watermark = new OutletCloudFeedWatermarkDto { BaselineId = id, ClientTenantId = 1, OutletId = 2, HubId = Hub, ThroughSequence = 40, HighWatermark = 40, ContractHash = Contract, CapturedAtUtc = Now }
        };
        OutletCloudFeedValidator.ValidateBaseline(baseline);
        // The baseline acknowledgement repeats the baseline's id, ThroughSequence 40 and both
        // hashes.
        OutletCloudFeedValidator.ValidateBaselineAckRequest(new OutletCloudFeedBaselineAckRequestDto
        {
            BaselineId = id, ClientTenantId = 1, OutletId = 2, HubId = Hub, ThroughSequence = 40, ContractHash = Contract, ContentHash = content, AppliedAtUtc = Now
        }, baseline);

        baseline.Watermark.ThroughSequence = 39;
        // ThroughSequence 39 no longer matches HighWatermark 40.
        Refused("An atomic baseline watermark must start at the captured high watermark.", () => OutletCloudFeedValidator.ValidateBaseline(baseline));
        baseline.Snapshot.IsFullSnapshot = false;
        // The watermark is still 39 here, yet the message expected is the full-snapshot one.
        Refused("A feed baseline must contain a full snapshot.", () => OutletCloudFeedValidator.ValidateBaseline(baseline));
    }
}
