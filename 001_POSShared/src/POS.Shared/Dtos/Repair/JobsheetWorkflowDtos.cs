/*
 * Defines the repair workflow view and its commands. JobsheetWorkflowDto bundles a jobsheet with
 * its status history, repair items and optional delivery. From these it derives the parts total,
 * the amount still due after the advance and verified gateway payments, and the balance left after
 * collected payments. The status, repair-item, finalize and delivery requests implement
 * IJobsheetCommand, each with a per-instance OperationId.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Shared.Dtos;

public class JobsheetWorkflowDto
{
    public JobsheetDto Jobsheet { get; set; } = new();
    public List<JobsheetStatusHistoryDto> History { get; set; } = new();
    public List<JobsheetRepairItemDto> RepairItems { get; set; } = new();
    public JobsheetDeliveryDto? Delivery { get; set; }
    /// <summary>
    /// Sums LineTotal over RepairItems; an empty list gives 0.
    /// </summary>
    public decimal PartsTotal => RepairItems.Sum(x => x.LineTotal);
    public decimal VerifiedGatewayPayments { get; set; }
    public decimal OutstandingPaymentsCollected { get; set; }
    /// <summary>
    /// Floors at zero. Parts 1000, advance 300 and gateway 200 give 500; with an advance of 1200
    /// the raw -500 becomes 0.
    /// </summary>
    public decimal TotalDue => Math.Max(0m,
        PartsTotal - Jobsheet.AdvanceAmount - VerifiedGatewayPayments);
    /// <summary>
    /// Nonzero only when a delivery exists and is marked outstanding. A balance of 500 with 200
    /// collected gives 300, and collections above the balance floor it at 0.
    /// </summary>
    public decimal OutstandingBalance => Delivery?.IsOutstanding == true
        ? Math.Max(0m, Delivery.BalanceAmount - OutstandingPaymentsCollected)
        : 0m;
    public bool IsPaymentDue => Delivery?.IsOutstanding == true &&
        OutstandingBalance > 0.01m;
    /// <summary>
    /// True when a delivery exists and nothing is due, including a delivery that is not
    /// outstanding. It is false whenever Delivery is null.
    /// </summary>
    public bool IsPaymentSettled => Delivery is not null && !IsPaymentDue;
}

public class JobsheetStatusUpdateDto : IJobsheetCommand
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public string Status { get; set; } = "Received";
    public string Comment { get; set; } = "";
    public string ObservedFaults { get; set; } = "";
    public DateTime? ExpectedDeliveryAt { get; set; }
}

public class JobsheetRepairItemAddDto : IJobsheetCommand
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public int ProductId { get; set; }
    public int? ProductVariantId { get; set; }
    public int Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
}

public class JobsheetRepairFinalizeDto : IJobsheetCommand
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    /// <summary>
    /// Defaults the target status to "Ready for Delivery" and carries the parts as repair-item add
    /// requests.
    /// </summary>
    public string Status { get; set; } = "Ready for Delivery";
    public string Comment { get; set; } = "";
    public List<JobsheetRepairItemAddDto> Items { get; set; } = new();
}

public class JobsheetDeliveryDto
{
    public int Id { get; set; }
    public int JobsheetId { get; set; }
    public decimal RepairAmount { get; set; }
    public decimal PartsAmount { get; set; }
    public decimal AdvanceAdjusted { get; set; }
    public decimal CashAmount { get; set; }
    public decimal OnlineAmount { get; set; }
    public decimal ReturnAmount { get; set; }
    public decimal BargainAmount { get; set; }
    public decimal BalanceAmount { get; set; }
    public bool IsOutstanding { get; set; }
    public string Comment { get; set; } = "";
    public DateTime DeliveredAt { get; set; }
    public string DeliveredBy { get; set; } = "";
}

public class JobsheetDeliveryRequestDto : IJobsheetCommand
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public decimal CashAmount { get; set; }
    public decimal OnlineAmount { get; set; }
    public decimal ReturnAmount { get; set; }
    public decimal BargainAmount { get; set; }
    public bool IsOutstanding { get; set; }
    public bool IsBargain { get; set; }
    public string Comment { get; set; } = "";
}

public class JobsheetReceivablePaymentDto
{
    public int JobsheetId { get; set; }
    public Guid OperationId { get; set; } = Guid.NewGuid();
    public decimal Amount { get; set; }
    public string Method { get; set; } = "Cash";
    public string ReferenceNumber { get; set; } = "";
}
