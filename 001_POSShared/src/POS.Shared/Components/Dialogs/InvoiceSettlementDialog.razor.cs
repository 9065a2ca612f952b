/*
 * Collects one payment or refund amount against an invoice and closes with a
 * CollectInvoicePaymentDto. A blank reference is sent as null.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;

namespace POS.Shared.Components.Dialogs;

public partial class InvoiceSettlementDialog : ComponentBase
{
    /// <summary>
    /// Only these three methods are offered, in this order.
    /// </summary>
    private static readonly PaymentMethod[] Methods = [PaymentMethod.Cash, PaymentMethod.Card, PaymentMethod.Upi];

    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;

    [Parameter] public string InvoiceNumber { get; set; } = string.Empty;
    [Parameter] public string CustomerName { get; set; } = string.Empty;
    [Parameter] public decimal OutstandingAmount { get; set; }
    [Parameter] public bool IsRefund { get; set; }
    [Parameter] public string SourceLabel { get; set; } = string.Empty;

    private decimal _amount;
    private PaymentMethod _method = PaymentMethod.Cash;
    private string? _reference;

    /// <summary>
    /// The amount is copied once. Later changes to OutstandingAmount do not update it, and nothing
    /// here caps it at the outstanding value.
    /// </summary>
    protected override void OnInitialized() => _amount = OutstandingAmount;

    private void Confirm() => MudDialog.Close(DialogResult.Ok(new CollectInvoicePaymentDto
    {
        Amount = _amount,
        Method = _method,
        ReferenceNumber = string.IsNullOrWhiteSpace(_reference) ? null : _reference.Trim()
    }));

    private void Cancel() => MudDialog.Cancel();
}
