/*
 * Defines the data-transfer shapes used for outlet sync, settings and reporting, plus a reflection
 * helper that snapshots entities. The parked-bill and table-order snapshots build themselves
 * through static Capture methods. These pass the entity and each of its items through
 * OutletSnapshotScalars.Copy, so only scalar columns are carried and related objects and
 * collections are left behind. Capture does not fill fields such as CustomerSyncId and the catalog
 * references, so they stay at their defaults. The other classes are plain property bags whose
 * initializers give new instances their starting values.
 */
using POS.Shared.Entities;
using POS.Shared.Enums;
using System.Reflection;

namespace POS.Shared.Dtos;

/// <summary>
/// Positional record, so two rows holding the same four strings compare equal and print their
/// values.
/// </summary>
public sealed record OutletTableCoverageDto(
    string Table,
    string Ownership,
    string Capture,
    string Download);

/// <summary>
/// Holds the reflection copy used by the snapshot Capture methods below.
/// </summary>
public static class OutletSnapshotScalars
{
    /// <summary>
    /// Builds a new T through its parameterless constructor, then walks every public instance
    /// property of T and copies only scalar ones. For example, an entity with an int Id, a string
    /// Name, a Guid? token and a List of items gets the first three copied and the list left as the
    /// new instance's own initial value.
    /// </summary>
    public static T Copy<T>(T source) where T : class, new()
    {
        var copy = new T();
        foreach (var property in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            // Unwraps Nullable<T> so a Guid? or decimal? property is judged by its underlying type
            // and counts as scalar.
            var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            // Skips properties that lack a getter or a setter, and any reference type other than
            // string, which drops navigation entities and collections; enums are value types and
            // are kept.
            if (!property.CanRead || !property.CanWrite || !(propertyType.IsValueType || propertyType == typeof(string))) continue;
            // Value types are stored as fresh copies; strings are shared by reference, which is
            // harmless because they are immutable.
            property.SetValue(copy, property.GetValue(source));
        }
        return copy;
    }
}

/// <summary>
/// Snapshot of a parked bill and its lines with related objects stripped.
/// </summary>
public sealed class OutletParkedBillSnapshotDto
{
    /// <summary>
    /// Capture does not set this, so it stays null unless assigned afterwards.
    /// </summary>
    public Guid? CustomerSyncId { get; set; }
    public ParkedBill Bill { get; set; } = new();
    public List<ParkedBillItem> Items { get; set; } = [];

    /// <summary>
    /// Each item goes through Copy with its own item type inferred from the method group, so its
    /// links back to the bill are not carried. Later edits to the entity's scalar fields do not
    /// show up in the snapshot, because the values were copied at capture time.
    /// </summary>
    public static OutletParkedBillSnapshotDto Capture(ParkedBill bill) => new()
    {
        Bill = OutletSnapshotScalars.Copy(bill),
        Items = bill.Items.Select(OutletSnapshotScalars.Copy).ToList()
    };
}

/// <summary>
/// Snapshot of a table order plus the table's outlet and status at capture time.
/// </summary>
public sealed class OutletTableOrderSnapshotDto
{
    /// <summary>
    /// Capture leaves this at 0 and CatalogReferences empty; they are only filled by whatever code
    /// sets them after capture.
    /// </summary>
    public int CatalogReferenceVersion { get; set; }
    public Guid? CustomerSyncId { get; set; }
    public int OutletId { get; set; }
    public DiningTableStatus TableStatus { get; set; }
    public List<OutletCatalogReference> CatalogReferences { get; set; } = [];
    public TableOrder Order { get; set; } = new();
    public List<TableOrderItem> Items { get; set; } = [];

    /// <summary>
    /// When the order's DiningTable is null, OutletId falls back to 0 and the status to Blank
    /// instead of throwing.
    /// </summary>
    public static OutletTableOrderSnapshotDto Capture(TableOrder order) => new()
    {
        OutletId = order.DiningTable?.OutletId ?? 0,
        TableStatus = order.DiningTable?.Status ?? DiningTableStatus.Blank,
        Order = OutletSnapshotScalars.Copy(order),
        Items = order.Items.Select(OutletSnapshotScalars.Copy).ToList()
    };
}

/// <summary>
/// Not built by a Capture method; it places the whole Payment entity alongside the outlet and the
/// invoice's public token and number.
/// </summary>
public sealed class OutletPaymentSnapshotDto
{
    public int OutletId { get; set; }
    public Guid InvoicePublicToken { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;
    public Payment Payment { get; set; } = new();
}

/// <summary>
/// Every list starts empty, so a new instance never has null collections.
/// </summary>
public sealed class OutletInvoiceSnapshotDto
{
    public Guid? CustomerSyncId { get; set; }
    public Invoice Invoice { get; set; } = new();
    public string ShiftNumber { get; set; } = string.Empty;
    public List<InvoiceItem> Items { get; set; } = [];
    public List<Payment> Payments { get; set; } = [];
    public List<StockMovement> StockMovements { get; set; } = [];
    public List<OutletRetailAllocationDto> Allocations { get; set; } = [];
}

public sealed class OutletRetailAllocationDto
{
    /// <summary>
    /// Identifies the invoice line this allocation belongs to.
    /// </summary>
    public int InvoiceItemId { get; set; }
    /// <summary>
    /// Kept as free text; a new instance starts with an empty type.
    /// </summary>
    public string AllocationType { get; set; } = string.Empty;
    public string? SerialNumber { get; set; }
    public string? BatchNumber { get; set; }
    public int Quantity { get; set; }
    public int? OriginalAllocationOrdinal { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? WarrantyStartsAt { get; set; }
    public DateTime? WarrantyEndsAt { get; set; }
}

/// <summary>
/// New instances start with a 30-minute shift grace, sales not blocked after the grace, and
/// overnight shifts, manual opening and manager close of other users' shifts all allowed.
/// </summary>
public class OutletDto
{
    public int Id { get; set; }
    public int? ClientTenantId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string CaptainSyncCode { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string ShiftStartTime { get; set; } = string.Empty;
    public string ShiftEndTime { get; set; } = string.Empty;
    public int ShiftGraceMinutes { get; set; } = 30;
    public bool BlockSalesAfterShiftGrace { get; set; }
    /// <summary>
    /// The default uses an IANA-style zone identifier, matching the default country.
    /// </summary>
    public string TimeZoneId { get; set; } = "Asia/Kolkata";
    public bool AllowOvernightShift { get; set; } = true;
    public bool AllowManualShiftOpen { get; set; } = true;
    public bool AllowManagerCloseOtherUsersShift { get; set; } = true;
    public bool IsActive { get; set; }
    public int TableCount { get; set; }
    public int MenuCount { get; set; }
    public int ActiveMenuCount { get; set; }
    public int LiveMenuCount { get; set; }
    public decimal DefaultCashFloat { get; set; }
    /// <summary>
    /// These list-like values are carried as single strings, not as collections.
    /// </summary>
    public string ServiceModesCsv { get; set; } = string.Empty;
    public string LiveServiceModesCsv { get; set; } = string.Empty;
    public string MenuPreviewCsv { get; set; } = string.Empty;
    public string LiveMenuPreviewCsv { get; set; } = string.Empty;
    public int LiveConflictCount { get; set; }
    public string LiveConflictModesCsv { get; set; } = string.Empty;
}

public class OwnerDashboardDto
{
    public decimal TotalSales { get; set; }
    public decimal DineInSales { get; set; }
    public decimal DeliverySales { get; set; }
    public decimal TakeAwaySales { get; set; }
    public int TotalOrders { get; set; }
    public int DineInOrders { get; set; }
    public int DeliveryOrders { get; set; }
    public int TakeAwayOrders { get; set; }
    public int ActiveOutlets { get; set; }
    public int ActiveTables { get; set; }
    public int RunningTables { get; set; }
    public decimal Taxes { get; set; }
    public decimal Discounts { get; set; }
    /// <summary>
    /// Starts as an empty list so callers can add trend points without a null check.
    /// </summary>
    public List<OwnerDashboardTrendDto> Trends { get; set; } = new();
}

public class OwnerDashboardTrendDto
{
    public DateTime Date { get; set; }
    public string Label { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    public int Bills { get; set; }
    public decimal AverageBasket { get; set; }
}

public class MenuAssignmentsDto
{
    public List<MenuCategoryAssignmentDto> Categories { get; set; } = new();
    public List<MenuProductAssignmentDto> Products { get; set; } = new();
}

public class CurrencySettingsUpsertDto
{
    public string CurrencyCode { get; set; } = "INR";
}

/// <summary>
/// Defaults require a customer mobile and approval but no reason, with a maximum credit of 0.
/// </summary>
public class CreditPolicySettingsDto
{
    public bool RequireReason { get; set; }
    public bool RequireCustomerMobile { get; set; } = true;
    public bool RequireApproval { get; set; } = true;
    public decimal MaxCreditAmount { get; set; }
}

/// <summary>
/// Read shape of a coupon. It carries both a single OutletId and an OutletIds list with its CSV
/// form, plus display names and counters that the upsert shape omits.
/// </summary>
public class DiscountCouponDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string OutletIdsCsv { get; set; } = string.Empty;
    public string OutletName { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DiscountType { get; set; } = "Amount";
    public decimal Value { get; set; }
    public decimal? MaximumDiscount { get; set; }
    public decimal MinimumSubtotal { get; set; }
    public int? MaxRedemptions { get; set; }
    public int RedeemedCount { get; set; }
    public int? MaxRedemptionsPerCustomer { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string CustomerPhone { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public int? ProductId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public bool FirstOrderOnly { get; set; }
    public bool SingleUsePerCustomer { get; set; }
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
    public decimal? ApprovalThresholdAmount { get; set; }
    public decimal? ApprovalThresholdPercent { get; set; }
    /// <summary>
    /// Set to the current UTC time when the instance is constructed, not when it is saved.
    /// </summary>
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Like QuotedDiscount, this is output only and is absent from DiscountCouponUpsertDto.
    /// </summary>
    public bool IsCurrentlyRedeemable { get; set; }
    public decimal QuotedDiscount { get; set; }
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Write shape of a coupon, without the names, RedeemedCount, quote and redeemability fields of
/// DiscountCouponDto.
/// </summary>
public class DiscountCouponUpsertDto
{
    public int Id { get; set; }
    public int? OutletId { get; set; }
    public List<int> OutletIds { get; set; } = new();
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DiscountType { get; set; } = "Amount";
    public decimal Value { get; set; }
    public decimal? MaximumDiscount { get; set; }
    public decimal MinimumSubtotal { get; set; }
    public int? MaxRedemptions { get; set; }
    public int? MaxRedemptionsPerCustomer { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;
    public int? CategoryId { get; set; }
    public int? ProductId { get; set; }
    public bool FirstOrderOnly { get; set; }
    public bool SingleUsePerCustomer { get; set; }
    public string ActiveDaysCsv { get; set; } = string.Empty;
    public string ActiveStartTime { get; set; } = string.Empty;
    public string ActiveEndTime { get; set; } = string.Empty;
    public decimal? ApprovalThresholdAmount { get; set; }
    public decimal? ApprovalThresholdPercent { get; set; }
    public DateTime StartsAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Request for a coupon quote, giving both the basket SubTotal and per-line subtotals with product
/// and category ids.
/// </summary>
public class CouponRedemptionQuoteDto
{
    public string Code { get; set; } = string.Empty;
    public int OutletId { get; set; }
    public int? CustomerId { get; set; }
    public string CustomerPhone { get; set; } = string.Empty;
    public decimal SubTotal { get; set; }
    public List<CouponRedemptionItemDto> Items { get; set; } = new();
}

public class CouponRedemptionItemDto
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
    public decimal LineSubTotal { get; set; }
}

public class InvoiceSeriesSettingsDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string OutletCode { get; set; } = string.Empty;
    public string InvoicePrefix { get; set; } = "INV";
    public string InvoiceDateToken { get; set; } = string.Empty;
    /// <summary>
    /// Held as a long, like NextKotNumber, so counters can exceed the int range.
    /// </summary>
    public long NextInvoiceNumber { get; set; } = 1;
    public int InvoicePadding { get; set; } = 6;
    public string KotPrefix { get; set; } = "KOT";
    public string KotDateToken { get; set; } = string.Empty;
    public long NextKotNumber { get; set; } = 1;
    public int KotPadding { get; set; } = 4;
    public string ResetFrequency { get; set; } = "Never";
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// The default preview matches the default prefix, next number 1 and padding 6, and KotPreview
    /// matches "KOT", 1 and padding 4.
    /// </summary>
    public string InvoicePreview { get; set; } = "INV-000001";
    public string KotPreview { get; set; } = "KOT-0001";
}

public class InvoiceSeriesSettingsUpsertDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string InvoicePrefix { get; set; } = "INV";
    public string InvoiceDateToken { get; set; } = string.Empty;
    public long NextInvoiceNumber { get; set; } = 1;
    public int InvoicePadding { get; set; } = 6;
    public string KotPrefix { get; set; } = "KOT";
    public string KotDateToken { get; set; } = string.Empty;
    public long NextKotNumber { get; set; } = 1;
    public int KotPadding { get; set; } = 4;
    public string ResetFrequency { get; set; } = "Never";
    public bool IsActive { get; set; } = true;
}

public class SeriesTokenDto
{
    public string Token { get; set; } = string.Empty;
}

public class TaxRuleDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal GstPercent { get; set; }
    public string GstType { get; set; } = "CGST + SGST";
    public decimal CessPercent { get; set; }
    /// <summary>
    /// Version starts at 1 and is absent from TaxRuleUpsertDto, so clients cannot set it through
    /// that shape.
    /// </summary>
    public int Version { get; set; } = 1;
    /// <summary>
    /// Set to the local date at construction, while coupon StartsAt defaults to the UTC time.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; } = DateTime.Today;
    public DateTime? EffectiveTo { get; set; }
    public string ChangeReason { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
    public int ProductCount { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class TaxRuleUpsertDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal GstPercent { get; set; }
    public string GstType { get; set; } = "CGST + SGST";
    public decimal CessPercent { get; set; }
    public DateTime? EffectiveFrom { get; set; } = DateTime.Today;
    public DateTime? EffectiveTo { get; set; }
    public string ChangeReason { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public bool IsActive { get; set; } = true;
}
