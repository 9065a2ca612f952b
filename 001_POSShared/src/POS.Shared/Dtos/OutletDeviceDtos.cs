/*
 * Outlet hub, device and sync shapes. OutletSyncOperationDto is the one class here that declares
 * members: a Guid operation id, a 64-bit local sequence, the entity type and action as text, and
 * the change serialized into PayloadJson.
 */
namespace POS.Shared.Dtos;

public class OutletHubPairingSessionDto
{
}

public class OutletHubDevicePairRequestDto
{
}

public class OutletHubDevicePairResultDto
{
}

public class OutletSyncFailureDto
{
}

public class OutletSyncOperationDto
{
    public Guid OperationId { get; set; }
    public long LocalSequence { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public string Action { get; set; } = string.Empty;
    public string PayloadJson { get; set; } = string.Empty;
}

public class OutletHubDeviceDto
{
}

public class OutletHubAppUsageDto
{
}

public class OutletCloudOperationDiagnosticDto
{
}

public class DeviceReleaseProductDto
{
}

public class PlatformFleetHubDto
{
}
