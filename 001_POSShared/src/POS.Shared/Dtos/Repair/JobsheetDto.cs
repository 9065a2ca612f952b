/*
 * Defines jobsheet data: the full view, a payment summary, upsert and sticker-unlock commands, a
 * paged list with status counts, and a fault-name request. Each command instance gets its own
 * OperationId when constructed, so resending the same object keeps the same id.
 */
using POS.Shared.Entities;
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class JobsheetDto
{
    public int Id { get; set; }
    public int OutletId { get; set; }
    public string OutletName { get; set; } = string.Empty;
    public string JobsheetNumber { get; set; } = string.Empty;
    public Guid PublicToken { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string DeviceType { get; set; } = "Mobile";
    public string Brand { get; set; } = string.Empty;
    public string ModelName { get; set; } = string.Empty;
    public string SerialOrImei { get; set; } = string.Empty;
    public string ReportedFault { get; set; } = string.Empty;
    public string OtherFault { get; set; } = string.Empty;
    public string Accessories { get; set; } = string.Empty;
    public decimal EstimatedAmount { get; set; }
    public decimal AdvanceAmount { get; set; }
    public string AdvancePaymentMethod { get; set; } = "Cash";
    public string Status { get; set; } = "Received";
    public string ReceivedBy { get; set; } = string.Empty;
    public string TechnicianNotes { get; set; } = string.Empty;
    public string DeviceUnlockType { get; set; } = string.Empty;
    public string DeviceUnlockValue { get; set; } = string.Empty;
    /// <summary>
    /// A separate stored flag, not computed from DeviceUnlockType or DeviceUnlockValue.
    /// </summary>
    public bool HasDeviceUnlock { get; set; }
    public DateTime ReceivedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public DateTime? ExpectedDeliveryAt { get; set; }
    public string StatusUrl { get; set; } = string.Empty;
    public string QrCodeDataUri { get; set; } = string.Empty;
    public decimal OutstandingBalance { get; set; }
    /// <summary>
    /// Compares against 0.01, so a balance of 0.01 or 0.005 is not due while 0.02 is.
    /// </summary>
    public bool IsPaymentDue => OutstandingBalance > 0.01m;
    /// <summary>
    /// Stored independently; it is not derived from OutstandingBalance the way IsPaymentDue is.
    /// </summary>
    public bool IsPaymentSettled { get; set; }
}

public class JobsheetPaymentSummaryDto
{
    public int JobsheetId { get; set; }
    public decimal OutstandingBalance { get; set; }
    public bool IsPaymentSettled { get; set; }
}

/// <summary>
/// Inherits every jobsheet field and adds the command's OperationId.
/// </summary>
public class JobsheetUpsertDto : JobsheetDto, IJobsheetCommand
{
    public Guid OperationId { get; set; } = Guid.NewGuid();
}

public class JobsheetStickerUnlockDto : IJobsheetCommand
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public string UnlockType { get; set; } = "Pattern";
    public string UnlockValue { get; set; } = string.Empty;
    public bool PrintRequested { get; set; }
}

public class JobsheetPageDto
{
    public List<JobsheetDto> Items { get; set; } = new();
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 4;
    public int TotalCount { get; set; }
    /// <summary>
    /// Rounds partial pages up, so 9 items at size 4 give 3 pages; a size of 0 or less yields 0
    /// instead of dividing.
    /// </summary>
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling((double)TotalCount / PageSize) : 0;
    /// <summary>
    /// Keys compare ignoring case, so "Received" and "received" share one entry.
    /// </summary>
    public Dictionary<string, int> StatusCounts { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public class RepairFaultDefinitionCreateDto
{
    public string Name { get; set; } = string.Empty;
}
