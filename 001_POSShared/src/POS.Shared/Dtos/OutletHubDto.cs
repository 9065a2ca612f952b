/*
 * Data shapes passed between an outlet hub, its devices and the cloud service: hub discovery,
 * device heartbeat and revocation, fleet health, hub status and backups, sync push and pull,
 * bootstrap snapshots, queued offline operations, endpoint profiles, managed hub listings and
 * diagnostics. Most types are plain property bags whose strings and lists start non-null, so a
 * freshly constructed instance can be read without null checks. Three members are computed rather
 * than stored: IsReadOnlyReplica on the status and endpoint-profile types, and IsOnline on the
 * managed hub type.
 */
namespace POS.Shared.Dtos;

public sealed class OutletHubDiscoveryDto
{
    /// <summary>
    /// Protocol starts as a fixed identifier string, so every default-constructed discovery reply
    /// carries it without the sender setting it, and a receiver can compare it to recognise the
    /// reply format.
    /// </summary>
    public string Protocol { get; set; } = "galdano-hub-v1";

    public bool IsPaired { get; set; }

    public bool IsOperationalDataReady { get; set; }

    public string HubId { get; set; } = string.Empty;

    public string HubName { get; set; } = string.Empty;

    public string OutletCode { get; set; } = string.Empty;

    public string OutletName { get; set; } = string.Empty;

    public string LocalApiBaseUrl { get; set; } = string.Empty;

    public string AppVersion { get; set; } = string.Empty;

    /// <summary>
    /// HubRole starts as "Primary". The status and endpoint-profile types treat only the exact
    /// string "ReadReplica" as read-only, so any other value counts as a writable role.
    /// </summary>
    public string HubRole { get; set; } = "Primary";

    public int RegisteredDevices { get; set; }

    public int OnlineDevices { get; set; }

    public int ConnectedUsers { get; set; }

    /// <summary>
    /// RespondedAtUtc has no initializer, so it stays DateTime.MinValue unless the sender fills it.
    /// </summary>
    public DateTime RespondedAtUtc { get; set; }
}

public sealed class OutletHubDeviceHeartbeatResultDto
{
    /// <summary>
    /// IsEnabled and IsRevoked are separate flags that both start false, so a reply can report
    /// either state on its own.
    /// </summary>
    public bool IsEnabled { get; set; }

    public bool IsRevoked { get; set; }

    public DateTime ServerTimeUtc { get; set; }

    public string Message { get; set; } = string.Empty;
}

public sealed class OutletHubDeviceRevokeRequestDto
{
    public string Reason { get; set; } = string.Empty;
}

public sealed class OutletHubFleetHealthDto
{
    public int RegisteredDevices { get; set; }

    public int OnlineDevices { get; set; }

    public int AttentionDevices { get; set; }

    public int RevokedDevices { get; set; }

    public int ConnectedUsers { get; set; }

    /// <summary>
    /// Both lists start empty, so a report with no devices serializes as empty arrays rather than
    /// null.
    /// </summary>
    public List<OutletHubAppUsageDto> AppUsage { get; set; } = [];

    public List<OutletHubDeviceDto> Devices { get; set; } = [];

    public DateTime GeneratedAtUtc { get; set; }
}

public sealed class OutletHubStatusDto
{
    public string HubRole { get; set; } = "Primary";

    /// <summary>
    /// This is computed from HubRole by case-sensitive equality: "ReadReplica" gives true, while
    /// "readreplica" or "Primary" give false. It has no setter, so serializers write it but cannot
    /// assign it when reading.
    /// </summary>
    public bool IsReadOnlyReplica => HubRole == "ReadReplica";

    public bool IsPaired { get; set; }

    public bool IsLocalDatabaseReady { get; set; }

    public bool IsOperationalDataReady { get; set; }

    public bool IsCloudReachable { get; set; }

    public bool IsLanReachable { get; set; }

    public string HubId { get; set; } = string.Empty;

    public string HubName { get; set; } = string.Empty;

    /// <summary>
    /// Mode starts as "Cloud" and is a free string; nothing in this type restricts it to a fixed
    /// set.
    /// </summary>
    public string Mode { get; set; } = "Cloud";

    public string OutletCode { get; set; } = string.Empty;

    public string OutletName { get; set; } = string.Empty;

    /// <summary>
    /// Both ids are nullable and stay null when unset. In contrast, the int ids on the backup item
    /// and snapshot types start at 0.
    /// </summary>
    public int? ClientTenantId { get; set; }

    public int? OutletId { get; set; }

    public string LocalApiBaseUrl { get; set; } = string.Empty;

    public string CloudApiBaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// The queue counters are long and are not derived from any list in this type; they hold
    /// whatever the producer reports.
    /// </summary>
    public long PendingUploadCount { get; set; }

    public long PendingDownloadCount { get; set; }

    public long FailedOperationCount { get; set; }

    public bool IsSyncInProgress { get; set; }

    /// <summary>
    /// The percent is stored separately from the completed and total counts and is not computed
    /// from them. For example, 50 of 200 items reads as 25 only if the producer sets it that way.
    /// </summary>
    public int SyncProgressPercent { get; set; }

    public long SyncItemsCompleted { get; set; }

    public long SyncItemsTotal { get; set; }

    public string SyncStage { get; set; } = string.Empty;
    public string CloudContentHash { get; set; } = string.Empty;

    public DateTime? LastCloudContactUtc { get; set; }

    public DateTime? LastSuccessfulSyncUtc { get; set; }

    public DateTime? LastDownloadAtUtc { get; set; }

    public string LastError { get; set; } = string.Empty;

    public string AppVersion { get; set; } = string.Empty;

    public string AvailableVersion { get; set; } = string.Empty;

    public string UpdateDownloadUrl { get; set; } = string.Empty;

    public string UpdateSha256 { get; set; } = string.Empty;

    public bool IsUpdateAvailable { get; set; }

    public bool IsUpdateRequired { get; set; }

    public bool IsUpdateInstallReady { get; set; }

    public DateTime? EntitlementExpiresAtUtc { get; set; }

    public int RegisteredDevices { get; set; }

    public int OnlineDevices { get; set; }

    public int ConnectedUsers { get; set; }
    /// <summary>
    /// Backup is created with the object, so it is never null after construction, whereas
    /// Reconciliation starts null.
    /// </summary>
    public OutletHubBackupStatusDto Backup { get; set; } = new();

    public OutletReconciliationResult? Reconciliation { get; set; }
}


public sealed class OutletHubBackupStatusDto
{
    public bool IsEnabled { get; set; }
    public bool IsHealthy { get; set; }
    public bool IsBackupInProgress { get; set; }
    public DateTime? LastBackupAtUtc { get; set; }
    public DateTime? NextBackupAtUtc { get; set; }
    public long LastBackupSizeBytes { get; set; }
    public int RetainedBackupCount { get; set; }
    public int RetentionDays { get; set; }
    public string BackupDirectory { get; set; } = string.Empty;
    /// <summary>
    /// IsLocalOnly starts true, unlike the other flags in this type, which start false.
    /// </summary>
    public bool IsLocalOnly { get; set; } = true;
    public string LastBackupFileName { get; set; } = string.Empty;
    public long AvailableDiskSpaceBytes { get; set; }
    public string LastError { get; set; } = string.Empty;
}

public sealed class OutletHubBackupItemDto
{
    public string FileName { get; set; } = string.Empty;
    public DateTime CreatedAtUtc { get; set; }
    public long SizeBytes { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string OutletCode { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public bool IsAutomatic { get; set; }
    public bool IsValidated { get; set; }
}

public sealed class OutletHubBackupResultDto
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; } = string.Empty;
    public OutletHubBackupItemDto? Backup { get; set; }
}

public sealed class OutletSyncPushRequestDto
{
    public string HubId { get; set; } = string.Empty;

    /// <summary>
    /// ProtocolVersion starts at 2 on the request. On the push result it has no initializer, so it
    /// reads 0 unless the server sets it.
    /// </summary>
    public int ProtocolVersion { get; set; } = 2;

    public List<OutletSyncOperationDto> Operations { get; set; } = new();
}

/// <summary>
/// The result sorts pushed operation ids into accepted, duplicate and deferred lists, plus rejected
/// entries that carry a reason. All lists start empty, so an id missing from every list is simply
/// not reported.
/// </summary>
public sealed class OutletSyncPushResultDto
{
    public int ProtocolVersion { get; set; }

    public List<Guid> AcceptedOperationIds { get; set; } = new();

    public List<Guid> DuplicateOperationIds { get; set; } = new();

    public List<Guid> DeferredOperationIds { get; set; } = new();

    public List<OutletSyncIdentityMappingDto> IdentityMappings { get; set; } = new();

    public List<OutletSyncRejectedOperationDto> RejectedOperations { get; set; } = new();

    public DateTime ServerTimeUtc { get; set; }
}

/// <summary>
/// Each mapping ties one operation id and SyncId to a local int id and a cloud int id, with Kind as
/// a free string. This lets a receiver rewrite local ids to cloud ids.
/// </summary>
public sealed class OutletSyncIdentityMappingDto
{
    public Guid OperationId { get; set; }

    public string Kind { get; set; } = string.Empty;

    public Guid SyncId { get; set; }

    public int LocalId { get; set; }

    public int CloudId { get; set; }
}

public sealed class OutletSyncPullResultDto
{
    public bool HasChanges { get; set; }

    /// <summary>
    /// Snapshot below is nullable, so a result can report HasChanges, CloudSequence and ContentHash
    /// without carrying a snapshot body.
    /// </summary>
    public long CloudSequence { get; set; }

    public string ContentHash { get; set; } = string.Empty;

    public DateTime ServerTimeUtc { get; set; }

    public OutletBootstrapSnapshotDto? Snapshot { get; set; }
}

public sealed class OutletSyncRetryRequestDto
{
    /// <summary>
    /// RetryAll and OperationIds are independent; this type does not decide which one applies when
    /// both are set.
    /// </summary>
    public bool RetryAll { get; set; }

    public List<Guid> OperationIds { get; set; } = [];
}

public sealed class OutletSyncRetryResultDto
{
    public int QueuedCount { get; set; }

    public string Message { get; set; } = string.Empty;
}

public sealed class OutletSyncRejectedOperationDto
{
    public Guid OperationId { get; set; }

    public string Reason { get; set; } = string.Empty;
}

public sealed class OutletSyncHeartbeatDto
{
    public string HubId { get; set; } = string.Empty;

    public string HubName { get; set; } = string.Empty;

    /// <summary>
    /// BrowserBaseUrl is the only nullable string in the heartbeat, so an absent value stays null
    /// instead of becoming empty.
    /// </summary>
    public string? BrowserBaseUrl { get; set; }

    public long PendingUploadCount { get; set; }

    public long FailedOperationCount { get; set; }

    public string AppVersion { get; set; } = string.Empty;

    public bool OperationalDataReady { get; set; }

    public DateTime LocalTimeUtc { get; set; }

    public bool IsSyncInProgress { get; set; }

    public int SyncProgressPercent { get; set; }

    public long SyncItemsCompleted { get; set; }

    public long SyncItemsTotal { get; set; }

    public string SyncStage { get; set; } = string.Empty;

    public DateTime? LastCloudContactUtc { get; set; }

    public DateTime? LastSuccessfulSyncUtc { get; set; }

    public DateTime? LastDownloadAtUtc { get; set; }

    public DateTime? LastHandledSyncRequestUtc { get; set; }
}

public sealed class OutletSyncHeartbeatResultDto
{
    public DateTime ServerTimeUtc { get; set; }

    /// <summary>
    /// EntitlementExpiresAtUtc is not nullable here, so an unset value reads as DateTime.MinValue.
    /// The hub status type uses a nullable field for it instead.
    /// </summary>
    public DateTime EntitlementExpiresAtUtc { get; set; }

    public bool IsEnabled { get; set; }

    public DateTime? SyncRequestedAtUtc { get; set; }

    public string HubRole { get; set; } = "Primary";

    /// <summary>
    /// AutoSyncEnabled starts true, both here and on the managed hub type, so an unset value means
    /// automatic sync stays on.
    /// </summary>
    public bool AutoSyncEnabled { get; set; } = true;

    public string Message { get; set; } = string.Empty;
}

public sealed class OutletSyncRequestAcknowledgementDto
{
    public string HubId { get; set; } = string.Empty;

    public DateTime RequestedAtUtc { get; set; }

    public DateTime? LastSuccessfulSyncUtc { get; set; }

    public DateTime? LastDownloadAtUtc { get; set; }
}

public sealed class GstAmendmentOutletAcknowledgementDto
{
    public string ManifestVersion { get; set; } = string.Empty;
    /// <summary>
    /// Amendment ids are long, unlike the int ids used elsewhere in these types.
    /// </summary>
    public List<long> AmendmentIds { get; set; } = new();
}

public sealed class OutletSyncPullRequestDto
{
    public bool ForceFullSnapshot { get; set; }

    public string ContentHash { get; set; } = string.Empty;

    /// <summary>
    /// A dictionary built by this initializer compares table-name keys ignoring case, so "Products"
    /// and "PRODUCTS" address the same entry. Calling Add with the second name throws, while
    /// assigning through the indexer overwrites the first.
    /// </summary>
    public Dictionary<string, string> TableHashes { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);
}

public sealed class OutletBootstrapSnapshotDto
{
    /// <summary>
    /// SchemaVersion starts at 2 and IsFullSnapshot starts true, so a snapshot is treated as full
    /// unless a sender clears the flag.
    /// </summary>
    public int SchemaVersion { get; set; } = 2;

    public int ClientTenantId { get; set; }

    public int OutletId { get; set; }

    public DateTime GeneratedAtUtc { get; set; }

    public string ContentHash { get; set; } = string.Empty;

    public bool IsFullSnapshot { get; set; } = true;

    /// <summary>
    /// The manifest and the table list both carry a name, row count and content hash per table.
    /// Only the table list holds row data.
    /// </summary>
    public List<OutletBootstrapTableManifestDto> TableManifest { get; set; } = new();

    public List<OutletBootstrapTableDto> Tables { get; set; } = new();
}

public sealed class OutletBootstrapTableManifestDto
{
    public string TableName { get; set; } = string.Empty;

    public int RowCount { get; set; }

    public string ContentHash { get; set; } = string.Empty;
}

public sealed class OutletBootstrapTableDto
{
    public string TableName { get; set; } = string.Empty;

    public int RowCount { get; set; }

    public string ContentHash { get; set; } = string.Empty;

    /// <summary>
    /// Rows travel as JSON text that starts as "[]", so an unfilled table parses as an empty array
    /// rather than failing on an empty string.
    /// </summary>
    public string RowsJson { get; set; } = "[]";
}

public sealed class OutletOfflineOperationEnvelopeDto
{
    public int ClientTenantId { get; set; }

    public int OutletId { get; set; }

    public int? UserId { get; set; }

    public int? StaffUserId { get; set; }

    public int CatalogReferenceVersion { get; set; }

    /// <summary>
    /// CatalogReferences starts empty, and CatalogReferenceVersion is a plain int that starts at 0.
    /// </summary>
    public List<OutletCatalogReference> CatalogReferences { get; set; } = new();

    /// <summary>
    /// The operation body is kept as serialized JSON text, so one envelope type can carry invoice,
    /// series or shift payloads.
    /// </summary>
    public string PayloadJson { get; set; } = string.Empty;
}

public sealed class OutletOfflineInvoiceOperationDto
{
    /// <summary>
    /// Snapshot starts null, while Request is created with the object and is never null after
    /// construction.
    /// </summary>
    public OutletInvoiceSnapshotDto? Snapshot { get; set; }
    public CreateInvoiceDto Request { get; set; } = new();

    public int LocalInvoiceId { get; set; }

    public string LocalInvoiceNumber { get; set; } = string.Empty;

    public DateTime SavedAtUtc { get; set; }
}

public sealed class OutletOfflineSeriesReservationDto
{
    public string SeriesType { get; set; } = string.Empty;

    public string LocalNumber { get; set; } = string.Empty;

    public DateTime ReservedAtUtc { get; set; }
}

public sealed class OutletOfflineShiftOpenOperationDto
{
    public int LocalShiftId { get; set; }

    public string LocalShiftNumber { get; set; } = string.Empty;

    public DateTime OccurredAtUtc { get; set; }

    public OpenShiftDto Request { get; set; } = new();
}

public sealed class OutletOfflineShiftCloseOperationDto
{
    /// <summary>
    /// The close operation carries OutletId, while the open operation above does not.
    /// </summary>
    public int OutletId { get; set; }

    public int LocalShiftId { get; set; }

    public string LocalShiftNumber { get; set; } = string.Empty;

    public DateTime OccurredAtUtc { get; set; }

    public CloseShiftDto Request { get; set; } = new();
}

public sealed class OutletEndpointProfileDto
{
    public string HubRole { get; set; } = "Primary";
    public bool IsReadOnlyReplica => HubRole == "ReadReplica";
    public string Mode { get; set; } = "Cloud";

    public string CloudApiBaseUrl { get; set; } = string.Empty;

    public string LocalApiBaseUrl { get; set; } = string.Empty;

    /// <summary>
    /// ActiveEndpointLabel starts as "Cloud", matching the Mode default, so an unset profile reads
    /// as pointing to the cloud.
    /// </summary>
    public string ActiveEndpointLabel { get; set; } = "Cloud";

    public bool LocalApiHealthy { get; set; }

    public bool LocalOperationsReady { get; set; }

    public bool IsDevicePaired { get; set; }

    public bool CloudApiHealthy { get; set; }

    public DateTime? LastCheckedAtUtc { get; set; }

    public long PendingUploadCount { get; set; }

    public long PendingDownloadCount { get; set; }

    public long FailedOperationCount { get; set; }

    public bool IsSyncInProgress { get; set; }

    public int SyncProgressPercent { get; set; }

    public long SyncItemsCompleted { get; set; }

    public long SyncItemsTotal { get; set; }

    public string SyncStage { get; set; } = string.Empty;

    public DateTime? LastCloudContactUtc { get; set; }

    public DateTime? LastSuccessfulSyncUtc { get; set; }

    public DateTime? LastDownloadAtUtc { get; set; }
}

public sealed class ManagedOutletHubDto
{
    public int Id { get; set; }

    public int OutletId { get; set; }

    public string OutletName { get; set; } = string.Empty;

    public string OutletCode { get; set; } = string.Empty;

    public bool IsEnabled { get; set; }

    public string HubId { get; set; } = string.Empty;

    public string HubName { get; set; } = string.Empty;

    public string HubRole { get; set; } = "Primary";

    public string AppVersion { get; set; } = string.Empty;

    public DateTime? SyncRequestedAtUtc { get; set; }

    public DateTime? SyncRequestAcknowledgedAtUtc { get; set; }

    public bool AutoSyncEnabled { get; set; } = true;

    public long PendingUploadCount { get; set; }

    public long FailedOperationCount { get; set; }

    public bool OperationalDataReady { get; set; }

    public DateTime? LastSeenAtUtc { get; set; }

    public DateTime? LastSuccessfulSyncUtc { get; set; }

    public DateTime? LastCloudContactUtc { get; set; }

    public DateTime? LastDownloadAtUtc { get; set; }

    public bool IsSyncInProgress { get; set; }

    public int SyncProgressPercent { get; set; }

    public long SyncItemsCompleted { get; set; }

    public long SyncItemsTotal { get; set; }

    public string SyncStage { get; set; } = string.Empty;

    public string LastError { get; set; } = string.Empty;

    /// <summary>
    /// IsOnline is recalculated on every read against the current UTC clock, so the same object can
    /// change from true to false with no field changing. If LastSeenAtUtc is 10:00:00, the value is
    /// true at 10:01:59, still true at exactly 10:02:00 because the check is &gt;=, and false at
    /// 10:02:01. It is always false when IsEnabled is false or LastSeenAtUtc is null.
    /// </summary>
    public bool IsOnline =>
        IsEnabled &&
        LastSeenAtUtc.HasValue &&
        LastSeenAtUtc.Value >= DateTime.UtcNow.AddMinutes(-2);
}

public sealed class PromoteOutletHubRequestDto
{
    /// <summary>
    /// Both confirmations start false, and this type does not check them itself.
    /// </summary>
    public bool ConfirmNoActiveWorkOnPreviousPrimary { get; set; }

    public bool ConfirmOriginalWriterIsolated { get; set; }
}

public sealed class OutletHubSyncControlRequestDto
{
    public bool AutoSyncEnabled { get; set; }
}

public sealed class OutletHubDiagnosticsDto
{
    public List<OutletCloudOperationDiagnosticDto> Operations { get; set; } = new();

    /// <summary>
    /// HasMore is a separate flag from the Operations list; nothing in this type limits how many
    /// operations the list holds.
    /// </summary>
    public bool HasMore { get; set; }

    public DateTime CheckedAtUtc { get; set; }
}
