/*
 * Prepares the custom cake orders page when it loads: it fetches the signed-in user, then Init
 * fetches the user again to set the client label and the settings flag. Init then narrows the
 * outlet list, selects the first outlet, loads the states fetched with the "IN" code, and finally
 * calls LoadOutlet.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class CustomCakeOrdersPage : ComponentBase
{
    AuthUserDto? _user;

    protected override async Task OnInitializedAsync()
    {
        _user = await Auth.GetCurrentUserAsync();
        await Init();
    }

    /// <summary>
    /// Owner role or SuperAdmin type passes any code; others need a case-insensitive match in
    /// PermissionCodes, and a null user gets false.
    /// </summary>
    bool HasPermission(string code) =>
        _user?.RoleCode == "OWNER" || _user?.UserType == "SuperAdmin" || _user?.PermissionCodes.Contains(code, StringComparer.OrdinalIgnoreCase) == true;

    /// <summary>
    /// An id with no matching order does nothing.
    /// </summary>
    Task OpenOrder(Guid id) => Orders.FirstOrDefault(x => x.Id == id) is { } order ? SelectOrder(order) : Task.CompletedTask;

    Task SyncRetentionChangeAsync() { RetentionChanged(); return Task.CompletedTask; }

    void ShowWarning(string message) => Snackbar.Add(message, Severity.Warning);

    private async Task Init()
    {
        var user = await Auth.GetCurrentUserAsync();
        _clientName = user?.ClientName ?? "Client workspace";
        _canSettings = user?.RoleCode == "OWNER" || user?.UserType == "SuperAdmin" || user?.PermissionCodes.Contains("customorders.settings", StringComparer.OrdinalIgnoreCase) == true;
        var outlets = await AdminApi.GetOutletsAsync();
        // Inactive outlets are dropped, and users who are neither owner nor SuperAdmin keep only
        // outlets listed in their OutletIds.
        _outlets = (outlets.Data ?? []).Where(x => x.IsActive && (user?.RoleCode == "OWNER" || user?.UserType == "SuperAdmin" || user?.OutletIds.Contains(x.Id) == true)).ToList();
        // Stays null when no outlet remains after filtering.
        _outletId = _outlets.FirstOrDefault()?.Id;
        var states = await AdminApi.GetStatesAsync("IN");
        _staffStates = states.Data ?? [];
        await LoadOutlet();
    }
}
