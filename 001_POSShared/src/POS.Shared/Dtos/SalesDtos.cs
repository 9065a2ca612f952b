namespace POS.Shared.Dtos;

public class DailyOutletReconciliationDto
{
}

public class InvoiceItemDto
{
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
}

public class ParkedBillItemDto
{
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
}

public class UpsertParkedBillItemDto
{
}

public class MenuCategoryAssignmentDto
{
}

public class MenuProductAssignmentDto
{
}

public class DigitalMenuItemDto
{
}

public class PaymentOrderDto
{
}

public class WorkspaceReadinessItemDto
{
}
