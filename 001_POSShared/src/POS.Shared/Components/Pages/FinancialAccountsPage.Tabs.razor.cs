/*
 * Static catalogues for a partial page component: the main tabs, the operation tools and the
 * report printouts. Each entry pairs a key with a label, and the first two also carry an icon name
 * and a short help line. Being static, they are shared by every page instance.
 */
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;

namespace POS.Shared.Components.Pages;

public partial class FinancialAccountsPage : ComponentBase
{
    /// <summary>
    /// Positional record, so two entries holding the same four strings compare equal.
    /// </summary>
    private record TabItem(string Key, string Label, string Icon, string Help);
    /// <summary>
    /// Same shape as TabItem but a distinct type, so a tool cannot be passed where a tab is
    /// expected.
    /// </summary>
    private record OperationTool(string Key, string Label, string Icon, string Help);

    /// <summary>
    /// Keys here are distinct, as in Tabs and ReportTabs; a repeated key would make entries
    /// indistinguishable by key.
    /// </summary>
    private static readonly OperationTool[] OperationTools =
    [
        new("money", "Money desk", "payments", "Receipts, expenses & payroll"),
        new("supplier", "Supplier payment", "local_shipping", "Settle verified dues"),
        new("opening", "Opening balance", "move_to_inbox", "Initial ledger setup"),
        new("bank-import", "Bank import", "upload_file", "Match statement rows")
    ];

    // Tab catalogue: (Key, Label, Icon, Help)
    private static readonly TabItem[] Tabs =
    [
        new("overview", "Overview", "space_dashboard", "Balances"),
        new("cashbook", "Cashbook", "menu_book", "Money movement"),
        new("banking", "Banking", "account_balance", "Routing & match"),
        new("operations", "Operations", "business_center", "Pay & import"),
        new("controls", "Planning", "tune", "Tax, budgets & schedules"),
        new("transfers", "Transfers", "swap_horiz", "Move funds"),
        new("journals", "Journals", "edit_note", "Adjustments"),
        new("periods", "Periods", "event_busy", "Month close"),
        new("reports", "Reports", "analytics", "Statements"),
        new("governance", "Governance", "verified_user", "Close & audit")
    ];

    // Report printout tabs.
    private static readonly (string Key, string Label)[] ReportTabs =
    [
        ("trial", "Ledger summary"),
        ("pl", "Profit & loss"),
        ("balance", "Balance sheet"),
        ("cashflow", "Cash flow"),
        ("receivable", "Borrow / outstanding"),
        ("payable", "Payables ageing"),
        ("jobs", "Jobsheet profitability")
    ];
}
