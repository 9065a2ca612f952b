/*
 * Read-only description of the running client shell: its app code, form-factor flags, default
 * route after sign-in, labels and product details.
 */
namespace POS.Shared.Services;

public interface IAppShellProfile
{
    string AppCode { get; }
    string ShellClass { get; }
    string DefaultAuthenticatedRoute { get; }
    bool IsPhone { get; }
    bool IsTablet { get; }
    bool IsDesktopLike { get; }
    string WorkspaceLabel { get; }
    string NavigationHint { get; }
    bool SupportsOutletHub { get; }
    string ProductName { get; }
    string ProductVersion { get; }
    string PlatformLabel { get; }
}
