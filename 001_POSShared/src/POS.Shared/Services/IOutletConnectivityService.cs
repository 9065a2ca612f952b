/*
 * Client contract for reaching an outlet hub and administering it. Profile holds the current
 * endpoint profile, and Changed lets listeners react when it is updated. Hubs are found with
 * DiscoverHubsAsync or by probing one base URL, then chosen with SelectHubAsync or paired with
 * PairAsync, while PairDeviceAsync enrols a device against a hub address. The other members cover
 * fleet health, device revocation, sync failure retries and backups, and most of them return
 * ApiResult so callers can inspect failures.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public interface IOutletConnectivityService
{
    event Action Changed;
    OutletEndpointProfileDto Profile { get; }

    Task InitialiseAsync(CancellationToken cancellationToken = default);
    Task<OutletHubStatusDto?> GetHubStatusAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletHubDiscoveryDto>> DiscoverHubsAsync(CancellationToken cancellationToken = default);
    Task<OutletHubDiscoveryDto?> ProbeHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default);
    Task<OutletHubStatusDto> SelectHubAsync(string localApiBaseUrl, CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubPairingSessionDto>> CreatePairingSessionAsync(string appCode,
        CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubDevicePairResultDto>> PairDeviceAsync(string localApiBaseUrl,
        OutletHubDevicePairRequestDto request, CancellationToken cancellationToken = default);
    Task UpdateCurrentDeviceUserAsync(int? userId, string? displayName,
        string? userType = null, int? staffUserId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds device authentication to a request the caller built, changing it in place; nothing is
    /// returned, so the caller then sends that same request object.
    /// </summary>
    Task AddLocalDeviceAuthenticationAsync(HttpRequestMessage request,
        CancellationToken cancellationToken = default);
    Task<OutletHubFleetHealthDto?> GetFleetHealthAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<bool>> RevokeDeviceAsync(int deviceRegistryId, string? reason,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletSyncFailureDto>> GetSyncFailuresAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletSyncRetryResultDto>> RetrySyncFailuresAsync(OutletSyncRetryRequestDto request,
        CancellationToken cancellationToken = default);
    Task<IReadOnlyList<OutletHubBackupItemDto>> GetBackupsAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubBackupResultDto>> CreateBackupAsync(CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubBackupResultDto>> ValidateBackupAsync(string fileName,
        CancellationToken cancellationToken = default);
    Task<ApiResult<byte[]>> DownloadBackupAsync(string fileName, CancellationToken cancellationToken = default);
    Task<ApiResult<OutletHubStatusDto>> PairAsync(string localApiBaseUrl, OutletHubPairRequestDto request,
        CancellationToken cancellationToken = default);
    Task SetModeAsync(string mode, CancellationToken cancellationToken = default);
    Task RefreshAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous, so it returns the base address currently chosen for API calls without awaiting
    /// any I/O.
    /// </summary>
    Uri GetActiveApiBaseAddress();
}
