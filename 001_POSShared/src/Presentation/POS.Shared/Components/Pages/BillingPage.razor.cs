/*
 * Defines the nested data types a billing page keeps while it runs. The main one is a work
 * session: one open bill with its outlet, optional table, cart lines, customer, payment, discount,
 * staff assignment and sales-return details. Cart lines work out their own tax and line totals.
 * The session derives its title, item count and total from those lines, so these values always
 * follow the cart's current contents. Smaller types hold outlet choices for tables and alert sound
 * choices.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage : ComponentBase, IDisposable
{
    private sealed partial class ActiveBillDraftItem
    {
        /// <summary>
        /// The defaults here match the ones on a cart line: stock tracking is on and the note is
        /// "Regular".
        /// </summary>
        public string ProductName { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public bool TrackStock { get; set; } = true;
        public string Note { get; set; } = "Regular";
        public string SourceToken { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
    }

    /// <summary>
    /// Id, Name and Code can only be set when the object is created, while TableCount can still be
    /// changed afterwards.
    /// </summary>
    private sealed class PosTableOutletOption
    {
        public int Id { get; init; }
        public string Name { get; init; } = string.Empty;
        public string Code { get; init; } = string.Empty;
        public int TableCount { get; set; }
    }

    private sealed class PosWorkSession
    {
        public string Key { get; set; } = string.Empty;
        public int OutletId { get; set; }
        public string OutletName { get; set; } = string.Empty;
        public string? TableCode { get; set; }
        public string ServiceMode { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        /// <summary>
        /// Both timestamps come from local time when the session object is created, and nothing in
        /// this type updates them.
        /// </summary>
        public DateTime StartedAt { get; set; } = DateTime.Now;
        public Guid? ActiveParkedBillId { get; set; }
        public int? CustomerId { get; set; }
        public CustomerUpsertDto? PendingCustomer { get; set; }
        public PaymentMethod PaymentMethod { get; set; } = PaymentMethod.Cash;
        public string PaymentReferenceNumber { get; set; } = string.Empty;
        public string CreditReason { get; set; } = string.Empty;
        public string HoldReason { get; set; } = string.Empty;
        public decimal Discount { get; set; }
        public DiscountMode ActiveDiscountMode { get; set; }
        public decimal ActiveDiscountValue { get; set; }
        public string? ActiveCouponCode { get; set; }
        public decimal AmountPaid { get; set; }
        public int? AssignedStaffUserId { get; set; }
        public string? AssignedStaffName { get; set; }
        public string AssignedTo { get; set; } = "Counter Desk";
        public string AssignedRole { get; set; } = "Counter Desk";
        public bool IsSalesReturn { get; set; }
        public int? ReturnInvoiceId { get; set; }
        public string ReturnInvoiceNumber { get; set; } = string.Empty;
        public bool PrintLater { get; set; }
        public bool Loyalty { get; set; }
        public bool QuickBill { get; set; } = true;
        public List<CartLine> Items { get; set; } = new();
        public List<CreateInvoicePaymentDto> SplitPayments { get; set; } = new();
        public DateTime UpdatedAt { get; set; } = DateTime.Now;
        /// <summary>
        /// A session with table code "T4" is titled "Table T4"; one with no table code, or only
        /// whitespace, falls back to its service mode text.
        /// </summary>
        public string Title => string.IsNullOrWhiteSpace(TableCode) ? ServiceMode : $"Table {TableCode}";
        /// <summary>
        /// This counts units, not lines: two lines with quantities 3 and 2 give 5.
        /// </summary>
        public int ItemCount => Items.Sum(item => item.Quantity);
        /// <summary>
        /// The discount comes off the tax-inclusive sum and the result is floored at zero, so lines
        /// totalling 500 with a discount of 600 give 0 rather than -100.
        /// </summary>
        public decimal Total => Math.Max(0m, Items.Sum(item => item.LineTotal) - Discount);
    }

    private sealed class CartLine
    {
        public int ProductId { get; set; }
        public int? ProductVariantId { get; set; }
        public int CategoryId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string HsnCode { get; set; } = string.Empty;
        public bool TrackStock { get; set; } = true;
        public List<string> SerialNumbers { get; set; } = new();
        public string? VariantName { get; set; }
        public int Quantity { get; set; }
        public int? ReturnMaxQuantity { get; set; }
        public decimal UnitPrice { get; set; }
        public int AvailableStock { get; set; }
        public string Note { get; set; } = "Regular";
        public string SourceToken { get; set; } = string.Empty;
        public string Source { get; set; } = string.Empty;
        public int? SourceOrderId { get; set; }
        public decimal TaxRate { get; set; }
        /// <summary>
        /// Prices are tax-exclusive. For example, 3 × 100 at an 18% rate gives a taxable amount of
        /// 300 and tax of 54, so the line total is 354.
        /// </summary>
        public decimal TaxableAmount => Quantity * UnitPrice;
        /// <summary>
        /// Tax is rounded per line to two decimals using Math.Round's default to-even rule, so
        /// 0.125 becomes 0.12.
        /// </summary>
        public decimal TaxAmount => Math.Round(TaxableAmount * TaxRate / 100m, 2);
        public decimal LineTotal => TaxableAmount + TaxAmount;
    }

    /// <summary>
    /// Because this is a record, two options with the same key and label compare as equal.
    /// </summary>
    private sealed record AlertSoundOption(string Key, string Label);
}
