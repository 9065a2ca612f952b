/*
 * Holds the current tax identity and outlet name, and raises Changed after every set, even one
 * that changes nothing. A null tax profile resets Gstin to empty and registration to false. Outlet
 * names are trimmed.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class WorkspaceIdentity
{
    public string Gstin { get; private set; } = string.Empty;
    public bool IsGstRegistered { get; private set; }
    public string OutletName { get; private set; } = string.Empty;

    public event Action? Changed;

    public void SetClient(ClientTaxProfileDto? taxProfile)
    {
        Gstin = taxProfile?.Gstin ?? string.Empty;
        IsGstRegistered = taxProfile?.IsGstRegistered ?? false;
        Changed?.Invoke();
    }

    public void SetOutlet(string? outletName)
    {
        OutletName = outletName?.Trim() ?? string.Empty;
        Changed?.Invoke();
    }
}
