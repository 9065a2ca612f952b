/*
 * CheckAsync yields a release or null; InstallAsync installs it, reporting integer progress and
 * returning success.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public interface IDeviceUpdateService
{
    Task<DeviceReleaseProductDto?> CheckAsync(CancellationToken cancellationToken = default);
    Task<bool> InstallAsync(DeviceReleaseProductDto update, IProgress<int>? progress = null,
        CancellationToken cancellationToken = default);
}
