/*
 * Shows a notice for a billing command left pending, with a retry action. The pending command is
 * loaded after the first render and reloaded whenever the invoice client or the auth session
 * raises a change event, and again after each retry. Disposal unsubscribes both handlers and sets
 * a flag so late refreshes skip rendering.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using POS.Shared.Services;

namespace POS.Shared.Components.Common;

public partial class BillingRecoveryNotice : IDisposable
{
    [Inject] private IClientAuthService Auth { get; set; } = default!;
    [Inject] private InvoicesApiClient Invoices { get; set; } = default!;

    private PendingBillingCommand? _pending;
    private string? _error;
    private string? _recovered;
    private bool _busy;
    private bool _disposed;

    protected override void OnInitialized()
    {
        Invoices.PendingCommandChanged += Changed;
        Auth.SessionChanged += Changed;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await RefreshAsync();
    }

    /// <summary>
    /// Events may fire outside the renderer's context, so the refresh is queued through
    /// InvokeAsync.
    /// </summary>
    private void Changed() => InvokeAsync(RefreshAsync);

    private async Task RefreshAsync()
    {
        if (_disposed) return;
        // On failure, the previous pending value stays in place and the message is shown.
        try { _pending = await Invoices.GetPendingBillingAsync(); }
        catch (Exception error) { _error = error.Message; }
        // Checked again because disposal can happen while the request is awaited.
        if (!_disposed) StateHasChanged();
    }

    private async Task RecoverAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            var result = await Invoices.RetryPendingBillingAsync();
            if (result.IsSuccess && result.Data != null)
                _recovered = "Confirmed invoice " + result.Data.InvoiceNumber + ". Review it in sales history and clear any old bill still on screen before starting another sale.";
            else _error = result.ErrorMessage;
            // Reloads the pending state so the notice reflects whether anything is still pending.
            await RefreshAsync();
        }
        finally { _busy = false; }
    }

    public void Dispose()
    {
        _disposed = true;
        Invoices.PendingCommandChanged -= Changed;
        Auth.SessionChanged -= Changed;
    }
}
