/*
 * A custom order aggregate mapped through Table attributes into the "outlet" schema. CustomOrder
 * holds the customer, cake specification, promise time, fulfilment and delivery details, money
 * totals and invoice link, and owns six child collections. Payments, production tasks and account
 * entries inherit from CustomOrderScopedChild, which gives each one a fresh Guid, the parent
 * order's id and back-reference, and its own tenant and outlet columns. CustomOrderCommand is a
 * standalone record keyed by order, holding a kind, a request hash and an applied time; payments
 * and account entries carry a CommandId of the same Guid type.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace POS.Shared.Entities;

[Table("CustomOrders", Schema = "outlet")]
public sealed class CustomOrder
{
    /// <summary>
    /// Id and CustomerToken each get their own Guid.NewGuid() call, so a new order carries two
    /// distinct random values.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    /// <summary>
    /// Nullable, so an order can exist without a source submission; its type matches
    /// CustomOrderPublicSubmission.Id.
    /// </summary>
    public Guid? SourceSubmissionId { get; set; }
    public Guid CustomerToken { get; set; } = Guid.NewGuid();
    public string OrderNumber { get; set; } = string.Empty;
    public string Source { get; set; } = "Counter";
    /// <summary>
    /// Status, Source, FulfilmentType and ProofStatus are free strings with defaults ("Draft",
    /// "Counter", "Pickup", "NotRequired"), so the type system accepts any value.
    /// </summary>
    public string Status { get; set; } = "Draft";
    public string CustomerName { get; set; } = string.Empty;
    public string Mobile { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string Occasion { get; set; } = string.Empty;
    public string DesignTitle { get; set; } = string.Empty;
    public string Flavour { get; set; } = string.Empty;
    public string Shape { get; set; } = string.Empty;
    public string Finish { get; set; } = string.Empty;
    public string ColourPalette { get; set; } = string.Empty;
    public decimal WeightKg { get; set; }
    public int Servings { get; set; }
    public string DietaryNotes { get; set; } = string.Empty;
    public string CakeMessage { get; set; } = string.Empty;
    public string InternalNotes { get; set; } = string.Empty;
    /// <summary>
    /// Non-nullable, so an order whose promise time is never set holds DateTime.MinValue.
    /// </summary>
    public DateTime PromiseAtUtc { get; set; }
    public string FulfilmentType { get; set; } = "Pickup";
    public string DeliveryRecipient { get; set; } = string.Empty;
    public string DeliveryMobile { get; set; } = string.Empty;
    public string DeliveryAddressLine1 { get; set; } = string.Empty;
    public string DeliveryAddressLine2 { get; set; } = string.Empty;
    public string DeliveryLandmark { get; set; } = string.Empty;
    public string DeliveryCity { get; set; } = string.Empty;
    public string DeliveryState { get; set; } = string.Empty;
    public string DeliveryPostalCode { get; set; } = string.Empty;
    public string DeliveryWindow { get; set; } = string.Empty;
    public string DeliveryInstructions { get; set; } = string.Empty;
    public string DeliveryPartner { get; set; } = string.Empty;
    public string DeliveryTrackingReference { get; set; } = string.Empty;
    public decimal DeliveryDistanceKm { get; set; }
    public decimal DeliveryFee { get; set; }
    public string AssignedTo { get; set; } = string.Empty;
    public string ProofStatus { get; set; } = "NotRequired";
    /// <summary>
    /// These amounts are stored as entered; the class computes none of them from the others, for
    /// example TotalAmount from Subtotal, DiscountAmount and TaxAmount.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal AdvanceRequired { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal EstimatedCost { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedAtUtc { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
    /// <summary>
    /// Both stay null until set, so a null value means that step has no recorded time.
    /// </summary>
    public DateTime? ConfirmedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    /// <summary>
    /// The invoice link is spread over three fields: a nullable command Guid, a nullable invoice id
    /// and an invoice number that defaults to empty.
    /// </summary>
    public Guid? InvoiceCommandId { get; set; }
    public int? InvoiceId { get; set; }
    public string InvoiceNumber { get; set; } = string.Empty;

    /// <summary>
    /// Every collection starts as an empty list, so a freshly constructed order never has a null
    /// collection.
    /// </summary>
    public List<CustomOrderLine> Lines { get; set; } = new();
    public List<CustomOrderAttachment> Attachments { get; set; } = new();
    public List<CustomOrderPayment> Payments { get; set; } = new();
    public List<CustomOrderStatusEvent> StatusEvents { get; set; } = new();
    public List<CustomOrderProductionTask> ProductionTasks { get; set; } = new();
    public List<CustomOrderAccountEntry> AccountEntries { get; set; } = new();
}

/// <summary>
/// Abstract, so only derived types are created; each copy of ClientTenantId and OutletId is set
/// independently of the parent's.
/// </summary>
public abstract class CustomOrderScopedChild
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CustomOrderId { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    /// <summary>
    /// A nullable navigation property; CustomOrderId is the field that ties the row to its order.
    /// </summary>
    public CustomOrder? CustomOrder { get; set; }
}

[Table("CustomOrderPayments", Schema = "outlet")]
public sealed class CustomOrderPayment : CustomOrderScopedChild
{
    /// <summary>
    /// Defaults to Guid.Empty when unset; Method defaults to "Cash" and Kind to "Advance".
    /// </summary>
    public Guid CommandId { get; set; }
    public decimal Amount { get; set; }
    public string Method { get; set; } = "Cash";
    public string Reference { get; set; } = string.Empty;
    public string Kind { get; set; } = "Advance";
    public DateTime ReceivedAtUtc { get; set; }
    public string ReceivedBy { get; set; } = string.Empty;
}

[Table("CustomOrderProductionTasks", Schema = "outlet")]
public sealed class CustomOrderProductionTask : CustomOrderScopedChild
{
    /// <summary>
    /// Sequence is a plain int with no default ordering rule; Stage starts at "Prep" and Status at
    /// "Open".
    /// </summary>
    public int Sequence { get; set; }
    public string Stage { get; set; } = "Prep";
    public string Title { get; set; } = string.Empty;
    public string AssignedTo { get; set; } = string.Empty;
    public DateTime? DueAtUtc { get; set; }
    public string Status { get; set; } = "Open";
    public DateTime? CompletedAtUtc { get; set; }
}

[Table("CustomOrderAccountEntries", Schema = "outlet")]
public sealed class CustomOrderAccountEntry : CustomOrderScopedChild
{
    public Guid CommandId { get; set; }
    public string EntryType { get; set; } = string.Empty;
    public string AccountCode { get; set; } = string.Empty;
    /// <summary>
    /// Debit and Credit are separate columns, both zero by default, so an entry can hold either one
    /// or both.
    /// </summary>
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public DateTime PostedAtUtc { get; set; }
}

/// <summary>
/// This type does not inherit from CustomOrderScopedChild and assigns no default Id, so the Id
/// stays Guid.Empty unless the caller sets it.
/// </summary>
[Table("CustomOrderCommands", Schema = "outlet")]
public sealed class CustomOrderCommand
{
    public Guid Id { get; set; }
    public int ClientTenantId { get; set; }
    public int OutletId { get; set; }
    public Guid CustomOrderId { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string RequestHash { get; set; } = string.Empty;
    public DateTime AppliedAtUtc { get; set; }
}
