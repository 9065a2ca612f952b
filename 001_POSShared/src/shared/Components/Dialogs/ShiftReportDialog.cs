/*
 * Shows a read-only report for one POS shift inside a MudBlazor dialog, and lets the user print
 * it, export it as CSV or copy it as text. The markup is built by hand in BuildRenderTree from the
 * Shift parameter and from a few private fields. On initialization, LoadShiftInvoicesAsync fetches
 * the shift's invoices into _shiftInvoices. That list drives the bill list, the Coupons and
 * Returns figures, and the invoice sections of the print and CSV output. Clicking a bill calls
 * SelectInvoiceAsync, which loads its detail into _selectedInvoice. The detail panel and its
 * Receipt button read from that field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Dialogs;

/// <summary>
/// Blazor component rendered without a .razor template. Every render rebuilds the whole tree from
/// Shift plus the invoice-loading fields, so changing any of those fields and re-rendering is
/// enough to update the view.
/// </summary>
public class ShiftReportDialog : ComponentBase
{
    /// <summary>
    /// Cascaded by MudBlazor when this component is opened through the dialog service. Close uses
    /// it to dismiss the dialog.
    /// </summary>
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Supplies both the per-shift invoice list (GetByShiftAsync) and single-invoice detail
    /// (GetByIdAsync). Both calls return a result object carrying IsSuccess, Data and ErrorMessage.
    /// </summary>
    [Inject] private InvoicesApiClient InvoicesApiClient { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private CurrencyDisplayService CurrencyDisplay { get; set; } = default!;

    /// <summary>
    /// Defaults to an empty DTO so the computed properties below have an object to read before the
    /// caller's value arrives. Every section of the dialog and of each export reads from this
    /// object.
    /// </summary>
    [Parameter, EditorRequired]
    public ShiftSummaryDto Shift { get; set; } = new();

    /// <summary>
    /// Maps the sign of the cash variance to a colour class defined in DialogStyles. For example,
    /// -25 gives "shift-report-negative" (red), 40 gives "shift-report-positive" (green), and
    /// exactly 0 gives no class.
    /// </summary>
    private string VarianceClass => Shift.CashVariance > 0
        ? "shift-report-positive"
        : Shift.CashVariance < 0
            ? "shift-report-negative"
            : string.Empty;

    /// <summary>
    /// Sorts reconciliation rows by DisplayOrder, then by PaymentMode text to break ties. Lines
    /// with DisplayOrder 1 "UPI", 1 "Card" and 0 "Cash" come out as Cash, Card, UPI. The dialog
    /// table, the print HTML and the CSV all use this same order.
    /// </summary>
    private IEnumerable<ShiftReconciliationLineDto> OrderedReconciliationLines =>
        Shift.ReconciliationLines
            .OrderBy(line => line.DisplayOrder)
            .ThenBy(line => line.PaymentMode);

    /// <summary>
    /// Sums Difference over all reconciliation lines in any order. Differences of 10 and -4 give 6,
    /// which DifferenceClass then colours as positive. An empty list sums to 0.
    /// </summary>
    private decimal ReconciliationTotalDifference =>
        Shift.ReconciliationLines.Sum(line => line.Difference);

    /// <summary>
    /// Invoices loaded for this shift. The list is replaced wholesale on each load and is empty
    /// until the first load succeeds. The totals below and the invoice sections of the exports are
    /// empty or zero until then.
    /// </summary>
    private List<InvoiceListDto> _shiftInvoices = new();
    /// <summary>
    /// True only while GetByShiftAsync is in flight. During that time the bill area shows a
    /// progress bar instead of the list, any error or the empty message.
    /// </summary>
    private bool _isLoadingInvoices;
    private bool _isLoadingInvoiceDetail;
    /// <summary>
    /// Message shown in place of the bill list when loading is not possible or fails. It is cleared
    /// at the start of each real load attempt.
    /// </summary>
    private string? _invoiceError;
    /// <summary>
    /// Full detail of the bill the user last opened. It stays set across reloads only if that bill
    /// is still in the reloaded list, and it also drives the "selected" highlight in the list.
    /// </summary>
    private InvoiceDetailDto? _selectedInvoice;
    /// <summary>
    /// Adds the entire Discount of every loaded invoice that has a non-blank CouponCode. For
    /// invoices with discounts 50 (coupon "A") and 20 (no coupon), the result is 50. It is computed
    /// from the loaded list, not from Shift.
    /// </summary>
    private decimal CouponDiscountTotal =>
        _shiftInvoices
            .Where(invoice => !string.IsNullOrWhiteSpace(invoice.CouponCode))
            .Sum(invoice => invoice.Discount);

    /// <summary>
    /// Adds GrandTotal of every loaded invoice flagged IsSalesReturn, taking each amount with
    /// whatever sign the API returns. With no returns, or before loading, the result is 0.
    /// </summary>
    private decimal ReturnTotal =>
        _shiftInvoices
            .Where(invoice => invoice.IsSalesReturn)
            .Sum(invoice => invoice.GrandTotal);

    /// <summary>
    /// CSS for the on-screen dialog only. The class names here match the "class" attributes written
    /// in BuildRenderTree. Under 760px wide, the grids collapse to a single column and the
    /// reconciliation rows to two.
    /// </summary>
    private const string DialogStyles = """
<style>
    .shift-report-dialog {
        min-width: min(720px, 82vw);
        display: flex;
        flex-direction: column;
        gap: 14px;
    }

    .shift-report-head {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 14px;
        padding: 14px;
        border-radius: 14px;
        background: linear-gradient(135deg, #f0fdfa, #ecfdf5);
        border: 1px solid #c7ece2;
    }

    .shift-report-grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 10px;
    }

    .shift-report-grid div,
    .shift-report-lines div {
        padding: 10px;
        border: 1px solid #e2e8f0;
        border-radius: 12px;
        background: #fff;
    }

    .shift-report-grid span,
    .shift-report-lines span {
        display: block;
        color: #64748b;
        font-size: 11px;
        font-weight: 800;
        text-transform: uppercase;
    }

    .shift-report-grid strong,
    .shift-report-lines strong {
        display: block;
        margin-top: 5px;
        color: #0f172a;
        font-size: 16px;
    }

    .shift-report-section {
        display: flex;
        flex-direction: column;
        gap: 8px;
    }

    .shift-report-lines {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 8px;
    }

    .shift-reconciliation-table {
        border: 1px solid #e2e8f0;
        border-radius: 12px;
        overflow: hidden;
        background: #fff;
    }

    .shift-reconciliation-head,
    .shift-reconciliation-row {
        display: grid;
        grid-template-columns: 1.4fr repeat(3, minmax(90px, 1fr));
        gap: 10px;
        align-items: center;
        padding: 9px 12px;
    }

    .shift-reconciliation-head {
        background: #f8fafc;
        color: #64748b;
        font-size: 11px;
        font-weight: 900;
        text-transform: uppercase;
        border-bottom: 1px solid #e2e8f0;
    }

    .shift-reconciliation-row {
        border-bottom: 1px solid #eef2f7;
        color: #0f172a;
        font-weight: 800;
    }

    .shift-reconciliation-row:last-child {
        border-bottom: 0;
    }

    .shift-reconciliation-row.total {
        background: #f8fafc;
    }

    .shift-reconciliation-row small {
        display: block;
        color: #64748b;
        font-weight: 700;
        margin-top: 2px;
    }

    .shift-invoice-head,
    .shift-invoice-detail-head {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
    }

    .shift-invoice-actions {
        display: inline-flex;
        align-items: center;
        gap: 10px;
        flex-wrap: wrap;
        justify-content: flex-end;
    }

    .shift-invoice-list {
        display: flex;
        flex-direction: column;
        gap: 8px;
        max-height: 280px;
        overflow: auto;
        padding-right: 2px;
    }

    .shift-invoice-row {
        width: 100%;
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        padding: 10px 12px;
        border: 1px solid #e2e8f0;
        border-radius: 12px;
        background: #fff;
        color: #0f172a;
        text-align: left;
        cursor: pointer;
    }

    .shift-invoice-row.selected,
    .shift-invoice-row:hover {
        border-color: #0f766e;
        background: #ecfdf5;
    }

    .shift-invoice-row span,
    .shift-invoice-items span {
        display: flex;
        flex-direction: column;
        gap: 3px;
    }

    .shift-invoice-row small,
    .shift-invoice-items small {
        color: #64748b;
        font-weight: 700;
    }

    .shift-invoice-items {
        display: flex;
        flex-direction: column;
        gap: 6px;
    }

    .shift-invoice-items div,
    .shift-invoice-totals div {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        padding: 9px 10px;
        border: 1px solid #e2e8f0;
        border-radius: 10px;
        background: #fff;
    }

    .shift-invoice-totals {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 8px;
    }

    .shift-invoice-totals span {
        color: #64748b;
        font-size: 11px;
        font-weight: 800;
        text-transform: uppercase;
    }

    .shift-report-positive {
        color: #047857 !important;
    }

    .shift-report-negative {
        color: #dc2626 !important;
    }

    @media (max-width: 760px) {
        .shift-report-dialog {
            min-width: 0;
        }

        .shift-report-grid,
        .shift-report-lines,
        .shift-invoice-totals {
            grid-template-columns: 1fr;
        }

        .shift-reconciliation-head,
        .shift-reconciliation-row {
            grid-template-columns: 1fr 1fr;
        }
    }
</style>
""";

    /// <summary>
    /// Builds the tree as one MudDialog with a DialogContent fragment and a DialogActions fragment,
    /// followed by the style block. Sequence numbers are fixed literals per source position, so
    /// Blazor's diff can match elements between renders. Loop bodies reuse the same numbers on
    /// every iteration. Any new element needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        // The content fragment runs when MudDialog renders it. It reads Shift and the private
        // fields at that moment, so it always reflects the latest load and selection.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "shift-report-dialog");

            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "shift-report-head");
            content.OpenElement(6, "div");
            content.OpenComponent<MudText>(7);
            content.AddComponentParameter(8, "Typo", Typo.h6);
            content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, Shift.ShiftNumber)));
            content.CloseComponent();
            content.OpenComponent<MudText>(12);
            content.AddComponentParameter(13, "Typo", Typo.body2);
            content.AddComponentParameter(14, "Color", Color.Secondary);
            content.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, Shift.OutletName + " | " + Shift.Status)));
            content.CloseComponent();
            content.CloseElement();
            // The status chip is green only when Status equals "Open" exactly, case-sensitively.
            // Any other text gets the default colour.
            content.OpenComponent<MudChip<string>>(18);
            content.AddComponentParameter(19, "Size", (Size?)Size.Small);
            content.AddComponentParameter(20, "Color", (Color?)(Shift.Status == "Open" ? Color.Success : Color.Default));
            content.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, Shift.Status)));
            content.CloseComponent();
            content.CloseElement();

            // Six summary tiles in a three-column grid. Dates pass through FormatDate, so a
            // missing ClosedAt shows "-".
            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "shift-report-grid");
            content.OpenElement(26, "div");
            content.AddMarkupContent(27, "<span>Opened</span>");
            content.OpenElement(28, "strong");
            content.AddContent(29, FormatDate(Shift.OpenedAt));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(31, "div");
            content.AddMarkupContent(32, "<span>Closed</span>");
            content.OpenElement(33, "strong");
            content.AddContent(34, FormatDate(Shift.ClosedAt));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(36, "div");
            content.AddMarkupContent(37, "<span>Invoices</span>");
            content.OpenElement(38, "strong");
            content.AddContent(39, Shift.InvoiceCount);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(41, "div");
            content.AddMarkupContent(42, "<span>Total Sales</span>");
            content.OpenElement(43, "strong");
            content.AddContent(44, CurrencyDisplay.Format(Shift.TotalSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(46, "div");
            content.AddMarkupContent(47, "<span>Expected Cash</span>");
            content.OpenElement(48, "strong");
            content.AddContent(49, CurrencyDisplay.Format(Shift.ExpectedCash));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(51, "div");
            content.AddMarkupContent(52, "<span>Variance</span>");
            content.OpenElement(53, "strong");
            // Adds the variance colour class. When the variance is zero, the class attribute is an
            // empty string and the value uses the default colour.
            content.AddAttribute(54, "class", VarianceClass);
            content.AddContent(55, CurrencyDisplay.Format(Shift.CashVariance));
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            content.OpenElement(57, "div");
            content.AddAttribute(58, "class", "shift-report-section");
            content.OpenComponent<MudText>(59);
            content.AddComponentParameter(60, "Typo", Typo.subtitle2);
            content.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, "Settlement")));
            content.CloseComponent();
            content.OpenElement(64, "div");
            content.AddAttribute(65, "class", "shift-report-lines");
            content.OpenElement(66, "div");
            content.AddMarkupContent(67, "<span>Opening cash</span>");
            content.OpenElement(68, "strong");
            content.AddContent(69, CurrencyDisplay.Format(Shift.OpeningCash));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(71, "div");
            content.AddMarkupContent(72, "<span>Cash sales</span>");
            content.OpenElement(73, "strong");
            content.AddContent(74, CurrencyDisplay.Format(Shift.CashSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(76, "div");
            content.AddMarkupContent(77, "<span>Card</span>");
            content.OpenElement(78, "strong");
            content.AddContent(79, CurrencyDisplay.Format(Shift.CardSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(81, "div");
            content.AddMarkupContent(82, "<span>UPI</span>");
            content.OpenElement(83, "strong");
            content.AddContent(84, CurrencyDisplay.Format(Shift.UpiSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(86, "div");
            content.AddMarkupContent(87, "<span>Credit / Due</span>");
            content.OpenElement(88, "strong");
            content.AddContent(89, CurrencyDisplay.Format(Shift.CreditSales));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(91, "div");
            content.AddMarkupContent(92, "<span>Coupons</span>");
            content.OpenElement(93, "strong");
            // This tile and Returns below come from the loaded invoices rather than from Shift, so
            // they read 0 until LoadShiftInvoicesAsync succeeds and change after a reload.
            content.AddContent(94, CurrencyDisplay.Format(CouponDiscountTotal));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(96, "div");
            content.AddMarkupContent(97, "<span>Returns</span>");
            content.OpenElement(98, "strong");
            content.AddContent(99, CurrencyDisplay.Format(ReturnTotal));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(101, "div");
            content.AddMarkupContent(102, "<span>Counted cash</span>");
            content.OpenElement(103, "strong");
            content.AddContent(104, CurrencyDisplay.Format(Shift.CountedCash));
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(106, "div");
            content.AddMarkupContent(107, "<span>Open parked bills</span>");
            content.OpenElement(108, "strong");
            content.AddContent(109, Shift.OpenParkedBills);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // The reconciliation section is emitted only when the shift has at least one line. The
            // print HTML and the CSV apply the same check.
            if (Shift.ReconciliationLines.Count > 0)
            {
                content.OpenElement(110, "div");
                content.AddAttribute(111, "class", "shift-report-section");
                content.OpenComponent<MudText>(112);
                content.AddComponentParameter(113, "Typo", Typo.subtitle2);
                content.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, "Shift End Reconciliation")));
                content.CloseComponent();
                content.OpenElement(117, "div");
                content.AddAttribute(118, "class", "shift-reconciliation-table");
                // The header is static markup with four columns, matching the four-column grid of
                // shift-reconciliation-row.
                content.AddMarkupContent(119, "<div class=\"shift-reconciliation-head\"><span>Mode</span><span>System</span><span>Manual</span><span>Diff</span></div>");
                // Each row shows the label (with the note beneath it when the note is non-blank),
                // the system amount, the manual amount, and the difference coloured by its sign.
                foreach (var line in OrderedReconciliationLines)
                {
                    content.OpenElement(120, "div");
                    content.AddAttribute(121, "class", "shift-reconciliation-row");
                    content.OpenElement(122, "span");
                    content.OpenElement(123, "strong");
                    content.AddContent(124, ReconciliationLabel(line));
                    content.CloseElement();
                    if (!string.IsNullOrWhiteSpace(line.Note))
                    {
                        content.OpenElement(125, "small");
                        content.AddContent(126, line.Note);
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.OpenElement(128, "span");
                    content.AddContent(129, CurrencyDisplay.Format(line.SystemAmount));
                    content.CloseElement();
                    content.OpenElement(131, "span");
                    content.AddContent(132, CurrencyDisplay.Format(line.ManualAmount));
                    content.CloseElement();
                    content.OpenElement(134, "span");
                    content.AddAttribute(135, "class", DifferenceClass(line.Difference));
                    content.AddContent(136, CurrencyDisplay.Format(line.Difference));
                    content.CloseElement();
                    content.CloseElement();
                }
                // The total row leaves System and Manual blank and shows only the summed
                // difference, coloured by DifferenceClass.
                content.OpenElement(137, "div");
                content.AddAttribute(138, "class", "shift-reconciliation-row total");
                content.AddMarkupContent(139, "<span>Total difference</span><span></span><span></span>");
                content.OpenElement(140, "span");
                content.AddAttribute(141, "class", DifferenceClass(ReconciliationTotalDifference));
                content.AddContent(142, CurrencyDisplay.Format(ReconciliationTotalDifference));
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }

            // The bill section header shows the loaded count and a reload button. The button
            // re-runs the same load used at initialization.
            content.OpenElement(143, "div");
            content.AddAttribute(144, "class", "shift-report-section");
            content.OpenElement(145, "div");
            content.AddAttribute(146, "class", "shift-invoice-head");
            content.OpenElement(147, "div");
            content.OpenComponent<MudText>(148);
            content.AddComponentParameter(149, "Typo", Typo.subtitle2);
            content.AddAttribute(150, "ChildContent", (RenderFragment)(text => text.AddContent(151, "Bills in this shift")));
            content.CloseComponent();
            content.OpenComponent<MudText>(153);
            content.AddComponentParameter(154, "Typo", Typo.button);
            content.AddComponentParameter(155, "Color", Color.Secondary);
            content.AddAttribute(156, "ChildContent", (RenderFragment)(text =>
            {
                // Counts what is currently loaded, which can differ from Shift.InvoiceCount shown
                // in the summary grid.
                text.AddContent(157, _shiftInvoices.Count);
                text.AddContent(158, " invoice(s) loaded");
            }));
            content.CloseComponent();
            content.CloseElement();
            content.OpenComponent<MudButton>(160);
            content.AddComponentParameter(161, "Variant", Variant.Outlined);
            content.AddComponentParameter(162, "Size", Size.Small);
            content.AddComponentParameter(163, "Color", Color.Primary);
            content.AddComponentParameter(164, "StartIcon", Icons.Material.Filled.Refresh);
            content.AddComponentParameter(165, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadShiftInvoicesAsync));
            content.AddAttribute(166, "ChildContent", (RenderFragment)(text => text.AddContent(167, "Reload Bills")));
            content.CloseComponent();
            content.CloseElement();

            // Exactly one state is shown, in this priority: loading bar, then error, then "no
            // invoices" notice, then the list. An error therefore hides the list, and the list
            // itself was already cleared by the failed load.
            if (_isLoadingInvoices)
            {
                content.OpenComponent<MudProgressLinear>(168);
                content.AddComponentParameter(169, "Indeterminate", true);
                content.AddComponentParameter(170, "Color", Color.Primary);
                content.CloseComponent();
            }
            else if (!string.IsNullOrWhiteSpace(_invoiceError))
            {
                content.OpenComponent<MudAlert>(171);
                content.AddComponentParameter(172, "Severity", Severity.Warning);
                content.AddComponentParameter(173, "Dense", true);
                content.AddAttribute(174, "ChildContent", (RenderFragment)(text => text.AddContent(175, _invoiceError)));
                content.CloseComponent();
            }
            else if (_shiftInvoices.Count == 0)
            {
                content.OpenComponent<MudAlert>(176);
                content.AddComponentParameter(177, "Severity", Severity.Info);
                content.AddComponentParameter(178, "Dense", true);
                content.AddAttribute(179, "ChildContent", (RenderFragment)(text => text.AddContent(180, "No invoices were found inside this shift window.")));
                content.CloseComponent();
            }
            else
            {
                // The scrollable list is capped at 280px by the shift-invoice-list style.
                content.OpenElement(181, "div");
                content.AddAttribute(182, "class", "shift-invoice-list");
                // Each bill is a native button, so keyboard and click both select it.
                foreach (var invoice in _shiftInvoices)
                {
                    content.OpenElement(183, "button");
                    content.AddAttribute(184, "type", "button");
                    // The comparison gives false when nothing is selected, because Id compared
                    // with a null Id is false. Only the open bill gets "selected".
                    content.AddAttribute(185, "class", "shift-invoice-row " + (invoice.Id == _selectedInvoice?.Id ? "selected" : string.Empty));
                    // The lambda captures this iteration's invoice, so each button loads its own
                    // Id.
                    content.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectInvoiceAsync(invoice.Id)));
                    content.OpenElement(187, "span");
                    content.OpenElement(188, "strong");
                    content.AddContent(189, invoice.InvoiceNumber);
                    content.CloseElement();
                    content.OpenElement(191, "small");
                    content.AddContent(192, InvoiceAuditSummary(invoice));
                    content.CloseElement();
                    content.CloseElement();
                    content.OpenElement(194, "span");
                    content.OpenElement(195, "strong");
                    content.AddContent(196, CurrencyDisplay.Format(invoice.GrandTotal));
                    content.CloseElement();
                    content.OpenElement(198, "small");
                    content.AddContent(199, $"{invoice.ItemCount} item(s) | {invoice.PaymentStatus}");
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
            }
            content.CloseElement();

            // While a detail fetch runs, a progress bar replaces the detail panel. The previous
            // selection reappears if the fetch fails.
            if (_isLoadingInvoiceDetail)
            {
                content.OpenComponent<MudProgressLinear>(200);
                content.AddComponentParameter(201, "Indeterminate", true);
                content.AddComponentParameter(202, "Color", Color.Primary);
                content.CloseComponent();
            }
            else if (_selectedInvoice != null)
            {
                // Copied to a local so the ChildContent lambdas, which run later when each MudText
                // renders, see this render's invoice rather than a field that may have changed.
                var selected = _selectedInvoice;
                content.OpenElement(203, "div");
                content.AddAttribute(204, "class", "shift-report-section");
                content.OpenElement(205, "div");
                content.AddAttribute(206, "class", "shift-invoice-detail-head");
                content.OpenElement(207, "div");
                content.OpenComponent<MudText>(208);
                content.AddComponentParameter(209, "Typo", Typo.subtitle2);
                content.AddAttribute(210, "ChildContent", (RenderFragment)(text => text.AddContent(211, selected.InvoiceNumber)));
                content.CloseComponent();
                content.OpenComponent<MudText>(213);
                content.AddComponentParameter(214, "Typo", Typo.button);
                content.AddComponentParameter(215, "Color", Color.Secondary);
                content.AddAttribute(216, "ChildContent", (RenderFragment)(text => text.AddContent(217, InvoiceAuditSummary(selected))));
                content.CloseComponent();
                content.CloseElement();
                content.OpenElement(219, "div");
                content.AddAttribute(220, "class", "shift-invoice-actions");
                content.OpenElement(221, "strong");
                content.AddContent(222, CurrencyDisplay.Format(selected.GrandTotal));
                content.CloseElement();
                content.OpenComponent<MudButton>(224);
                content.AddComponentParameter(225, "Variant", Variant.Outlined);
                content.AddComponentParameter(226, "Color", Color.Primary);
                content.AddComponentParameter(227, "Size", Size.Small);
                content.AddComponentParameter(228, "StartIcon", Icons.Material.Filled.Print);
                // Opens the receipt dialog for the invoice currently held in _selectedInvoice.
                content.AddComponentParameter(229, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSelectedInvoiceReceiptAsync));
                content.AddAttribute(230, "ChildContent", (RenderFragment)(text => text.AddContent(231, "Receipt")));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(233, "div");
                content.AddAttribute(234, "class", "shift-invoice-items");
                // Each line shows the display name, then "quantity x unit price", with the line
                // total on the right. The total comes from the DTO and is not recomputed here.
                foreach (var item in selected.Items)
                {
                    content.OpenElement(235, "div");
                    content.OpenElement(236, "span");
                    content.OpenElement(237, "strong");
                    content.AddContent(238, DisplayItemName(item));
                    content.CloseElement();
                    content.OpenElement(240, "small");
                    content.AddContent(241, $"{item.Quantity} x {CurrencyDisplay.Format(item.UnitPrice)}");
                    content.CloseElement();
                    content.CloseElement();
                    content.OpenElement(243, "strong");
                    content.AddContent(244, CurrencyDisplay.Format(item.LineTotal));
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();

                content.OpenElement(246, "div");
                content.AddAttribute(247, "class", "shift-invoice-totals");
                content.OpenElement(248, "div");
                content.AddMarkupContent(249, "<span>Sub total</span>");
                content.OpenElement(250, "strong");
                content.AddContent(251, CurrencyDisplay.Format(selected.SubTotal));
                content.CloseElement();
                content.CloseElement();
                content.OpenElement(253, "div");
                content.AddMarkupContent(254, "<span>Discount</span>");
                content.OpenElement(255, "strong");
                content.AddContent(256, CurrencyDisplay.Format(selected.Discount));
                content.CloseElement();
                content.CloseElement();
                // The coupon tile appears only for invoices with a non-blank coupon code, so the
                // totals grid has three or four tiles.
                if (!string.IsNullOrWhiteSpace(selected.CouponCode))
                {
                    content.OpenElement(257, "div");
                    content.AddMarkupContent(258, "<span>Coupon</span>");
                    content.OpenElement(259, "strong");
                    content.AddContent(260, selected.CouponCode);
                    content.CloseElement();
                    content.CloseElement();
                }
                content.OpenElement(261, "div");
                content.AddMarkupContent(262, "<span>Tax</span>");
                content.OpenElement(263, "strong");
                content.AddContent(264, CurrencyDisplay.Format(selected.Tax));
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
            }

            // Shift notes appear last, as an info alert, and only when non-blank.
            if (!string.IsNullOrWhiteSpace(Shift.Notes))
            {
                content.OpenComponent<MudAlert>(265);
                content.AddComponentParameter(266, "Severity", Severity.Info);
                content.AddComponentParameter(267, "Dense", true);
                content.AddAttribute(268, "ChildContent", (RenderFragment)(text => text.AddContent(269, Shift.Notes)));
                content.CloseComponent();
            }
            content.CloseElement();
        }));
        // Four actions: Close; Copy, which writes a plain-text summary to the clipboard; Export
        // CSV; and Print, which builds HTML for a separate print window.
        builder.AddAttribute(270, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(271);
            actions.AddComponentParameter(272, "Variant", Variant.Text);
            actions.AddComponentParameter(273, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            actions.AddAttribute(274, "ChildContent", (RenderFragment)(text => text.AddContent(275, "Close")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(277);
            actions.AddComponentParameter(278, "Variant", Variant.Outlined);
            actions.AddComponentParameter(279, "Color", Color.Primary);
            actions.AddComponentParameter(280, "StartIcon", Icons.Material.Filled.ContentCopy);
            actions.AddComponentParameter(281, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySummaryAsync));
            actions.AddAttribute(282, "ChildContent", (RenderFragment)(text => text.AddContent(283, "Copy")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(285);
            actions.AddComponentParameter(286, "Variant", Variant.Outlined);
            actions.AddComponentParameter(287, "Color", Color.Primary);
            actions.AddComponentParameter(288, "StartIcon", Icons.Material.Filled.Download);
            actions.AddComponentParameter(289, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadCsvAsync));
            actions.AddAttribute(290, "ChildContent", (RenderFragment)(text => text.AddContent(291, "Export CSV")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(293);
            actions.AddComponentParameter(294, "Variant", Variant.Filled);
            actions.AddComponentParameter(295, "Color", Color.Primary);
            actions.AddComponentParameter(296, "StartIcon", Icons.Material.Filled.Print);
            actions.AddComponentParameter(297, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
            actions.AddAttribute(298, "ChildContent", (RenderFragment)(text => text.AddContent(299, "Print")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        // The style block is emitted after the dialog, so the classes above are in the page
        // whenever this component renders.
        builder.AddMarkupContent(301, DialogStyles);
    }

    /// <summary>
    /// Loads the bills once when the dialog opens. Blazor renders after this method's first await,
    /// which is when the loading bar appears.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadShiftInvoicesAsync();
    }

    /// <summary>
    /// Dismisses the dialog without returning a result.
    /// </summary>
    private void Close() => MudDialog.Close();

    /// <summary>
    /// Replaces _shiftInvoices with the server's list for this shift. On failure it records an
    /// error instead. The first render of the list, error or empty state depends on the fields set
    /// here.
    /// </summary>
    private async Task LoadShiftInvoicesAsync()
    {
        // A shift whose Id holds no int has nothing to query. The error is set and no request is
        // made, so the loading flag is never raised.
        if (Shift.Id is not int shiftId)
        {
            _invoiceError = "Shift invoices cannot be loaded because the shift has not been saved yet.";
            return;
        }

        // Raising the flag and clearing the old error before the await lets the re-render during
        // the await show the progress bar.
        _isLoadingInvoices = true;
        _invoiceError = null;

        try
        {
            var result = await InvoicesApiClient.GetByShiftAsync(shiftId);
            if (!result.IsSuccess)
            {
                // On an unsuccessful result, the list and the selection are cleared. This keeps
                // the detail panel from showing a bill that is no longer listed. The server
                // message is used when present.
                _invoiceError = result.ErrorMessage ?? "Unable to load shift invoices.";
                _shiftInvoices = new();
                _selectedInvoice = null;
                return;
            }

            // A successful result with null Data counts as an empty list.
            _shiftInvoices = result.Data ?? new();
            // Keeps the open bill only if its Id is still among the reloaded invoices. For
            // example, if bill 12 was open and the reload returns Ids 10 and 11, the selection is
            // dropped.
            if (_selectedInvoice != null && _shiftInvoices.All(invoice => invoice.Id != _selectedInvoice.Id))
            {
                _selectedInvoice = null;
            }
        }
        finally
        {
            // Runs even when the client throws, so the bar never sticks. The exception itself
            // still propagates and leaves _invoiceError unchanged.
            _isLoadingInvoices = false;
        }
    }

    /// <summary>
    /// Fetches full detail for one bill. _selectedInvoice changes only on success, so a failure
    /// keeps the previous selection and shows a snackbar warning instead.
    /// </summary>
    private async Task SelectInvoiceAsync(int invoiceId)
    {
        _isLoadingInvoiceDetail = true;
        try
        {
            var result = await InvoicesApiClient.GetByIdAsync(invoiceId);
            // A successful result with no data is handled the same way as a failure.
            if (!result.IsSuccess || result.Data == null)
            {
                Snackbar.Add(result.ErrorMessage ?? "Unable to load invoice detail.", Severity.Warning);
                return;
            }

            _selectedInvoice = result.Data;
        }
        finally
        {
            _isLoadingInvoiceDetail = false;
        }
    }

    /// <summary>
    /// Does nothing when no bill is selected. Otherwise it opens InvoiceReceiptDialog extra-large
    /// and full width, passing the detail DTO as its Invoice parameter.
    /// </summary>
    private async Task OpenSelectedInvoiceReceiptAsync()
    {
        if (_selectedInvoice == null)
        {
            return;
        }

        var parameters = new DialogParameters<InvoiceReceiptDialog>
        {
            { dialog => dialog.Invoice, _selectedInvoice }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraLarge,
            FullWidth = true
        };

        await DialogService.ShowAsync<InvoiceReceiptDialog>("Invoice Receipt", parameters, options);
    }

    /// <summary>
    /// Hands the title and the generated HTML to the page's posPrint.printHtml script function,
    /// which returns a bool. A false result is reported to the user as a blocked popup, and no
    /// success message is shown.
    /// </summary>
    private async Task PrintAsync()
    {
        var opened = await JSRuntime.InvokeAsync<bool>("posPrint.printHtml", $"Shift Report {Shift.ShiftNumber}", BuildPrintHtml());
        if (!opened)
        {
            Snackbar.Add("Browser blocked the print window. Allow popups and try again.", Severity.Warning);
            return;
        }

        Snackbar.Add("Shift report opened for printing.", Severity.Success);
    }

    /// <summary>
    /// Sends the CSV text to posPrint.downloadText with a UTF-8 CSV content type. The file name is
    /// the sanitized shift number plus "-shift-report.csv", so shift "S/01" downloads as
    /// "S-01-shift-report.csv" on platforms where '/' is invalid.
    /// </summary>
    private async Task DownloadCsvAsync()
    {
        await JSRuntime.InvokeVoidAsync(
            "posPrint.downloadText",
            $"{SafeFileName(Shift.ShiftNumber)}-shift-report.csv",
            BuildCsv(),
            "text/csv;charset=utf-8");
    }

    /// <summary>
    /// Copies the plain-text summary through posPrint.copyText. The success snackbar appears once
    /// the call returns, without checking any result.
    /// </summary>
    private async Task CopySummaryAsync()
    {
        await JSRuntime.InvokeVoidAsync("posPrint.copyText", BuildTextSummary());
        Snackbar.Add("Shift report copied.", Severity.Success);
    }

    /// <summary>
    /// Builds a standalone HTML document body for printing. Every text value goes through Html to
    /// be entity-encoded. Only the OpenParkedBills and ItemCount numbers are appended raw. The
    /// sections mirror the dialog: header, summary, settlement, optional reconciliation, optional
    /// invoices and optional notes.
    /// </summary>
    private string BuildPrintHtml()
    {
        var html = new System.Text.StringBuilder();
        // The shift-report-print, box, grid and note classes used in this HTML are not defined in
        // DialogStyles.
        html.Append("<main class=\"shift-report-print\">");
        html.Append("<header><div>");
        html.Append("<h1>Shift Report</h1>");
        html.Append("<p>").Append(Html(Shift.ShiftNumber)).Append(" | ").Append(Html(Shift.OutletName)).Append("</p>");
        html.Append("<p>Opened ").Append(Html(FormatDate(Shift.OpenedAt))).Append(" | Closed ").Append(Html(FormatDate(Shift.ClosedAt))).Append("</p>");
        html.Append("</div><div class=\"print-badge\">").Append(Html(Shift.Status)).Append("</div></header>");

        html.Append("<section class=\"section\"><h2>Summary</h2><div class=\"grid\">");
        html.Append(PrintBox("Invoices", Shift.InvoiceCount.ToString()));
        html.Append(PrintBox("Total Sales", CurrencyDisplay.Format(Shift.TotalSales)));
        html.Append(PrintBox("Expected Cash", CurrencyDisplay.Format(Shift.ExpectedCash)));
        html.Append(PrintBox("Opening Cash", CurrencyDisplay.Format(Shift.OpeningCash)));
        html.Append(PrintBox("Counted Cash", CurrencyDisplay.Format(Shift.CountedCash)));
        html.Append(PrintBox("Variance", CurrencyDisplay.Format(Shift.CashVariance)));
        html.Append("</div></section>");

        html.Append("<section class=\"section\"><h2>Payment Settlement</h2><table>");
        html.Append("<thead><tr><th>Mode</th><th>Amount</th></tr></thead><tbody>");
        html.Append("<tr><td>Cash</td><td>").Append(Html(CurrencyDisplay.Format(Shift.CashSales))).Append("</td></tr>");
        html.Append("<tr><td>Card</td><td>").Append(Html(CurrencyDisplay.Format(Shift.CardSales))).Append("</td></tr>");
        html.Append("<tr><td>UPI</td><td>").Append(Html(CurrencyDisplay.Format(Shift.UpiSales))).Append("</td></tr>");
        html.Append("<tr><td>Credit / Due</td><td>").Append(Html(CurrencyDisplay.Format(Shift.CreditSales))).Append("</td></tr>");
        // Appended unencoded because it is a count, not text.
        html.Append("<tr><td>Open parked bills</td><td>").Append(Shift.OpenParkedBills).Append("</td></tr>");
        html.Append("</tbody></table></section>");

        // Unlike the dialog table, the printed reconciliation table has a fifth Note column
        // instead of showing the note under the label.
        if (Shift.ReconciliationLines.Count > 0)
        {
            html.Append("<section class=\"section\"><h2>Shift End Reconciliation</h2><table>");
            html.Append("<thead><tr><th>Mode</th><th>System</th><th>Manual</th><th>Difference</th><th>Note</th></tr></thead><tbody>");
            foreach (var line in OrderedReconciliationLines)
            {
                html.Append("<tr><td>").Append(Html(ReconciliationLabel(line))).Append("</td>");
                html.Append("<td>").Append(Html(CurrencyDisplay.Format(line.SystemAmount))).Append("</td>");
                html.Append("<td>").Append(Html(CurrencyDisplay.Format(line.ManualAmount))).Append("</td>");
                html.Append("<td>").Append(Html(CurrencyDisplay.Format(line.Difference))).Append("</td>");
                html.Append("<td>").Append(Html(line.Note)).Append("</td></tr>");
            }
            html.Append("<tr><td><strong>Total difference</strong></td><td></td><td></td><td><strong>")
                .Append(Html(CurrencyDisplay.Format(ReconciliationTotalDifference)))
                .Append("</strong></td><td></td></tr>");
            html.Append("</tbody></table></section>");
        }

        // The invoice table comes from the loaded list. A failed or empty load simply omits this
        // section.
        if (_shiftInvoices.Count > 0)
        {
            html.Append("<section class=\"section\"><h2>Invoices</h2><table>");
            html.Append("<thead><tr><th>Invoice</th><th>Time</th><th>Customer</th><th>Items</th><th>Total</th></tr></thead><tbody>");
            foreach (var invoice in _shiftInvoices)
            {
                html.Append("<tr><td>").Append(Html(invoice.InvoiceNumber)).Append("</td>");
                // Invoice times are converted to local time and shown without the year.
                html.Append("<td>").Append(Html(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM HH:mm"))).Append("</td>");
                html.Append("<td>").Append(Html(invoice.CustomerName)).Append("</td>");
                html.Append("<td>").Append(invoice.ItemCount).Append("</td>");
                html.Append("<td>").Append(Html(CurrencyDisplay.Format(invoice.GrandTotal))).Append("</td></tr>");
            }
            html.Append("</tbody></table></section>");
        }

        if (!string.IsNullOrWhiteSpace(Shift.Notes))
        {
            html.Append("<section class=\"section\"><h2>Notes</h2><div class=\"note\">");
            html.Append(Html(Shift.Notes));
            html.Append("</div></section>");
        }

        // The footer stamps the local time at which the HTML was built, not a time taken from the
        // shift.
        html.Append("<footer>Generated ").Append(Html(DateTime.Now.ToString("dd MMM yyyy HH:mm"))).Append("</footer></main>");
        return html.ToString();
    }

    /// <summary>
    /// Produces CSV text with CRLF line endings and up to three blocks separated by a blank line.
    /// The first block holds Metric/Value pairs. The reconciliation block appears only if there are
    /// lines, and the invoice block only if invoices are loaded.
    /// </summary>
    private string BuildCsv()
    {
        // Amounts are written with the "0.00" format, with no currency symbol and no grouping, so
        // 1234.5 becomes "1234.50" in a culture that uses '.' as the decimal separator. A null
        // Notes value becomes an empty string.
        var rows = new (string Key, string Value)[]
        {
            ("Shift Number", Shift.ShiftNumber),
            ("Outlet", Shift.OutletName),
            ("Status", Shift.Status),
            ("Opened", FormatDate(Shift.OpenedAt)),
            ("Closed", FormatDate(Shift.ClosedAt)),
            ("Invoices", Shift.InvoiceCount.ToString()),
            ("Opening Cash", Shift.OpeningCash.ToString("0.00")),
            ("Cash Sales", Shift.CashSales.ToString("0.00")),
            ("Card Sales", Shift.CardSales.ToString("0.00")),
            ("UPI Sales", Shift.UpiSales.ToString("0.00")),
            ("Credit Sales", Shift.CreditSales.ToString("0.00")),
            ("Total Sales", Shift.TotalSales.ToString("0.00")),
            ("Expected Cash", Shift.ExpectedCash.ToString("0.00")),
            ("Counted Cash", Shift.CountedCash.ToString("0.00")),
            ("Cash Variance", Shift.CashVariance.ToString("0.00")),
            ("Open Parked Bills", Shift.OpenParkedBills.ToString()),
            ("Notes", Shift.Notes ?? string.Empty)
        };

        // Every key and value is quoted through Csv, so commas or quotes inside names and notes do
        // not split columns.
        var csv = "Metric,Value\r\n" + string.Join("\r\n", rows.Select(row => $"{Csv(row.Key)},{Csv(row.Value)}"));

        if (Shift.ReconciliationLines.Count > 0)
        {
            // Reconciliation amounts are inserted with the same "0.00" format but without Csv
            // quoting. Only the label and the note are quoted.
            csv += "\r\n\r\nShift End Reconciliation\r\nMode,System Amount,Manual Amount,Difference,Note\r\n" +
                   string.Join("\r\n", OrderedReconciliationLines.Select(line =>
                       $"{Csv(ReconciliationLabel(line))},{line.SystemAmount:0.00},{line.ManualAmount:0.00},{line.Difference:0.00},{Csv(line.Note)}"));
        }

        if (_shiftInvoices.Count > 0)
        {
            // Invoice rows carry the year in the date, plus service mode and payment status, which
            // the printed table omits. Text fields are quoted, while the item count and the total
            // are written bare.
            var invoiceRows = _shiftInvoices.Select(invoice =>
                $"{Csv(invoice.InvoiceNumber)},{Csv(invoice.InvoiceDate.ToLocalTime().ToString("dd MMM yyyy HH:mm"))},{Csv(invoice.CustomerName)},{Csv(invoice.ServiceMode)},{invoice.ItemCount},{Csv(invoice.PaymentStatus.ToString())},{invoice.GrandTotal:0.00}");
            csv += "\r\n\r\nInvoices\r\nInvoice,Date,Customer,Service Mode,Items,Status,Total\r\n" + string.Join("\r\n", invoiceRows);
        }

        return csv;
    }

    /// <summary>
    /// Produces a plain-text summary with one "Label: value" line per metric, joined with the
    /// platform's newline. The reconciliation difference is always included, showing a formatted
    /// zero when there are no lines, and a null Notes value leaves "Notes: " with nothing after it.
    /// </summary>
    private string BuildTextSummary()
    {
        return string.Join(Environment.NewLine, new[]
        {
            $"Shift Report: {Shift.ShiftNumber}",
            $"Outlet: {Shift.OutletName}",
            $"Status: {Shift.Status}",
            $"Opened: {FormatDate(Shift.OpenedAt)}",
            $"Closed: {FormatDate(Shift.ClosedAt)}",
            $"Invoices: {Shift.InvoiceCount}",
            $"Total Sales: {CurrencyDisplay.Format(Shift.TotalSales)}",
            $"Expected Cash: {CurrencyDisplay.Format(Shift.ExpectedCash)}",
            $"Counted Cash: {CurrencyDisplay.Format(Shift.CountedCash)}",
            $"Variance: {CurrencyDisplay.Format(Shift.CashVariance)}",
            $"Cash/Card/UPI/Credit: {CurrencyDisplay.Format(Shift.CashSales)} / {CurrencyDisplay.Format(Shift.CardSales)} / {CurrencyDisplay.Format(Shift.UpiSales)} / {CurrencyDisplay.Format(Shift.CreditSales)}",
            $"Reconciliation Difference: {CurrencyDisplay.Format(ReconciliationTotalDifference)}",
            $"Open Parked Bills: {Shift.OpenParkedBills}",
            $"Notes: {Shift.Notes}"
        });
    }

    /// <summary>
    /// A null date renders as "-". Otherwise it is converted to local time and shown with a 12-hour
    /// clock and AM/PM marker. A DateTime of Unspecified kind is treated as UTC by ToLocalTime.
    /// </summary>
    private static string FormatDate(DateTime? value) =>
        value?.ToLocalTime().ToString("dd MMM yyyy hh:mm tt") ?? "-";

    /// <summary>
    /// Produces one summary box for the print HTML, with both label and value encoded.
    /// </summary>
    private static string PrintBox(string label, string value) =>
        "<div class=\"box\"><span>" + Html(label) + "</span><strong>" + Html(value) + "</strong></div>";

    /// <summary>
    /// Entity-encodes text for the print HTML. A null value becomes an empty string, so callers can
    /// pass optional fields directly.
    /// </summary>
    private static string Html(string? value) => System.Net.WebUtility.HtmlEncode(value ?? string.Empty);

    /// <summary>
    /// Always wraps the value in double quotes, even when it has no comma, and doubles any quote
    /// inside. For example, a"b becomes "a""b", and null becomes "".
    /// </summary>
    private static string Csv(string? value)
    {
        var safe = value ?? string.Empty;
        return "\"" + safe.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Replaces each character that the current platform disallows in file names with '-'. The set
    /// of disallowed characters differs by operating system, so the same shift number can yield
    /// different file names on different hosts.
    /// </summary>
    private static string SafeFileName(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return string.Concat(value.Select(ch => invalid.Contains(ch) ? '-' : ch));
    }

    /// <summary>
    /// Picks the name printed on the receipt when it is set. Otherwise it uses the product name,
    /// adding the variant after " - " when one exists, so "Tea" with variant "Large" shows as "Tea
    /// - Large".
    /// </summary>
    private static string DisplayItemName(InvoiceItemDto item)
    {
        if (!string.IsNullOrWhiteSpace(item.ReceiptItemName))
        {
            return item.ReceiptItemName;
        }

        return string.IsNullOrWhiteSpace(item.VariantName)
            ? item.ProductName
            : $"{item.ProductName} - {item.VariantName}";
    }

    /// <summary>
    /// Builds the secondary line shown under each bill: local time, customer and service mode, then
    /// "Return" and "Coupon &lt;code&gt;" only when they apply, all joined with " | ". Blank
    /// customer or service mode values still take a slot, leaving adjacent separators.
    /// </summary>
    private static string InvoiceAuditSummary(InvoiceListDto invoice)
    {
        var parts = new List<string>
        {
            invoice.InvoiceDate.ToLocalTime().ToString("dd MMM HH:mm"),
            invoice.CustomerName,
            invoice.ServiceMode
        };

        if (invoice.IsSalesReturn)
        {
            parts.Add("Return");
        }

        if (!string.IsNullOrWhiteSpace(invoice.CouponCode))
        {
            parts.Add($"Coupon {invoice.CouponCode}");
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Uses PaymentLabel when it is non-blank and falls back to the raw PaymentMode. This fallback
    /// is shared by the dialog, the print output and the CSV.
    /// </summary>
    private static string ReconciliationLabel(ShiftReconciliationLineDto line) =>
        string.IsNullOrWhiteSpace(line.PaymentLabel) ? line.PaymentMode : line.PaymentLabel;

    /// <summary>
    /// Applies the same sign-to-class rule as VarianceClass to any amount. It is used for each
    /// reconciliation row and for the total row, so a difference of 0 renders uncoloured.
    /// </summary>
    private static string DifferenceClass(decimal value) => value > 0
        ? "shift-report-positive"
        : value < 0
            ? "shift-report-negative"
            : string.Empty;
}
