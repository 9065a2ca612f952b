/*
 * Shows a status banner whenever the jobsheet client reports a saved, unconfirmed request, and
 * lets the user retry it. The component subscribes to the client's pending-command and auth
 * session events when it initializes. It reloads the pending request after the first render and on
 * each of those events. A successful retry forces a full reload of the jobsheets page. A failed
 * retry shows the error message in the banner. Disposal stops the refreshes and removes both event
 * handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Services;

namespace POS.Shared.Components.Common;

public class JobsheetRecoveryNotice : ComponentBase, IDisposable
{
    /// <summary>
    /// Null means there is nothing to recover, and the banner is hidden.
    /// </summary>
    private PendingJobsheetCommand? _pending;
    private string? _error;
    private bool _busy;
    /// <summary>
    /// Set on disposal so that refreshes that are already running or queued do not touch the state
    /// of a component that is gone.
    /// </summary>
    private bool _disposed;

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IClientAuthService Auth { get; set; } = null!;
    [Inject] private JobsheetsApiClient Jobsheets { get; set; } = null!;

    protected override void OnInitialized()
    {
        Jobsheets.PendingCommandChanged += Changed;
        Auth.SessionChanged += Changed;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await RefreshAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders while a command is being sent, so the banner stays hidden until that
        // send ends.
        if (_pending is null || Jobsheets.IsSendingCommand) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "role", "status");
        __builder.AddAttribute(2, "class", "pa-3 ma-2");
        __builder.AddAttribute(3, "style", "border:1px solid #d9a441;border-radius:8px;background:#fff8e6;color:#513b12");
        __builder.AddMarkupContent(4, "<strong>A jobsheet request is awaiting confirmation.</strong>\r\n        ");
        __builder.OpenElement(5, "p");
        __builder.AddAttribute(6, "class", "mb-2");
        __builder.AddContent(7, "Recover the request saved ");
        // Shown in local time as day, short month name and 24-hour time.
        __builder.AddContent(8, _pending.SavedAt.ToLocalTime().ToString("dd MMM HH:mm"));
        __builder.AddContent(9, " before making another jobsheet change.");
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\r\n        ");
        __builder.OpenComponent<MudButton>(11);
        __builder.AddComponentParameter(12, "Variant", Variant.Filled);
        __builder.AddComponentParameter(13, "Color", Color.Primary);
        __builder.AddComponentParameter(14, "Disabled", _busy);
        __builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RecoverAsync));
        __builder.AddAttribute(16, "ChildContent", (RenderFragment)(content => content.AddContent(17, "Retry saved request")));
        __builder.CloseComponent();
        if (!string.IsNullOrWhiteSpace(_error))
        {
            __builder.OpenElement(18, "p");
            __builder.AddAttribute(19, "class", "mt-2");
            __builder.AddContent(20, _error);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The events may be raised off the renderer's context, so the refresh is sent through
    /// InvokeAsync.
    /// </summary>
    private void Changed() => InvokeAsync(RefreshAsync);

    private async Task RefreshAsync()
    {
        if (_disposed) return;
        // On failure the last known pending request is kept and the exception message is shown
        // with it.
        try { _pending = await Jobsheets.GetPendingAsync(); }
        catch (Exception ex) { _error = ex.Message; }
        // Checked again after the await because disposal can happen while the lookup is in
        // progress.
        if (!_disposed) StateHasChanged();
    }

    private async Task RecoverAsync()
    {
        _busy = true; _error = null;
        try
        {
            var result = await Jobsheets.RetryPendingAsync();
            // forceLoad makes the browser reload the page from the server instead of routing
            // inside the app.
            if (result.IsSuccess) Navigation.NavigateTo("/jobsheets", true);
            else _error = result.ErrorMessage;
            await RefreshAsync();
        }
        finally { _busy = false; }
    }

    public void Dispose()
    {
        _disposed = true;
        Jobsheets.PendingCommandChanged -= Changed;
        Auth.SessionChanged -= Changed;
    }
}
