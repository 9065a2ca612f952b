/*
 * Holds one outlet's tenant, outlet id, hub id, display name and browser base URL.
 */
namespace POS.Shared.Dtos;
public sealed class OutletBrowserTargetDto
{
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public string HubId { get; set; } = "";
    public string OutletName { get; set; } = "";
    public string BrowserBaseUrl { get; set; } = "";
}
