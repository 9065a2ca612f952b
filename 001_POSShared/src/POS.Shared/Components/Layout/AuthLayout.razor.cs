/*
 * Sets up the layout for sign-in pages: the MudBlazor theme and the dialog, snackbar and popover
 * providers, then an optional maintenance banner above the page body. After the first render it
 * fetches the maintenance status from PlatformMaintenanceApiClient. It then refreshes that status
 * every ten seconds on a background timer and re-renders after each fetch. Start and end times are
 * turned into labels by a JavaScript helper, with a fixed UTC format as the fallback. Dispose
 * cancels the timer loop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace POS.Shared.Components.Layout;

public class AuthLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to each element built here so that stylesheet rules scoped by the
    /// same attribute match them; the inline markup strings below repeat it by hand.
    /// </summary>
    private const string ScopeAttribute = "b-cih0hl0cj5";

    /// <summary>
    /// SVG markup passed as the MudIcon Icon parameter while maintenance is in progress;
    /// UpcomingIcon is used before it starts.
    /// </summary>
    private const string ActiveIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"8.48\" transform=\"matrix(0.7071 -0.7071 0.7071 0.7071 -6.8717 17.6255)\" width=\"3\" x=\"16.34\" y=\"12.87\"/><path d=\"M17.5,10c1.93,0,3.5-1.57,3.5-3.5c0-0.58-0.16-1.12-0.41-1.6l-2.7,2.7L16.4,6.11l2.7-2.7C18.62,3.16,18.08,3,17.5,3 C15.57,3,14,4.57,14,6.5c0,0.41,0.08,0.8,0.21,1.16l-1.85,1.85l-1.78-1.78l0.71-0.71L9.88,5.61L12,3.49 c-1.17-1.17-3.07-1.17-4.24,0L4.22,7.03l1.41,1.41H2.81L2.1,9.15l3.54,3.54l0.71-0.71V9.15l1.41,1.41l0.71-0.71l1.78,1.78 l-7.41,7.41l2.12,2.12L16.34,9.79C16.7,9.92,17.09,10,17.5,10z\"/></g></g>";

    private const string UpcomingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/><path d=\"M12.5 7H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>";

    private readonly MudTheme _theme;
    /// <summary>
    /// Last status fetched successfully; it stays null until a fetch succeeds, and no banner is
    /// drawn while it is null. A failed refresh keeps the previous value.
    /// </summary>
    private PlatformMaintenanceStatusDto? _maintenance;
    private CancellationTokenSource? _tickerCts;
    /// <summary>
    /// Texts shown for the start and end times; each keeps its default until
    /// UpdateScheduleLabelsAsync has a timestamp to format.
    /// </summary>
    private string _startsAtLabel = "Schedule pending";
    private string _resumeAtLabel = "As scheduled";

    [Inject]
    private IAppShellProfile AppShellProfile { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private PlatformMaintenanceApiClient MaintenanceApi { get; set; } = default!;

    public AuthLayout()
    {
        // Built once per layout instance and handed to MudThemeProvider on every render.
        _theme = new MudTheme
        {
            PaletteLight = new PaletteLight
            {
                Primary = "#14532d",
                Secondary = "#0f766e",
                Tertiary = "#ea580c",
                Background = "#f5f5f4",
                Surface = "#ffffff",
                Success = "#15803d",
                Warning = "#c2410c"
            },
            LayoutProperties = new LayoutProperties
            {
                DefaultBorderRadius = "16px"
            }
        };
    }

    /// <summary>
    /// Sequence numbers are fixed per call site, so diffing can match elements between renders. The
    /// conditional banner and title blocks keep their numbers whether or not they are emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", _theme);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");
        builder.OpenComponent<MudSnackbarProvider>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n");
        builder.OpenComponent<MudPopoverProvider>(7);
        builder.CloseComponent();

        // The banner appears only when the status asks for a notice. IsActive then picks the
        // in-progress wording, icon, resume label and time remaining; otherwise it picks the
        // upcoming wording, start label and countdown.
        if (_maintenance?.ShouldNotify == true)
        {
            builder.OpenElement(8, "aside");
            builder.AddAttribute(9, "class", "auth-maintenance-notice " + (_maintenance.IsActive ? "active" : null));
            builder.AddAttribute(10, "role", "alert");
            builder.AddAttribute(11, ScopeAttribute);

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "auth-maintenance-icon");
            builder.AddAttribute(14, ScopeAttribute);
            builder.OpenComponent<MudIcon>(15);
            builder.AddComponentParameter(16, "Icon", _maintenance.IsActive ? ActiveIcon : UpcomingIcon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n        ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "auth-maintenance-copy");
            builder.AddAttribute(20, ScopeAttribute);
            builder.AddMarkupContent(21, "<small b-cih0hl0cj5><i b-cih0hl0cj5></i> GALDANO SERVICE STATUS</small>\r\n            ");
            builder.OpenElement(22, "strong");
            builder.AddAttribute(23, ScopeAttribute);
            builder.AddContent(24, _maintenance.IsActive ? "Scheduled maintenance is in progress" : "Scheduled maintenance is coming up");
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n            ");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, ScopeAttribute);
            builder.AddContent(28, _maintenance.Message);
            builder.CloseElement();
            if (!_maintenance.IsActive)
            {
                builder.AddMarkupContent(29, "<span b-cih0hl0cj5><strong b-cih0hl0cj5>Please finish active work and sign out before the maintenance window begins.</strong></span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n        ");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "auth-maintenance-resume");
            builder.AddAttribute(33, ScopeAttribute);
            builder.OpenElement(34, "small");
            builder.AddAttribute(35, ScopeAttribute);
            builder.AddContent(36, _maintenance.IsActive ? "EXPECTED TO RESUME" : "MAINTENANCE WINDOW");
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n            ");
            builder.OpenElement(38, "strong");
            builder.AddAttribute(39, ScopeAttribute);
            builder.AddContent(40, _maintenance.IsActive ? _resumeAtLabel : _startsAtLabel);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n            ");
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, ScopeAttribute);
            // Example: an upcoming window with SecondsUntilStart 3725 reads "Starts in 1h 2m".
            builder.AddContent(44, _maintenance.IsActive
                ? "About " + FormatDuration(_maintenance.SecondsUntilEnd) + " remaining"
                : "Starts in " + FormatDuration(_maintenance.SecondsUntilStart));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n        <span class=\"auth-maintenance-progress\" b-cih0hl0cj5></span>");
            builder.CloseElement();
        }

        builder.AddContent(46, Body);

        // A product name containing Offline, in any letter case, gets a fixed browser tab title;
        // otherwise the pages set their own title.
        if (AppShellProfile.ProductName.Contains("Offline", StringComparison.OrdinalIgnoreCase))
        {
            builder.OpenComponent<PageTitle>(47);
            builder.AddAttribute(48, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(49, "GaldaNo Offline");
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Runs only on the first render, where JavaScript interop is available for the label
    /// formatting. The first fetch is awaited before the timer is created, so the ticker cannot
    /// overlap it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await RefreshAsync();
        _tickerCts = new CancellationTokenSource();
        var token = _tickerCts.Token;
        // The loop runs off the render thread, and each tick hops back through InvokeAsync so the
        // refresh and StateHasChanged run on the component's dispatcher. Cancelling the token in
        // Dispose ends WaitForNextTickAsync with OperationCanceledException, which is caught so
        // the loop stops quietly.
        _ = Task.Run(async () =>
        {
            try
            {
                using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
                while (await timer.WaitForNextTickAsync(token))
                {
                    await InvokeAsync(async () =>
                    {
                        await RefreshAsync(token);
                        StateHasChanged();
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
        }, token);
        // Re-renders once so the initial fetch shows without waiting for the first tick.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Replaces the status only when the result succeeds and carries data, then recomputes both
    /// labels from it.
    /// </summary>
    private async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        var result = await MaintenanceApi.GetStatusAsync(cancellationToken);
        if (!result.IsSuccess || result.Data is null) return;
        _maintenance = result.Data;
        await UpdateScheduleLabelsAsync();
    }

    private async Task UpdateScheduleLabelsAsync()
    {
        if (_maintenance is null)
        {
            return;
        }

        // A blank time zone falls back to UTC for the JavaScript formatter.
        var scheduleTimeZone = string.IsNullOrWhiteSpace(_maintenance.ScheduleTimeZone)
            ? "UTC"
            : _maintenance.ScheduleTimeZone;

        try
        {
            if (_maintenance.StartsAtUtc.HasValue)
            {
                // Marking the value as UTC makes the round-trip O format end in Z, so the script
                // reads it as a UTC instant.
                var start = DateTime.SpecifyKind(
                    _maintenance.StartsAtUtc.Value,
                    DateTimeKind.Utc);
                _startsAtLabel = await JSRuntime.InvokeAsync<string>(
                    "posTime.formatUtc",
                    start.ToString("O"),
                    scheduleTimeZone);
            }

            if (_maintenance.EndsAtUtc.HasValue)
            {
                var end = DateTime.SpecifyKind(
                    _maintenance.EndsAtUtc.Value,
                    DateTimeKind.Utc);
                _resumeAtLabel = await JSRuntime.InvokeAsync<string>(
                    "posTime.formatUtc",
                    end.ToString("O"),
                    scheduleTimeZone);
            }
        }
        catch (JSException)
        {
            // If a script call throws, each timestamp that is present is written in a fixed day,
            // month, year and 24-hour UTC format instead.
            if (_maintenance.StartsAtUtc.HasValue)
            {
                _startsAtLabel = $"{_maintenance.StartsAtUtc.Value:dd MMM yyyy, HH:mm} UTC";
            }

            if (_maintenance.EndsAtUtc.HasValue)
            {
                _resumeAtLabel = $"{_maintenance.EndsAtUtc.Value:dd MMM yyyy, HH:mm} UTC";
            }
        }
    }

    /// <summary>
    /// Shows a seconds count as its two largest units, with negatives clamped to zero. Example:
    /// 90061 gives 1d 1h, 3725 gives 1h 2m, 125 gives 2m 5s, and -5 gives 0m 0s.
    /// </summary>
    private static string FormatDuration(long seconds)
    {
        var t = TimeSpan.FromSeconds(Math.Max(0, seconds));
        if (t.TotalDays >= 1) return $"{(int)t.TotalDays}d {t.Hours}h";
        if (t.TotalHours >= 1) return $"{(int)t.TotalHours}h {t.Minutes}m";
        return $"{Math.Max(0, t.Minutes)}m {t.Seconds}s";
    }

    /// <summary>
    /// Stops the ticker loop. Before the first render no source exists, so nothing happens.
    /// </summary>
    public void Dispose()
    {
        _tickerCts?.Cancel();
        _tickerCts?.Dispose();
    }
}
