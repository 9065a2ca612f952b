/*
 * Platform and dashboard shapes. DashboardSummaryDto carries today's sales total and invoice count
 * plus product and low-stock counts. PaymentOrderCreateDto names the outlet, the document being
 * paid by type, id and number, and the amount.
 */
namespace POS.Shared.Dtos;

public class DashboardSummaryDto
{
    public decimal TotalSalesToday { get; set; }
    public int InvoiceCountToday { get; set; }
    public int ProductCount { get; set; }
    public int LowStockCount { get; set; }
}

public class DemoRequestPageDto
{
}

public class DemoRequestActivityDto
{
}

public class DemoRequestUpdateDto
{
}

public class DemoDetailsEmailDto
{
}

public class DeviceSessionDto
{
}

public class DigitalMenuOrderRequestDto
{
}

public class PaymentProviderConnectionDto
{
}

public class PaymentProviderConnectionSaveDto
{
}

public class PaymentOrderCreateDto
{
    public int OutletId { get; set; }
    /// <summary>
    /// Text, so the kind of document being paid is matched by its spelling.
    /// </summary>
    public string DocumentType { get; set; } = string.Empty;
    public int DocumentId { get; set; }
    public string DocumentNumber { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public class PaymentManualConfirmationDto
{
}

public class CaptainSyncRequestDto
{
}

public class CaptainSyncResultDto
{
}
