namespace POS.Shared.Dtos;

public class LocationCountryDto
{
}

public class LocationStateDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public class LocationCityDto
{
    public string Name { get; set; } = string.Empty;
}

public class OutletUpsertDto
{
}

public class AdminDiningTableDto
{
}

public class DiningTableUpsertDto
{
}

public class AdminMenuDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Priority { get; set; }
    public string ServiceMode { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public DateTime? ActiveFrom { get; set; }
    public DateTime? ActiveTo { get; set; }
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
}

public class MenuUpsertDto
{
}

public class MenuAssignmentUpsertDto
{
}

public class ClientTaxProfileDto
{
    public bool IsGstRegistered { get; set; }
    public string Gstin { get; set; } = string.Empty;
    public bool RequireHsnForGstBilling { get; set; }
}

public class ClientTenantUpsertDto
{
}

public class InstalledPrinterDto
{
}

public class CurrencySettingsDto
{
    public string CurrencyCode { get; set; } = string.Empty;
    public string CurrencySymbol { get; set; } = string.Empty;
    public string CurrencyName { get; set; } = string.Empty;
}

public class SubscriptionEventDto
{
}

public class SubscriptionAlertDto
{
    public long Id { get; set; }
}
