/*
 * Sales-side shapes: invoice lines with a full GST split, table order, parked bill and parked bill
 * upsert items, menu assignment keys, a payment order's UPI link, and bill assignment and discount
 * selection. The three item types share identical fields and defaults. BillAssignmentDto is the
 * one type here with a method, a factory that turns a null role into an empty string.
 */
namespace POS.Shared.Dtos;

public class DailyOutletReconciliationDto
{
}

public class InvoiceItemDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string VariantName { get; set; } = string.Empty;
    public string ReceiptItemName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
    public string HsnCode { get; set; } = string.Empty;
    public string Uom { get; set; } = string.Empty;
    public string GstType { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Discount { get; set; }
    /// <summary>
    /// The taxable amount and the tax columns are stored, not computed. In one consistent line, 2
    /// units at 100.00 less a 20.00 discount are taxable at 180.00, and 18% tax adds 32.40 for a
    /// LineTotal of 212.40.
    /// </summary>
    public decimal TaxableAmount { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal LineTotal { get; set; }
    /// <summary>
    /// CGST, SGST, UTGST and IGST each have their own rate and amount pair. An intra-state 18%
    /// split into 9 and 9 on a taxable 180.00 gives 16.20 each for CGST and SGST, with IGST left at
    /// 0.
    /// </summary>
    public decimal CgstRate { get; set; }
    public decimal CgstAmount { get; set; }
    public decimal SgstRate { get; set; }
    public decimal SgstAmount { get; set; }
    public decimal UtgstRate { get; set; }
    public decimal UtgstAmount { get; set; }
    public decimal IgstRate { get; set; }
    public decimal IgstAmount { get; set; }
    public decimal CessRate { get; set; }
    public decimal CessAmount { get; set; }
}

public class SalesCouponBreakdownDto
{
}

public class SalesDailyTrendDto
{
}

public class SalesReportSummaryDto
{
}

public class TableOrderItemDto
{
    public int? SourceOrderId { get; set; }
    public string SourceToken { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int CategoryId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    /// <summary>
    /// Defaults to "Regular", so an item with no note still carries that text.
    /// </summary>
    public string Note { get; set; } = "Regular";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

/// <summary>
/// Same fields and defaults as TableOrderItemDto, kept as a separate type.
/// </summary>
public class ParkedBillItemDto
{
    public int? SourceOrderId { get; set; }
    public string SourceToken { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int CategoryId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    public string Note { get; set; } = "Regular";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

public class UpsertParkedBillItemDto
{
    public int? SourceOrderId { get; set; }
    public string SourceToken { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int CategoryId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public decimal TaxRate { get; set; }
    public string Note { get; set; } = "Regular";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

public class MenuCategoryAssignmentDto
{
    public int CategoryId { get; set; }
}

public class MenuProductAssignmentDto
{
    public int ProductId { get; set; }
}

public class DigitalMenuItemDto
{
}

public class PaymentOrderDto
{
    /// <summary>
    /// Nullable, so a payment order can exist without a UPI link.
    /// </summary>
    public string? UpiUri { get; set; }
}

public class WorkspaceReadinessItemDto
{
}

public class BillAssignmentDto
{
    public string AssignedTo { get; set; } = string.Empty;
    public string AssignedRole { get; set; } = string.Empty;
    public int? AssignedStaffUserId { get; set; }
    public string? AssignedStaffName { get; set; }

    /// <summary>
    /// Passes assignedTo and both staff fields through as given, but turns a null assignedRole into
    /// an empty string to match the property's non-null default. From("Counter") yields an empty
    /// role with a null staff id and a null staff name.
    /// </summary>
    public static BillAssignmentDto From(string assignedTo, string? assignedRole = null, int? assignedStaffUserId = null, string? assignedStaffName = null) => new()
    {
        AssignedTo = assignedTo,
        AssignedRole = assignedRole ?? string.Empty,
        AssignedStaffUserId = assignedStaffUserId,
        AssignedStaffName = assignedStaffName
    };
}

public class BillDiscountSelectionDto
{
    /// <summary>
    /// Mode is text, and Value is interpreted by it. In one reading, a percent mode with Value 10
    /// on a 500 bill fills DiscountAmount with 50.
    /// </summary>
    public string Mode { get; set; } = string.Empty;
    public decimal Value { get; set; }
    public decimal DiscountAmount { get; set; }
    public string CouponCode { get; set; } = string.Empty;
    public string CouponName { get; set; } = string.Empty;
}
