/*
 * Loads the SMS setup and, only when it allows managing registration, the provider configuration
 * that SelectProvider and Save then change. A successful save reloads the provider from the API,
 * and _message holds the latest status or error.
 */
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Shared.Utilities;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using MudBlazor;

namespace POS.Shared.Components.Pages;

public partial class SmsProviderSettingsPage
{
    [Inject] private SmsApiClient Api { get; set; } = null!;
    private SmsSetupDto? _setup;
    private SmsProviderConfigDto? _provider;
    private string _code = "";
    private string _message = "";
    private bool _loading = true;
    private bool _saving;

    private void SelectProvider(string provider)
    {
        // Choosing the provider already set returns early, so its key and routes are kept.
        if (_provider is null || _provider.Provider == provider) return;
        _provider.Provider = provider;
        _provider.Enabled = false; _provider.ApiKey = ""; _provider.HasApiKey = false;
        // Switching provider clears enablement, the key and every route's template ID.
        foreach (var route in _provider.Routes) { route.ProviderTemplateId = ""; route.Enabled = false; }
    }
    protected override async Task OnInitializedAsync() { try { var setup = await Api.GetAsync(); _setup = setup.Data; _message = setup.ErrorMessage ?? "";
        // A provider error replaces the setup error only when it is non-null.
        if (_setup?.CanManageRegistration == true) { var provider = await Api.GetProviderAsync(); _provider = provider.Data; _message = provider.ErrorMessage ?? _message; }
    } finally { _loading = false; } }
    private async Task Save()
    {
        if (_provider is null) return; _saving = true;
        // A failed save keeps the edited values and shows the API error or a fallback.
        try { var result = await Api.SaveProviderAsync(_provider); if (result.IsSuccess) _provider = (await Api.GetProviderAsync()).Data; _message = result.IsSuccess ? "MSG91 settings saved." : result.ErrorMessage ?? "Unable to save provider settings."; }
        finally { _saving = false; }
    }
}
