namespace POS.Shared.Dtos;

public class DashboardSummaryDto
{
}

public class DemoRequestPageDto
{
}

public class DemoRequestActivityDto
{
}

public class DemoRequestUpdateDto
{
}

public class DemoDetailsEmailDto
{
}

public class DeviceSessionDto
{
}
