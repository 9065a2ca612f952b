/*
 * Bundles an invoice to create and a payment to collect with an authority string and invoice id,
 * stamped with its UTC save time.
 */
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class PendingBillingCommand
{
    public Guid Id { get; set; }
    public DateTime SavedAt { get; set; } = DateTime.UtcNow;
    public string Authority { get; set; } = string.Empty;
    public CreateInvoiceDto Invoice { get; set; }
    public CollectInvoicePaymentDto Payment { get; set; }
    public int InvoiceId { get; set; }
}
