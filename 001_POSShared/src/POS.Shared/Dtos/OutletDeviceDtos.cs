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
