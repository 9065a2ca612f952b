/*
 * Describes invoice data for billing and reporting. The list type is a flat invoice summary with a
 * customer snapshot, GST document fields and money totals, and the detail type adds items and
 * payments. Create and collect commands carry a per-instance CommandId and inclusive
 * DataAnnotations bounds that apply when validated. The sales report is a summary plus breakdown
 * lists. BalanceDue is the only computed member; every other amount, count and status is stored as
 * given, so whoever fills these objects must keep totals and lines consistent.
 */
using POS.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

/// <summary>
/// The three amounts are stored independently, and nothing here checks that they add up to an
/// invoice total. RemainderDisposition is free text that defaults to "Outstanding".
/// </summary>
public class BillingSettlementChoice
{
    public decimal AmountPaid { get; set; }

    public decimal BargainAmount { get; set; }

    public decimal OutstandingAmount { get; set; }

    public string RemainderDisposition { get; set; } = "Outstanding";
}

public class InvoiceListDto
{
    public int Id { get; set; }

    public int? OutletId { get; set; }

    public int? AssignedStaffUserId { get; set; }

    public string InvoiceNumber { get; set; } = string.Empty;

    public string OutletName { get; set; } = string.Empty;

    public string? AssignedStaffName { get; set; }

    public DateTime InvoiceDate { get; set; }

    /// <summary>
    /// Text defaults such as "Walk-in Customer", "Counter Sale" and "Counter Desk" apply to any new
    /// instance whose fields are not set.
    /// </summary>
    public string CustomerName { get; set; } = "Walk-in Customer";

    public string CustomerPhoneNumber { get; set; } = string.Empty;

    public string CustomerAlternatePhoneNumber { get; set; } = string.Empty;

    public string CustomerEmail { get; set; } = string.Empty;

    public string CustomerCode { get; set; } = string.Empty;

    public string CustomerType { get; set; } = string.Empty;

    public string CustomerContactPerson { get; set; } = string.Empty;

    public string CustomerAddress { get; set; } = string.Empty;

    public string CustomerBillingAddressLine2 { get; set; } = string.Empty;

    public string CustomerBillingCity { get; set; } = string.Empty;

    public string CustomerBillingState { get; set; } = string.Empty;

    public string CustomerBillingPostalCode { get; set; } = string.Empty;

    public string CustomerBillingCountry { get; set; } = string.Empty;

    public string CustomerShippingAddress { get; set; } = string.Empty;

    public string CustomerShippingCity { get; set; } = string.Empty;

    public string CustomerShippingState { get; set; } = string.Empty;

    public string CustomerShippingPostalCode { get; set; } = string.Empty;

    public string CustomerVehicleNumber { get; set; } = string.Empty;

    public string ServiceMode { get; set; } = "Counter Sale";

    public string AssignedTo { get; set; } = "Counter Desk";

    public string AssignedRole { get; set; } = "Counter Desk";

    public string CustomerGstin { get; set; } = string.Empty;

    public string CustomerLegalName { get; set; } = string.Empty;

    public string PlaceOfSupply { get; set; } = string.Empty;

    public string SupplierStateCode { get; set; } = string.Empty;

    public string PlaceOfSupplyStateCode { get; set; } = string.Empty;

    /// <summary>
    /// Plain strings defaulting to "B2C" and "Intra-State", so any other text is accepted as well.
    /// </summary>
    public string GstDocumentType { get; set; } = "B2C";

    public string GstSupplyType { get; set; } = "Intra-State";

    public string Irn { get; set; } = string.Empty;

    public int GstSchemaVersion { get; set; }

    public DateTime? GstAcknowledgementDate { get; set; }

    public string GstAcknowledgementNumber { get; set; } = string.Empty;

    public string SignedQrPayload { get; set; } = string.Empty;

    public string EWayBillNumber { get; set; } = string.Empty;

    public DateTime? EWayBillValidUntil { get; set; }

    public string TransporterId { get; set; } = string.Empty;

    public string GstCancellationStatus { get; set; } = string.Empty;

    public string GstCancellationReason { get; set; } = string.Empty;

    public decimal SubTotal { get; set; }

    public decimal Discount { get; set; }

    /// <summary>
    /// BargainDiscount is separate from Discount. The CGST, SGST, UTGST, IGST and cess amounts
    /// below are stored next to Tax, not derived from it.
    /// </summary>
    public decimal BargainDiscount { get; set; }

    public decimal Tax { get; set; }

    public decimal CgstAmount { get; set; }

    public decimal SgstAmount { get; set; }

    public decimal UtgstAmount { get; set; }

    public decimal IgstAmount { get; set; }

    public decimal CessAmount { get; set; }

    public decimal GrandTotal { get; set; }

    public decimal PaidAmount { get; set; }

    /// <summary>
    /// Recomputed from the two stored fields on every read and clamped at zero. GrandTotal 500 with
    /// PaidAmount 200 gives 300, and with PaidAmount 650 gives 0 rather than -150. It has no
    /// setter.
    /// </summary>
    public decimal BalanceDue => Math.Max(0m, GrandTotal - PaidAmount);

    public PaymentStatus PaymentStatus { get; set; }

    public string? CouponCode { get; set; }

    public string? CouponName { get; set; }

    /// <summary>
    /// The return flag, the original invoice reference and the refund fields are independent
    /// properties, and no rule here ties them together.
    /// </summary>
    public bool IsSalesReturn { get; set; }

    public int? OriginalInvoiceId { get; set; }

    public string? OriginalInvoiceNumber { get; set; }

    public PaymentMethod? RefundMethod { get; set; }

    public decimal RefundAmount { get; set; }

    public string? RefundReferenceNumber { get; set; }

    public string RefundStatus { get; set; } = string.Empty;

    public int ItemCount { get; set; }
}

/// <summary>
/// Inherits every summary field, including the computed BalanceDue.
/// </summary>
public class InvoiceDetailDto : InvoiceListDto
{
    public List<InvoiceItemDto> Items { get; set; } = [];

    public List<PaymentDto> Payments { get; set; } = [];
}

public class PaymentDto
{
    public int Id { get; set; }

    public DateTime PaymentDate { get; set; }

    public decimal Amount { get; set; }

    public PaymentMethod Method { get; set; }

    public string? ReferenceNumber { get; set; }
}

public class CreateInvoiceDto
{
    public int? OutletId { get; set; }

    public int? CustomerId { get; set; }

    /// <summary>
    /// A fresh Guid for each instance, so a resent command keeps its id only when the same value is
    /// sent again.
    /// </summary>
    public Guid CommandId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Captured in UTC when the object is constructed, so it keeps that moment unless it is
    /// overwritten.
    /// </summary>
    public DateTime InvoiceDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Inclusive bounds: 0 and 999999 pass, while any negative value or 999999.01 fails.
    /// </summary>
    [Range(0, 999999)]
    public decimal Discount { get; set; }

    [Range(0, 999999)]
    public decimal BargainDiscount { get; set; }

    [Range(0, 999999)]
    public decimal Tax { get; set; }

    [Range(0, 999999)]
    public decimal AmountPaid { get; set; }

    /// <summary>
    /// Both this single method with AmountPaid and the Payments list exist here, and this type does
    /// not say which one a consumer reads or whether they must agree.
    /// </summary>
    public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;

    public List<CreateInvoicePaymentDto> Payments { get; set; } = [];

    public string? CouponCode { get; set; }

    public string? CouponName { get; set; }

    public bool IsSalesReturn { get; set; }

    public int? OriginalInvoiceId { get; set; }

    public PaymentMethod? RefundMethod { get; set; }

    /// <summary>
    /// Has no range attribute, unlike the other amounts, so any decimal passes validation.
    /// </summary>
    public decimal RefundAmount { get; set; }

    public string? RefundReferenceNumber { get; set; }

    public string ServiceMode { get; set; } = "Counter Sale";

    public string AssignedTo { get; set; } = "Counter Desk";

    public string AssignedRole { get; set; } = "Counter Desk";

    public int? AssignedStaffUserId { get; set; }

    public string? AssignedStaffName { get; set; }

    public List<CreateInvoiceItemDto> Items { get; set; } = [];
}

public class CreateInvoicePaymentDto
{
    /// <summary>
    /// 0 fails and 0.01 passes, so each split payment needs a positive amount.
    /// </summary>
    [Range(0.01, 999999)]
    public decimal Amount { get; set; }

    public PaymentMethod Method { get; set; } = PaymentMethod.Cash;

    public string? ReferenceNumber { get; set; }
}

public class CollectInvoicePaymentDto
{
    /// <summary>
    /// A new Guid for each instance, like CreateInvoiceDto.CommandId.
    /// </summary>
    public Guid CommandId { get; set; } = Guid.NewGuid();

    [Range(0.01, 999999)]
    public decimal Amount { get; set; }

    public PaymentMethod Method { get; set; } = PaymentMethod.Cash;

    public string? ReferenceNumber { get; set; }
}

public class CreateInvoiceItemDto
{
    [Range(1, int.MaxValue)]
    public int ProductId { get; set; }

    public int? ProductVariantId { get; set; }

    [Range(1, int.MaxValue)]
    public int Quantity { get; set; }

    /// <summary>
    /// UnitPrice must be at least 0.01, while a line Discount of 0 is allowed.
    /// </summary>
    [Range(0.01, 999999)]
    public decimal UnitPrice { get; set; }

    [Range(0, 999999)]
    public decimal Discount { get; set; }

    /// <summary>
    /// The snapshots default to empty and have no attributes, so a line can be sent without them.
    /// </summary>
    public string ProductNameSnapshot { get; set; } = string.Empty;

    public string VariantNameSnapshot { get; set; } = string.Empty;

    public string ReceiptItemNameSnapshot { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list, and nothing here ties its count to Quantity.
    /// </summary>
    public List<string> SerialNumbers { get; set; } = [];
}

/// <summary>
/// Summary and every list are initialised, so a new report holds empty collections rather than
/// nulls.
/// </summary>
public class SalesReportDto
{
    public DateTime FromDate { get; set; }

    public DateTime ToDate { get; set; }

    /// <summary>
    /// A free-text label defaulting to "Today". FromDate and ToDate hold the range and are not
    /// derived from this label.
    /// </summary>
    public string Period { get; set; } = "Today";

    public string RangeLabel { get; set; } = string.Empty;

    public SalesReportSummaryDto Summary { get; set; } = new();

    public List<SalesPaymentBreakdownDto> Payments { get; set; } = [];

    public List<SalesTaxBreakdownDto> Taxes { get; set; } = [];

    public List<TopSellingItemDto> TopItems { get; set; } = [];

    public List<SalesCouponBreakdownDto> Coupons { get; set; } = [];

    public List<SalesDailyTrendDto> DailyTrend { get; set; } = [];

    public List<DailyOutletReconciliationDto> DailyReconciliation { get; set; } = [];

    public List<EmployeeCommissionSummaryDto> EmployeeCommissions { get; set; } = [];
}

public class EmployeeCommissionSummaryDto
{
    public int? StaffUserId { get; set; }

    public string EmployeeName { get; set; } = string.Empty;

    public string EmployeeRole { get; set; } = string.Empty;

    public int InvoiceCount { get; set; }

    public int UnitsSold { get; set; }

    public decimal EligibleSales { get; set; }

    /// <summary>
    /// The gross, reversal and net amounts are separate stored values, and this type computes none
    /// of them.
    /// </summary>
    public decimal GrossCommission { get; set; }

    public decimal ReturnReversal { get; set; }

    public decimal NetCommission { get; set; }
}

public class SalesPaymentBreakdownDto
{
    /// <summary>
    /// Nullable while MethodName is always a string, so a row can carry a name without an enum
    /// value.
    /// </summary>
    public PaymentMethod? Method { get; set; }

    public string MethodName { get; set; } = string.Empty;

    public int Transactions { get; set; }

    public decimal Amount { get; set; }

    /// <summary>
    /// Stored as given, and this type does not fix whether it is a fraction or a 0–100 value.
    /// </summary>
    public decimal Percentage { get; set; }
}

public class SalesTaxBreakdownDto
{
    public string GstType { get; set; } = string.Empty;

    public decimal TaxRate { get; set; }

    public decimal TaxableAmount { get; set; }

    /// <summary>
    /// TaxAmount, the component amounts and LineCount are stored per GST type and rate, with no
    /// relation between them enforced here.
    /// </summary>
    public decimal TaxAmount { get; set; }

    public decimal CgstAmount { get; set; }

    public decimal SgstAmount { get; set; }

    public decimal UtgstAmount { get; set; }

    public decimal IgstAmount { get; set; }

    public decimal CessAmount { get; set; }

    public int LineCount { get; set; }
}
