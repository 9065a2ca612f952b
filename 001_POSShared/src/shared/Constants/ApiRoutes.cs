/*
 * One place for the relative path of each API area, so request URLs are built from the same
 * strings everywhere.
 */
namespace POS.Shared.Constants;

public static class ApiRoutes
{
    /// <summary>
    /// These paths have no leading slash, so they resolve under an HttpClient BaseAddress ending in
    /// a slash: a base path of /app/ plus api/dashboard gives /app/api/dashboard, while a leading
    /// slash would drop /app.
    /// </summary>
    public const string Dashboard = "api/dashboard";
    public const string Categories = "api/categories";
    public const string Customers = "api/customers";
    public const string Products = "api/products";
    public const string Invoices = "api/invoices";
    public const string ParkedBills = "api/parked-bills";
    public const string Shifts = "api/shifts";
    public const string Inventory = "api/inventory";
    public const string Grn = "api/grn";
    public const string PurchaseOrders = "api/purchase-orders";
    public const string TableOrders = "api/table-orders";
    public const string DigitalMenus = "api/digital-menus";
    public const string PrintJobs = "api/print-jobs";
    public const string OperatingExpenses = "api/operating-expenses";
    public const string Jobsheets = "api/jobsheets";
    public const string CustomOrders = "api/custom-orders";
    public const string FinancialAccounts = "api/financial-accounts";
    public const string PaymentProviders = "api/payment-providers";
    public const string OwnerAdmin = "api/owner-admin";
    public const string CaptainSync = "api/captain-sync";
    public const string SuperAdmin = "api/super-admin";
    public const string Auth = "api/auth";
    public const string Workspace = "api/workspace";
    public const string RetailInventory = "api/retail-inventory";
    /// <summary>
    /// Differs from OutletHubManagement only by the trailing s, so use the constant rather than
    /// typing the path.
    /// </summary>
    public const string OutletHub = "api/outlet-hub";
    public const string OutletSync = "api/outlet-sync";
    public const string OutletHubManagement = "api/outlet-hubs";
    public const string DeviceSessions = "api/device-sessions";
    public const string Subscriptions = "api/subscriptions";
    /// <summary>
    /// Not a route: this is the key for the named HttpClient, kept here so registration and lookup
    /// share one string.
    /// </summary>
    public const string HttpClientName = "POS.Api";
}
