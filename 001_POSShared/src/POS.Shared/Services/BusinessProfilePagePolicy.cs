/*
 * Decides which navigation sections and standalone pages to show, based on the module codes
 * enabled for a business. Each page key is mapped to a module code, with one map for owner/admin
 * sections and one for standalone pages. A page is shown if the user is super admin or the code is
 * in the enabled list. Keys and codes are compared without regard to case.
 */
namespace POS.Shared.Services;

public static class BusinessProfilePagePolicy
{
    private static readonly IReadOnlyDictionary<string, string> OwnerAdminModules =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["dashboard"] = "NAV_DASHBOARD",
            ["clients"] = "NAV_CLIENTS",
            ["outlets"] = "NAV_OUTLETS",
            ["tables"] = "NAV_TABLES",
            ["menus"] = "NAV_MENUS",
            ["categories"] = "NAV_CATEGORIES",
            ["products"] = "NAV_PRODUCTS",
            ["access"] = "NAV_ACCESS",
            ["shift"] = "NAV_SHIFTS",
            ["grn"] = "NAV_GRN",
            ["accounts"] = "NAV_ACCOUNTS",
            ["configuration"] = "NAV_CONFIGURATION",
            ["finance"] = "NAV_FINANCE",
            ["reports"] = "NAV_REPORTS",
            ["integrations"] = "NAV_INTEGRATIONS"
        };

    private static readonly IReadOnlyDictionary<string, string> StandaloneModules =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["products"] = "NAV_PRODUCTS",
            ["product-search"] = "NAV_PRODUCT_SEARCH",
            ["categories"] = "NAV_CATEGORIES",
            ["tables"] = "NAV_TABLES",
            ["menus"] = "NAV_MENUS",
            ["gst-billing"] = "NAV_GST_BILLING",
            ["gst-readiness"] = "NAV_GST_READINESS",
            ["dashboard"] = "NAV_DASHBOARD",
            ["sales"] = "NAV_SALES",
            ["reports"] = "NAV_REPORTS",
            ["expenses"] = "NAV_EXPENSES",
            ["accounts"] = "NAV_ACCOUNTS",
            ["inventory"] = "NAV_INVENTORY",
            ["customers"] = "NAV_CUSTOMERS"
        };

    /// <summary>
    /// Returns null for an unmapped key. IsEnabled treats that as "no module needed".
    /// </summary>
    public static string? OwnerAdminModule(string sectionKey) =>
        OwnerAdminModules.TryGetValue(sectionKey, out var module) ? module : null;

    public static string? StandaloneModule(string pageKey) =>
        StandaloneModules.TryGetValue(pageKey, out var module) ? module : null;

    /// <summary>
    /// Super admin bypasses the module check entirely, even when enabledModules is null.
    /// </summary>
    public static bool ShowOwnerAdminSection(IEnumerable<string>? enabledModules, string sectionKey, bool isSuperAdmin = false) =>
        isSuperAdmin || IsEnabled(enabledModules, OwnerAdminModule(sectionKey));

    public static bool ShowStandalonePage(IEnumerable<string>? enabledModules, string pageKey, bool isSuperAdmin = false) =>
        isSuperAdmin || IsEnabled(enabledModules, StandaloneModule(pageKey));

    /// <summary>
    /// An unmapped page is always shown. A mapped page is hidden when enabledModules is null or
    /// lacks its code. Example: ShowStandalonePage(["nav_sales"], "Sales") finds "NAV_SALES" and
    /// returns true.
    /// </summary>
    private static bool IsEnabled(IEnumerable<string>? enabledModules, string? requiredModule) =>
        requiredModule is null || enabledModules?.Contains(requiredModule, StringComparer.OrdinalIgnoreCase) == true;
}
