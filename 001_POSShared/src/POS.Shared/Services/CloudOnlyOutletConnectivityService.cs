/*
 * Implements the outlet connectivity contract for a client that reaches only the cloud API and has
 * no local hub. The constructor builds one fixed cloud profile, and GetActiveApiBaseAddress turns
 * that profile's URL back into an absolute Uri. Hub queries return null or empty lists, and hub
 * actions return failed ApiResults carrying two strings. Within this class, RefreshAsync is the
 * only member that raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

/// <summary>
/// Cloud-only outlet connectivity service; local Outlet Hub features are not available
/// and report empty results or failures.
/// </summary>
public class CloudOnlyOutletConnectivityService : IOutletConnectivityService
{
    /// <summary>
    /// cloudApiBaseAddress must be non-null. Its text gets a trailing slash so that relative paths
    /// append under the base path: a base ending in /api becomes /api/, and a relative path such as
    /// orders then resolves beneath api instead of replacing that last segment.
    /// </summary>
    public CloudOnlyOutletConnectivityService(Uri cloudApiBaseAddress)
    {
        // Profile is assigned only here and has no setter, so it stays in cloud mode for the
        // instance's lifetime. CloudApiHealthy is set to true without any check.
        Profile = new OutletEndpointProfileDto
        {
            Mode = "Cloud",
            CloudApiBaseUrl = EnsureTrailingSlash(cloudApiBaseAddress.ToString()),
            CloudApiHealthy = true,
            ActiveEndpointLabel = "Cloud"
        };
    }

    /// <summary>
    /// Subscribers are notified only from RefreshAsync, synchronously and on the caller's thread.
    /// </summary>
    public event Action? Changed;

    public OutletEndpointProfileDto Profile { get; }

    /// <summary>
    /// Nothing to load, because Profile is already complete once the constructor finishes.
    /// </summary>
    public virtual Task InitialiseAsync(CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// A null status stands for "no hub"; callers must handle null rather than expect a default
    /// DTO.
    /// </summary>
    public virtual Task<OutletHubStatusDto?> GetHubStatusAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<OutletHubStatusDto?>(null);

    /// <summary>
    /// Returns an empty array rather than null, so callers can enumerate the result without a null
    /// check.
    /// </summary>
    public Task<IReadOnlyList<OutletHubDiscoveryDto>> DiscoverHubsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<OutletHubDiscoveryDto>>(Array.Empty<OutletHubDiscoveryDto>());

    /// <summary>
    /// The URL argument is ignored, and the result is null for any input.
    /// </summary>
    public Task<OutletHubDiscoveryDto?> ProbeHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default)
        => Task.FromResult<OutletHubDiscoveryDto?>(null);

    public Task<OutletHubStatusDto?> SelectHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default)
        => Task.FromResult<OutletHubStatusDto?>(null);

    /// <summary>
    /// Unsupported actions report a failed ApiResult instead of throwing, so callers must inspect
    /// the result.
    /// </summary>
    public Task<ApiResult<OutletHubPairingSessionDto>> CreatePairingSessionAsync(string appCode, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletHubPairingSessionDto>.Failure(
            "Pairing QR codes are created by the local Outlet Hub.",
            "Outlet app required"));

    public Task<ApiResult<OutletHubDevicePairResultDto>> PairDeviceAsync(string localApiBaseUrl, OutletHubDevicePairRequestDto request, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletHubDevicePairResultDto>.Failure(
            "Device pairing is available in the GaldaNo Windows and Android apps.",
            "Outlet app required"));

    /// <summary>
    /// A no-op: the user details are discarded and Profile is left unchanged.
    /// </summary>
    public Task UpdateCurrentDeviceUserAsync(int? userId, string? displayName, string? userType = null, int? staffUserId = null, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// The request passes through untouched, and no authentication data is added.
    /// </summary>
    public Task AddLocalDeviceAuthenticationAsync(HttpRequestMessage request, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task<OutletHubFleetHealthDto?> GetFleetHealthAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<OutletHubFleetHealthDto?>(null);

    public Task<ApiResult<bool>> RevokeDeviceAsync(int deviceRegistryId, string reason, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<bool>.Failure("Fleet management is available on the Outlet Hub computer.", "Outlet Hub required"));

    /// <summary>
    /// With no local hub, there are no sync failures to list.
    /// </summary>
    public Task<IReadOnlyList<OutletSyncFailureDto>> GetSyncFailuresAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<OutletSyncFailureDto>>(Array.Empty<OutletSyncFailureDto>());

    public Task<ApiResult<OutletSyncRetryResultDto>> RetrySyncFailuresAsync(OutletSyncRetryRequestDto request, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletSyncRetryResultDto>.Failure(
            "Sync recovery is managed by the GaldaNo Windows or Android outlet app.",
            "Open an outlet app"));

    public Task<IReadOnlyList<OutletHubBackupItemDto>> GetBackupsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<OutletHubBackupItemDto>>(Array.Empty<OutletHubBackupItemDto>());

    public Task<ApiResult<OutletHubBackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletHubBackupResultDto>.Failure(
            "Local database backups are managed by the GaldaNo Outlet Hub.",
            "Open an outlet app"));

    public Task<ApiResult<OutletHubBackupResultDto>> ValidateBackupAsync(string fileName, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletHubBackupResultDto>.Failure(
            "Local database backups are managed by the GaldaNo Outlet Hub.",
            "Open an outlet app"));

    public Task<ApiResult<byte[]>> DownloadBackupAsync(string fileName, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<byte[]>.Failure(
            "Local recovery files can only be downloaded from the Outlet Hub computer.",
            "Outlet Hub required"));

    public Task<ApiResult<OutletHubStatusDto>> PairAsync(string localApiBaseUrl, OutletHubPairRequestDto request, CancellationToken cancellationToken = default)
        => Task.FromResult(ApiResult<OutletHubStatusDto>.Failure(
            "Outlet Hub pairing is available in the GaldaNo Windows and Android apps.",
            "Use a GaldaNo outlet app"));

    /// <summary>
    /// The mode argument is ignored, and this method does not alter Profile.Mode.
    /// </summary>
    public Task SetModeAsync(string mode, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Changed is raised before the completed task is returned. An exception from a handler
    /// therefore escapes synchronously, not through the task.
    /// </summary>
    public virtual Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a new Uri on each call. It relies on CloudApiBaseUrl being absolute, which holds for
    /// text taken from the constructor's Uri.
    /// </summary>
    public Uri GetActiveApiBaseAddress() => new(Profile.CloudApiBaseUrl, UriKind.Absolute);

    /// <summary>
    /// Adds a slash only when one is missing, so an existing slash is not doubled.
    /// </summary>
    private static string EnsureTrailingSlash(string value)
        => value.EndsWith('/') ? value : value + "/";
}
