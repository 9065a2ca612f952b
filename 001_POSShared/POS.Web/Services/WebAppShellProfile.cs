/*
 * Supplies the fixed shell settings for the browser-hosted POS: its app code, default route,
 * desktop-style layout flags and product labels.
 */
using POS.Shared.Services;

namespace POS.Web.Services;

public sealed class WebAppShellProfile : IAppShellProfile
{
    public string AppCode => "WEB_POS";
    public string ShellClass => "pos-shell-web";
    public string DefaultAuthenticatedRoute => "/dashboard";
    public bool IsPhone => false;
    public bool IsTablet => false;
    public bool IsDesktopLike => true;
    public string WorkspaceLabel => "Web workspace";
    public string NavigationHint => "Choose a page from the menu.";
    public bool SupportsOutletHub => false;
    public string ProductName => "GaldaNo POS";
    public string ProductVersion => typeof(WebAppShellProfile).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    public string PlatformLabel => "Web";
}
