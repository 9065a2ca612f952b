using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class CustomCakeOrdersPage : ComponentBase
{
    private async Task Init()
    {
        var user = await Auth.GetCurrentUserAsync();
        _clientName = user?.ClientName ?? "Client workspace";
        _canSettings = user?.RoleCode == "OWNER" || user?.UserType == "SuperAdmin" || user?.PermissionCodes.Contains("customorders.settings", StringComparer.OrdinalIgnoreCase) == true;
        var outlets = await AdminApi.GetOutletsAsync();
        _outlets = (outlets.Data ?? []).Where(x => x.IsActive && (user?.RoleCode == "OWNER" || user?.UserType == "SuperAdmin" || user?.OutletIds.Contains(x.Id) == true)).ToList();
        _outletId = _outlets.FirstOrDefault()?.Id;
        var states = await AdminApi.GetStatesAsync("IN");
        _staffStates = states.Data ?? [];
        await LoadOutlet();
    }
}
