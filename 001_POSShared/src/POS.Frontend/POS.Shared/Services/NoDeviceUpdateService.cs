/*
 * Implements IDeviceUpdateService with no updates available: CheckAsync always reports none.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class NoDeviceUpdateService : IDeviceUpdateService
{
    public Task<DeviceReleaseProductDto?> CheckAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<DeviceReleaseProductDto?>(null);

    /// <summary>
    /// Always reports failure without touching progress or the token.
    /// </summary>
    public Task<bool> InstallAsync(DeviceReleaseProductDto update, IProgress<int>? progress = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);
}
