/*
 * A fixed catalog of expense purposes, each pairing a code and a display label with a broader
 * report category that several codes may share. Every lookup scans the list in order and compares
 * case-insensitively. Because of that scan, catalog order decides which entry a reverse lookup
 * returns and the order of the category list.
 */
namespace POS.Shared.Constants;

/// <summary>
/// Code is the lookup key; ReportCategory groups purposes for reporting and is not unique.
/// </summary>
public sealed record ExpensePurposeOption(string Code, string Label, string ReportCategory);

public static class ExpensePurposeCatalog
{
    /// <summary>
    /// Keep this order deliberate: both FindByReportCategory and ReportCategories follow it.
    /// </summary>
    public static readonly IReadOnlyList<ExpensePurposeOption> All =
    [
        new("OPERATING_EXPENSE", "General operating expense", "Other"),
        new("TEA_SNACKS", "Tea, snacks & staff refreshments", "Staff Meal"),
        new("STAFF_WELFARE", "Staff welfare", "Staff Meal"),
        new("TRAVEL_CONVEYANCE", "Travel & local conveyance", "Transport"),
        new("FUEL", "Fuel expense", "Transport"),
        new("RENT", "Rent", "Rent"),
        new("UTILITIES", "Electricity, water & utilities", "Utilities"),
        new("INTERNET_PHONE", "Internet & telephone", "Internet"),
        new("SOFTWARE_SUBSCRIPTION", "Software & subscriptions", "Other"),
        new("REPAIR_MAINTENANCE", "Repairs & maintenance", "Maintenance"),
        new("STATIONERY_PRINTING", "Stationery & printing", "Other"),
        new("HOUSEKEEPING", "Housekeeping & cleaning", "Cleaning"),
        new("PACKAGING", "Packing material", "Packaging"),
        new("COURIER_DELIVERY", "Courier & delivery", "Delivery Commission"),
        new("MARKETING_ADVERTISING", "Marketing & advertising", "Marketing"),
        new("PROFESSIONAL_FEES", "Professional / consultancy fees", "Other"),
        new("BANK_CHARGES", "Bank & payment gateway charges", "Bank Charges"),
        new("LICENSE_RENEWAL", "Licences & renewals", "Other"),
        new("INSURANCE", "Business insurance", "Other"),
        new("COMMISSION", "Sales commission", "Commission"),
        new("MARKETPLACE_COMMISSION", "Marketplace commission", "Marketplace Commission"),
        new("WASTAGE", "Wastage / spoilage", "Wastage"),
        new("OTHER_EXPENSE", "Other expense", "Other")
    ];

    /// <summary>
    /// Returns null when no code matches; "rent" finds the RENT entry because case is ignored.
    /// </summary>
    public static ExpensePurposeOption? FindByCode(string code) =>
        All.FirstOrDefault(x => x.Code.Equals(code, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Reverse lookup: returns the first purpose in catalog order that maps to the given report category.
    /// </summary>
    public static ExpensePurposeOption? FindByReportCategory(string category) =>
        All.FirstOrDefault(x => x.ReportCategory.Equals(category, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Distinct ReportCategory values in catalog order.
    /// </summary>
    public static IReadOnlyList<string> ReportCategories { get; } =
        All.Select(x => x.ReportCategory)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();
}
