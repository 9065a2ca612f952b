/*
 * App codes used for subscription entitlements, with a display-name lookup and a per-app count
 * record. `DisplayName` normalizes its input before matching, and `RemainingCount` derives
 * headroom from the allowed and registered counts.
 */
namespace POS.Shared.Dtos;

public static class SubscriptionAppCodes
{
    public const string WindowsPos = "WINDOWS_POS";
    public const string Captain = "CAPTAIN";
    public const string PrintBridge = "PRINT_BRIDGE";
    public const string OutletHub = "OUTLET_HUB";
    public const string TabletPos = "TABLET_POS";
    public const string Reports = "REPORTS";
    public const string FutureApp = "FUTURE_APP";

    /// <summary>
    /// `All` holds each of the seven code constants, including the placeholder `FutureApp`.
    /// </summary>
    public static readonly string[] All =
    [
        WindowsPos, Captain, PrintBridge, OutletHub, TabletPos, Reports, FutureApp
    ];

    /// <summary>
    /// Null becomes empty, then is trimmed and upper-cased: " captain " matches `Captain`, while
    /// null or an unknown code falls to the generic name.
    /// </summary>
    public static string DisplayName(string appCode) => (appCode ?? string.Empty).Trim().ToUpperInvariant() switch
    {
        WindowsPos => "Windows POS",
        Captain => "GaldaNo Captain",
        PrintBridge => "Print Bridge",
        OutletHub => "Outlet Hub",
        TabletPos => "Mobile & Tablet POS",
        Reports => "GaldaNo Reports",
        FutureApp => "Upcoming application",
        _ => "GaldaNo application"
    };
}

public sealed class SubscriptionAppEntitlementDto
{
    public string AppCode { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public int AllowedCount { get; set; }
    public int RegisteredCount { get; set; }
    public int OnlineCount { get; set; }
    /// <summary>
    /// `RemainingCount` clamps at zero: 3 allowed and 5 registered gives 0.
    /// </summary>
    public int RemainingCount => Math.Max(0, AllowedCount - RegisteredCount);
}
