/*
 * Defines the plain data contracts for an outlet cloud feed. They cover a pull request and its
 * response, the delivery a response may carry, baseline snapshot and watermark messages,
 * acknowledgement requests and responses for deliveries and baselines, and a shared error shape.
 * The types hold no logic: a delivery nests a list of source-transaction batches, and each batch
 * nests a list of row changes. Almost every type repeats the ClientTenantId, OutletId and HubId
 * identity fields. Property initializers give a freshly constructed instance non-null strings and
 * lists.
 */
namespace POS.Shared.Dtos;

/// <summary>Request for the Shared cloud feed delivery protocol.</summary>
public sealed class OutletCloudFeedPullRequestDto
{
    /// <summary>
    /// Defaults to 3 here and on every other type in the file that has this property, so a sender
    /// that never sets it sends 3. Moving to a new protocol number means changing each of those
    /// initializers.
    /// </summary>
    public int ProtocolVersion { get; set; } = 3;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long PreviousSequence { get; set; }
    /// <summary>
    /// FeedSchemaVersion defaults to 1 on every type that carries it. KnownContractHash defaults to
    /// an empty string rather than null.
    /// </summary>
    public int FeedSchemaVersion { get; set; } = 1;
    public string KnownContractHash { get; set; } = string.Empty;
    /// <summary>
    /// Both limits take their defaults from constants on OutletCloudFeedProtocol, so callers that
    /// leave them unset get whatever values that type defines.
    /// </summary>
    public int MaxBatches { get; set; } = OutletCloudFeedProtocol.DefaultMaxBatches;
    public int MaxBytes { get; set; } = OutletCloudFeedProtocol.DefaultMaxBytes;
    /// <summary>
    /// The initializer runs at construction, so this is the time the object was built, not the time
    /// it was sent. A deserializer that uses the parameterless constructor keeps this value
    /// whenever the incoming payload omits the field.
    /// </summary>
    public DateTime RequestedAtUtc { get; set; } = DateTime.UtcNow;
}

/// <summary>Response to a cloud feed pull; contains a delivery or an error.</summary>
public sealed class OutletCloudFeedPullResponseDto
{
    public int ProtocolVersion { get; set; } = 3;
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long PreviousSequence { get; set; }
    public long ThroughSequence { get; set; }
    public long HighWatermark { get; set; }
    public long RetentionFloorSequence { get; set; }
    public int FeedSchemaVersion { get; set; } = 1;
    public string ContractHash { get; set; } = string.Empty;
    public bool HasMore { get; set; }
    public bool RequiresBaseline { get; set; }
    public DateTime ServerTimeUtc { get; set; }
    /// <summary>
    /// Both properties are nullable and set independently; the type itself does not enforce that
    /// exactly one is present, so readers must null-check each.
    /// </summary>
    public OutletCloudFeedDeliveryDto? Delivery { get; set; }
    public OutletCloudFeedErrorDto? Error { get; set; }
}

public sealed class OutletCloudFeedDeliveryDto
{
    public Guid DeliveryId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long PreviousSequence { get; set; }
    public long ThroughSequence { get; set; }
    /// <summary>Hash over delivery identity and all contained source transactions.</summary>
    public string ContentHash { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so a delivery with no batches holds an empty collection rather than
    /// null unless a caller assigns null.
    /// </summary>
    public List<OutletCloudSourceTransactionBatchDto> Batches { get; set; } = new();
}

/// <summary>One source transaction with its row changes.</summary>
public sealed class OutletCloudSourceTransactionBatchDto
{
    public Guid BatchId { get; set; }
    public Guid SourceInstanceId { get; set; }
    public long SourceTransactionId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    /// <summary>
    /// Unlike HubId, this has no default and is nullable, so its absence shows as null rather than
    /// an empty string.
    /// </summary>
    public string? OriginHubId { get; set; }
    public long FirstSequence { get; set; }
    public long LastSequence { get; set; }
    public int ChangeCount { get; set; }
    /// <summary>
    /// Defaults to true, so a batch built without setting this flag reads as complete.
    /// </summary>
    public bool IsComplete { get; set; } = true;
    public DateTime SourceStartedAtUtc { get; set; }
    public DateTime CommittedAtUtc { get; set; }
    public string ContentHash { get; set; } = string.Empty;
    public List<OutletCloudRowChangeDto> Changes { get; set; } = new();
}

/// <summary>One logical source row change.</summary>
public sealed class OutletCloudRowChangeDto
{
    public Guid ChangeId { get; set; }
    public Guid BatchId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long Sequence { get; set; }
    public int ChangeOrdinal { get; set; }
    public string SchemaName { get; set; } = string.Empty;
    public string TableName { get; set; } = string.Empty;
    /// <summary>
    /// Action is held as free text; this type has no enum or validation constraining its values.
    /// </summary>
    public string Action { get; set; } = string.Empty;
    public string RecordKeyJson { get; set; } = string.Empty;
    /// <summary>
    /// Both row images are nullable and independent of Action, so either can be null. The record
    /// key is carried separately as a non-null JSON string.
    /// </summary>
    public string? BeforeJson { get; set; }
    public string? AfterJson { get; set; }
    public string SchemaHash { get; set; } = string.Empty;
    public string PayloadHash { get; set; } = string.Empty;
    public DateTime OccurredAtUtc { get; set; }
}

public sealed class OutletCloudFeedBaselineResponseDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid BaselineId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public int FeedSchemaVersion { get; set; } = 1;
    public string ContractHash { get; set; } = string.Empty;
    public DateTime ServerTimeUtc { get; set; }
    /// <summary>
    /// Snapshot and Watermark are both nullable, so a baseline response can be built without
    /// either; check each before use.
    /// </summary>
    public OutletBootstrapSnapshotDto? Snapshot { get; set; }
    public OutletCloudFeedWatermarkDto? Watermark { get; set; }
    public string ContentHash { get; set; } = string.Empty;
}

public sealed class OutletCloudFeedWatermarkDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid BaselineId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long ThroughSequence { get; set; }
    public long HighWatermark { get; set; }
    public long RetentionFloorSequence { get; set; }
    public int FeedSchemaVersion { get; set; } = 1;
    public string ContractHash { get; set; } = string.Empty;
    public DateTime CapturedAtUtc { get; set; }
}

/// <summary>
/// Echoes the BaselineId, ThroughSequence, contract hash and content hash of the baseline it
/// answers. Unlike the delivery acknowledgement, it has no PreviousSequence or batch list.
/// </summary>
public sealed class OutletCloudFeedBaselineAckRequestDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid BaselineId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long ThroughSequence { get; set; }
    public int FeedSchemaVersion { get; set; } = 1;
    public string ContractHash { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    /// <summary>
    /// Uses the same construction-time default as RequestedAtUtc on the pull request.
    /// </summary>
    public DateTime AppliedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class OutletCloudFeedBaselineAckResponseDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid BaselineId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long ThroughSequence { get; set; }
    public long CurrentSequence { get; set; }
    public long HighWatermark { get; set; }
    public int FeedSchemaVersion { get; set; } = 1;
    public string ContractHash { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    public bool Accepted { get; set; }
    public bool AlreadyAcknowledged { get; set; }
    public DateTime ServerTimeUtc { get; set; }
    public OutletCloudFeedErrorDto? Error { get; set; }
}

/// <summary>
/// Echoes the DeliveryId, sequence bounds and ContentHash of the delivery being acknowledged,
/// alongside the identity fields.
/// </summary>
public sealed class OutletCloudFeedAckRequestDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid DeliveryId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long PreviousSequence { get; set; }
    public long ThroughSequence { get; set; }
    public string ContentHash { get; set; } = string.Empty;
    /// <summary>
    /// Empty by default; applied batches are listed by BatchId rather than by sequence number.
    /// </summary>
    public List<Guid> AppliedBatchIds { get; set; } = new();
    public DateTime AppliedAtUtc { get; set; } = DateTime.UtcNow;
}

public sealed class OutletCloudFeedAckResponseDto
{
    public int ProtocolVersion { get; set; } = 3;
    public Guid DeliveryId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = string.Empty;
    public long PreviousSequence { get; set; }
    public long ThroughSequence { get; set; }
    public long CurrentSequence { get; set; }
    public long HighWatermark { get; set; }
    public string ContentHash { get; set; } = string.Empty;
    public bool Accepted { get; set; }
    /// <summary>
    /// Kept separate from Accepted, so a response reports the two flags independently.
    /// </summary>
    public bool AlreadyAcknowledged { get; set; }
    public DateTime ServerTimeUtc { get; set; }
    public OutletCloudFeedErrorDto? Error { get; set; }
}

/// <summary>
/// Code and Detail default to empty strings. The sequence and schema-version fields are nullable
/// and stay null unless set, while the contract-hash pair uses empty strings instead of null.
/// </summary>
public sealed class OutletCloudFeedErrorDto
{
    public string Code { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public long? RetentionFloorSequence { get; set; }
    public int? RequiredFeedSchemaVersion { get; set; }
    public int? SuppliedFeedSchemaVersion { get; set; }
    public string RequiredContractHash { get; set; } = string.Empty;
    public string SuppliedContractHash { get; set; } = string.Empty;
}
