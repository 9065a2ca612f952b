/*
 * Loads a tenant's managed customer links whenever parameters are set and lets the user revoke or
 * recreate a link by code. A successful change reloads the list before the outcome message is set,
 * and _busy spans each call.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace POS.Shared.Components.Shared;
public partial class CustomerLinksPanel
{
    [Parameter] public int TenantId { get; set; }
    [Inject] private CustomerLinksApiClient Links { get; set; } = default!;
    private List<CustomerLinkManagedDto> _rows = [];
    private string _message = "";
    private bool _busy;
    protected override Task OnParametersSetAsync() => Load();
    private async Task Load()
    {
        _busy = true;
        var result = await Links.ManagedAsync(TenantId);
        // A missing Data becomes an empty list, and _message is cleared when there is no error.
        _rows = result.Data ?? [];
        _message = result.ErrorMessage ?? "";
        _busy = false;
    }
    private async Task Change(string code, bool revoke)
    {
        _busy = true;
        var result = await Links.ChangeAsync(code, revoke);
        if (result.IsSuccess) await Load();
        // This is set after Load, so the outcome text replaces the message that Load cleared.
        _message = !result.IsSuccess ? result.ErrorMessage ?? "Unable to change sharing." : revoke ? "Link revoked. Previously viewed details cannot be recalled." : "New link created. Copy the customer link from the jobsheet or invoice to share it.";
        _busy = false;
    }
}
