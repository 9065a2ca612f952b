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
