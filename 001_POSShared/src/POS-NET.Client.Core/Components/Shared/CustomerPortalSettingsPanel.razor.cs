/*
 * Loads and saves a tenant's customer portal settings for the selected outlet, resetting the
 * outlet id to 0 whenever the tenant changes. A version counter discards responses that a newer
 * load has overtaken.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Shared;

public partial class CustomerPortalSettingsPanel : ComponentBase
{
    [Parameter] public int TenantId { get; set; }
    [Parameter] public List<SmsOutletSettingDto> Outlets { get; set; } = new();
    [Inject] private CustomerLinksApiClient Api { get; set; } = default!;

    private CustomerPortalSettingsDto? _value;
    private int _outlet;
    private int _tenant;
    /// <summary>
    /// Each Load increments this, so any load or save holding an older value drops its result.
    /// </summary>
    private int _version;
    private bool _busy;
    private string _message = "";

    protected override async Task OnParametersSetAsync()
    {
        // Reloads only on a real tenant change, so re-renders with the same tenant keep the outlet
        // selection.
        if (_tenant != TenantId)
        {
            _tenant = TenantId;
            _outlet = 0;
            await Load();
        }
    }

    private async Task ChangeScope(ChangeEventArgs e)
    {
        // Non-numeric selections are ignored and keep the current scope.
        if (int.TryParse(e.Value?.ToString(), out var id))
        {
            _outlet = id;
            await Load();
        }
    }

    private async Task Load()
    {
        var version = ++_version;
        _busy = true;
        _value = null;
        var result = await Api.PortalAsync(TenantId, _outlet);
        // Leaves _busy set because the newer load will clear it.
        if (version != _version) return;
        _value = result.Data;
        _message = result.ErrorMessage ?? "";
        _busy = false;
    }

    private async Task Save()
    {
        if (_value is null || _busy) return;
        // Save does not bump the version, so a load started meanwhile discards this save's
        // outcome.
        var version = _version;
        _busy = true;
        var result = await Api.SavePortalAsync(TenantId, _outlet, _value);
        if (version != _version) return;
        _message = result.IsSuccess ? "Customer experience saved." : result.ErrorMessage ?? "Unable to save.";
        _busy = false;
    }
}
