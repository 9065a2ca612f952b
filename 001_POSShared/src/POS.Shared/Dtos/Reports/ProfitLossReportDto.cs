/*
 * Shapes a profit-and-loss report. It carries the date range, period and label; a summary of
 * revenue, returns, discounts, costs, expenses, profits and margins; and per-line, per-category
 * and operating-expense breakdowns. It also defines a top-selling item row with sold, returned and
 * net quantities and sales amounts. Every value is a plain settable property with no computation
 * here, so the code that fills them decides how they relate.
 */
using POS.Shared.Entities;

namespace POS.Shared.Dtos;

public class TopSellingItemDto
{
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public string ProductName { get; set; } = string.Empty;
    public string? VariantName { get; set; }
    public string HsnCode { get; set; } = string.Empty;
    public int SoldQuantity { get; set; }
    public int ReturnedQuantity { get; set; }
    /// <summary>
    /// Stored separately; nothing here keeps it equal to SoldQuantity minus ReturnedQuantity.
    /// </summary>
    public int NetQuantity { get; set; }
    public decimal GrossSales { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal NetSales { get; set; }
}

public class ProfitLossReportDto
{
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    /// <summary>
    /// Defaults to "Month" until the producer sets another period.
    /// </summary>
    public string Period { get; set; } = "Month";
    public string RangeLabel { get; set; } = string.Empty;
    public ProfitLossSummaryDto Summary { get; set; } = new();
    public List<ProfitLossLineDto> Lines { get; set; } = new();
    public List<ProfitLossCategoryDto> Categories { get; set; } = new();
    public List<ProfitLossExpenseCategoryDto> OperatingExpenses { get; set; } = new();
}

public class ProfitLossSummaryDto
{
    public decimal GrossSales { get; set; }
    public decimal SalesReturns { get; set; }
    public decimal Discounts { get; set; }
    public decimal NetRevenue { get; set; }
    public decimal RepairRevenue { get; set; }
    public decimal TaxCollected { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    /// <summary>
    /// The margin percentages are stored as given and are not derived here from profit and revenue.
    /// </summary>
    public decimal GrossMarginPercent { get; set; }
    public decimal OperatingExpenses { get; set; }
    public decimal OperatingExpenseTax { get; set; }
    public decimal NetProfit { get; set; }
    public decimal NetMarginPercent { get; set; }
    public decimal RefundedAmount { get; set; }
    public int InvoiceCount { get; set; }
    public int ReturnCount { get; set; }
}

/// <summary>
/// One category's rollup of revenue, cost, profit and margin, each stored independently.
/// </summary>
public class ProfitLossCategoryDto
{
    public string CategoryName { get; set; } = string.Empty;
    public decimal NetRevenue { get; set; }
    public decimal CostOfGoodsSold { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal MarginPercent { get; set; }
}
