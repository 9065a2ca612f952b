/*
 * Renders financial journal entries in one of two layouts, chosen by BankingStyle. One is a
 * five-column bank ledger with separate money-out, money-in and running-balance cells. The other
 * is a compact list that pairs each description with one display amount and a movement label. Both
 * layouts show the description, the local time and the outlet for each row, add reference details
 * when Detailed is set, and show an empty-state message when Rows has no items. A style block
 * covering both layouts follows either branch, so every render carries its own CSS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Shared;

public class JournalRowsView : ComponentBase
{
    /// <summary>
    /// Defaults to an empty array so the Any() checks below work when the parent omits the
    /// parameter. Rows must not be null, because Enumerable.Any throws on a null source.
    /// </summary>
    [Parameter] public IEnumerable<FinancialJournalDto> Rows { get; set; } = Array.Empty<FinancialJournalDto>();
    /// <summary>
    /// When true, each row gets an extra line with the reference type followed by the reference id
    /// after a '#'.
    /// </summary>
    [Parameter] public bool Detailed { get; set; }
    /// <summary>
    /// When true, renders the ledger layout; when false, renders the compact journal list.
    /// </summary>
    [Parameter] public bool BankingStyle { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The two branches use separate sequence-number ranges (0–33 here, 34–56 in the else
        // branch). Because of this, the renderer never matches frames from one layout against the
        // other when BankingStyle flips.
        if (BankingStyle)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bank-ledger");
            if (!Rows.Any())
            {
                __builder.AddMarkupContent(2, "<div class=\"journal-empty\"><b>No cash or bank movement yet</b><small>Money received and paid will appear here.</small></div>");
            }
            else
            {
                // The header uses the same grid template as every bank-row in the style block
                // below, so its five spans line up with the five cells that each row produces.
                __builder.AddMarkupContent(3, "<div class=\"bank-head\"><span>Transaction</span><span>Account / mode</span><span>Debit (money out)</span><span>Credit (money in)</span><span>Balance</span></div>");
                foreach (var row in Rows)
                {
                    // Each article emits exactly five grid cells in header order: the description
                    // block, the account block, debit, credit and balance.
                    __builder.OpenElement(4, "article");
                    __builder.AddAttribute(5, "class", "bank-row");
                    __builder.OpenElement(6, "div");
                    __builder.AddAttribute(7, "class", "journal-copy");
                    __builder.OpenElement(8, "strong");
                    __builder.AddContent(9, row.Description);
                    __builder.CloseElement();
                    __builder.OpenElement(10, "small");
                    // OccurredAt is converted to the local time zone of the process doing the
                    // render. With hh and tt the clock is 12-hour, so 14:05 local time shows as
                    // 02:05 PM after the day, month and year.
                    __builder.AddContent(11, row.OccurredAt.ToLocalTime().ToString("dd MMM yyyy, hh:mm tt"));
                    __builder.AddMarkupContent(12, " · ");
                    __builder.AddContent(13, row.OutletName);
                    __builder.CloseElement();
                    if (Detailed)
                    {
                        __builder.OpenElement(14, "small");
                        __builder.AddContent(15, row.ReferenceType);
                        __builder.AddMarkupContent(16, " · #");
                        __builder.AddContent(17, row.ReferenceId);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "account-copy");
                    __builder.OpenElement(20, "strong");
                    __builder.AddContent(21, row.AccountName);
                    __builder.CloseElement();
                    __builder.OpenElement(22, "small");
                    __builder.AddContent(23, row.PaymentMethod);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.OpenElement(24, "span");
                    __builder.AddAttribute(25, "class", "amount debit");
                    // An exact zero shows an em dash instead of an amount. Any other value,
                    // including a negative one, is formatted with N2, so 1234.5 becomes '₹
                    // 1,234.50' under a culture that groups digits with commas.
                    __builder.AddContent(26, row.MoneyOutAmount == 0m ? "—" : $"₹ {row.MoneyOutAmount:N2}");
                    __builder.CloseElement();
                    __builder.OpenElement(27, "span");
                    __builder.AddAttribute(28, "class", "amount credit");
                    __builder.AddContent(29, row.MoneyInAmount == 0m ? "—" : $"₹ {row.MoneyInAmount:N2}");
                    __builder.CloseElement();
                    __builder.OpenElement(30, "strong");
                    __builder.AddAttribute(31, "class", "amount");
                    __builder.AddMarkupContent(32, "₹ ");
                    // The balance is printed even when it is zero, unlike the debit and credit
                    // cells, so the last column always shows a figure.
                    __builder.AddContent(33, row.RunningBalance.ToString("N2"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else
        {
            // In the compact list branch, each row becomes one article, with the text block on the
            // left and the amount block aligned to the right.
            __builder.OpenElement(34, "div");
            __builder.AddAttribute(35, "class", "journal-list");
            if (!Rows.Any())
            {
                __builder.AddMarkupContent(36, "<div class=\"journal-empty\"><b>No journal movement yet</b><small>Posted financial activity will appear here.</small></div>");
            }
            else
            {
                foreach (var row in Rows)
                {
                    __builder.OpenElement(37, "article");
                    __builder.OpenElement(38, "div");
                    __builder.AddAttribute(39, "class", "journal-copy");
                    __builder.OpenElement(40, "strong");
                    __builder.AddContent(41, row.Description);
                    __builder.CloseElement();
                    __builder.OpenElement(42, "small");
                    __builder.AddContent(43, row.OccurredAt.ToLocalTime().ToString("dd MMM yyyy, hh:mm tt"));
                    __builder.AddMarkupContent(44, " · ");
                    __builder.AddContent(45, row.OutletName);
                    __builder.CloseElement();
                    if (Detailed)
                    {
                        __builder.OpenElement(46, "small");
                        __builder.AddContent(47, row.ReferenceType);
                        __builder.AddMarkupContent(48, " · #");
                        __builder.AddContent(49, row.ReferenceId);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.OpenElement(50, "div");
                    __builder.AddAttribute(51, "class", "journal-value");
                    __builder.OpenElement(52, "b");
                    __builder.AddMarkupContent(53, "₹ ");
                    // Unlike the ledger cells, zero prints here as '₹ 0.00'. The only sign of the
                    // movement's direction is the MovementLabel shown beneath the amount.
                    __builder.AddContent(54, row.DisplayAmount.ToString("N2"));
                    __builder.CloseElement();
                    __builder.OpenElement(55, "small");
                    __builder.AddContent(56, row.MovementLabel);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        // The style block is emitted inside this component on every render, so its classes exist
        // wherever the component is placed. The ledger's overflow-x:auto combined with the rows'
        // 1060px min-width makes narrow screens scroll sideways instead of squeezing the columns.
        __builder.AddMarkupContent(57, "<style>\n.journal-list{display:grid;gap:8px}.journal-list article{display:flex;gap:11px;padding:12px;border-radius:13px;background:#f6faf8}.journal-copy{display:grid;flex:1;min-width:0}.journal-copy strong{white-space:nowrap;overflow:hidden;text-overflow:ellipsis}.journal-copy small,.journal-value small{color:#75857c}.journal-value{display:grid;text-align:right;white-space:nowrap}.journal-empty{display:grid;place-items:center;gap:4px;padding:35px;color:#718178}\n.bank-ledger{overflow-x:auto;border:1px solid #e1ebe6;border-radius:13px}.bank-head,.bank-row{display:grid;grid-template-columns:minmax(320px,1fr) 200px 165px 165px 165px;align-items:center;column-gap:20px;min-width:1060px;padding:12px 18px}.bank-head{background:#edf6f1;color:#52665c;font-size:.78rem;font-weight:700;text-transform:uppercase}.bank-head span:nth-child(n+3){text-align:right}.bank-row{border-top:1px solid #e6eee9;background:#fff}.account-copy{display:grid;text-align:left}.account-copy small{color:#087b52}.amount{text-align:right;white-space:nowrap;font-variant-numeric:tabular-nums}.debit{color:#a43b35}.credit{color:#087b52}\n</style>");
    }
}
