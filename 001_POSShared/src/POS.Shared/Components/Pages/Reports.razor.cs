/*
 * Filters, sorts and pages the outstanding customer receivables and jobsheets on the financial
 * accounts page, and records customer payments against open invoices. Both filtered views read the
 * same search, risk and sort fields, and the paging properties re-run the customer filter on every
 * read. The search, risk and sort handlers reset to page 1 and collapse any expanded customer. The
 * collection methods open a settlement dialog, post payments through the invoices API, then reload
 * the workspace and reports, with a busy flag set for the duration.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class FinancialAccountsPage : ComponentBase
{
    private IEnumerable<PartyAgeingRowDto> FilteredOutstandingCustomers
    {
        get
        {
            var rows = _reports.Receivables.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(_outstandingSearch))
            {
                var search = _outstandingSearch.Trim();
                // A customer matches on party name, on its account number, or on any of its
                // outstanding invoices by invoice number, phone or outlet.
                rows = rows.Where(x =>
                    x.PartyName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || CustomerAccountNumber(x.PartyId).Contains(search, StringComparison.OrdinalIgnoreCase)
                    || _reports.OutstandingInvoices.Any(i => i.PartyId == x.PartyId
                        && (i.InvoiceNumber.Contains(search, StringComparison.OrdinalIgnoreCase)
                            || i.PhoneNumber.Contains(search, StringComparison.OrdinalIgnoreCase)
                            || i.OutletName.Contains(search, StringComparison.OrdinalIgnoreCase))));
            }

            // "current" needs a positive total with every ageing bucket at zero, "overdue" needs
            // any bucket above zero, and "critical" looks only at the over-90 bucket. Any other
            // value, including null, leaves rows unfiltered. For example, Days1To30 = 50 with
            // Over90Days = 0 counts as overdue but not critical.
            rows = _outstandingRisk switch
            {
                var risk when risk == "current" => rows.Where(x => x.Total > 0
                    && x.Days1To30 + x.Days31To60 + x.Days61To90 + x.Over90Days == 0),
                var risk when risk == "overdue" => rows.Where(x =>
                    x.Days1To30 + x.Days31To60 + x.Days61To90 + x.Over90Days > 0),
                var risk when risk == "critical" => rows.Where(x => x.Over90Days > 0),
                _ => rows
            };

            // "oldest" ranks by amount over 90 days, then 61–90 days, then total, not by date. Any
            // other sort value puts the customer with the most recent outstanding invoice first.
            // Customers with no invoices get DateTime.MinValue and fall to the end, and ties go to
            // the higher PartyId.
            return (IEnumerable<PartyAgeingRowDto>)(_outstandingSort switch
            {
                "name" => rows.OrderBy(x => x.PartyName),
                "oldest" => rows.OrderByDescending(x => x.Over90Days)
                    .ThenByDescending(x => x.Days61To90).ThenByDescending(x => x.Total),
                var sort when sort == "balance" => rows.OrderByDescending(x => x.Total).ThenBy(x => x.PartyName),
                _ => rows.OrderByDescending(x => _reports.OutstandingInvoices.Where(i => i.PartyId == x.PartyId)
                    .Select(i => (DateTime?)i.InvoiceDate).Max() ?? DateTime.MinValue).ThenByDescending(x => x.PartyId)
            });
        }
    }

    private IEnumerable<OutstandingJobsheetDto> FilteredOutstandingJobsheets
    {
        get
        {
            var rows = _reports.OutstandingJobsheets.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(_outstandingSearch))
            {
                var search = _outstandingSearch.Trim();
                rows = rows.Where(x => x.CustomerName.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || x.PhoneNumber.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || x.JobsheetNumber.Contains(search, StringComparison.OrdinalIgnoreCase)
                    || x.OutletName.Contains(search, StringComparison.OrdinalIgnoreCase));
            }

            // Risk is measured in whole days from the due date to the report end date, or to today
            // when no end date is set. For example, asOf 10 Mar with due 5 Mar gives 5 days:
            // overdue but not critical. A jobsheet due today is current.
            var asOf = (_to ?? DateTime.Today).Date;
            rows = _outstandingRisk switch
            {
                "current" => rows.Where(x => (asOf - x.DueDate.Date).Days <= 0),
                "overdue" => rows.Where(x => (asOf - x.DueDate.Date).Days > 0),
                "critical" => rows.Where(x => (asOf - x.DueDate.Date).Days > 90),
                _ => rows
            };

            // Unlike the customer list, "oldest" here sorts by earliest DeliveredAt ascending.
            return _outstandingSort switch
            {
                "name" => rows.OrderBy(x => x.CustomerName),
                "oldest" => rows.OrderBy(x => x.DeliveredAt),
                "balance" => rows.OrderByDescending(x => x.BalanceDue).ThenByDescending(x => x.DeliveredAt),
                _ => rows.OrderByDescending(x => x.DeliveredAt).ThenByDescending(x => x.JobsheetId)
            };
        }
    }

    /// <summary>
    /// Each read re-evaluates the whole filter and sort.
    /// </summary>
    private int FilteredOutstandingCount => FilteredOutstandingCustomers.Count();
    /// <summary>
    /// This always returns at least one page, so an empty list still shows page 1. With 45 rows and
    /// a page size of 20, it gives ceil(2.25) = 3 pages.
    /// </summary>
    private int OutstandingTotalPages => Math.Max(1, (int)Math.Ceiling(FilteredOutstandingCount / (decimal)OutstandingPageSize));
    private IEnumerable<PartyAgeingRowDto> PagedOutstandingCustomers => FilteredOutstandingCustomers
        .Skip((_outstandingPage - 1) * OutstandingPageSize).Take(OutstandingPageSize);
    /// <summary>
    /// With 45 rows on page 3 at size 20, the range runs from 41 to min(60, 45) = 45. An empty list
    /// gives 0 for both start and end.
    /// </summary>
    private int OutstandingRangeStart => FilteredOutstandingCount == 0 ? 0 : (_outstandingPage - 1) * OutstandingPageSize + 1;
    private int OutstandingRangeEnd => Math.Min(_outstandingPage * OutstandingPageSize, FilteredOutstandingCount);

    /// <summary>
    /// A null value is stored as empty text, so the search filter is skipped.
    /// </summary>
    private void OutstandingSearchChanged(string value) { _outstandingSearch = value ?? string.Empty; ResetOutstandingPage(); }
    private void OutstandingRiskChanged(string value) { _outstandingRisk = value; ResetOutstandingPage(); }
    private void OutstandingSortChanged(string value) { _outstandingSort = value; ResetOutstandingPage(); }
    private void ResetOutstandingPage() { _outstandingPage = 1; _expandedCustomerId = null; }
    private void PreviousOutstandingPage()
    {
        if (_outstandingPage <= 1) return;
        _outstandingPage--;
        _expandedCustomerId = null;
    }
    private void NextOutstandingPage()
    {
        // The upper bound uses the live page count, which shrinks as the filters narrow.
        if (_outstandingPage >= OutstandingTotalPages) return;
        _outstandingPage++;
        _expandedCustomerId = null;
    }
    private bool IsCustomerExpanded(int partyId) => _expandedCustomerId == partyId;
    /// <summary>
    /// Only one customer can be expanded at a time. Toggling the open customer again closes it.
    /// </summary>
    private void ToggleCustomer(int partyId) => _expandedCustomerId = _expandedCustomerId == partyId ? null : partyId;

    /// <summary>
    /// Takes the first letter of at most two words, so "ravi kumar sharma" gives "RK". A null name
    /// gives "?", and a blank name gives empty text.
    /// </summary>
    private static string CustomerInitials(string name) => string.Concat((name ?? "?")
        .Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x => char.ToUpperInvariant(x[0])));

    /// <summary>
    /// Any over-90 balance wins over the other buckets. Unlike the "current" filter, rows with a
    /// zero total also fall to "Current" here.
    /// </summary>
    private static string CustomerRiskLabel(PartyAgeingRowDto row) =>
        row.Over90Days > 0 ? "Critical" : row.Days1To30 + row.Days31To60 + row.Days61To90 > 0 ? "Overdue" : "Current";

    private static string CustomerRiskClass(PartyAgeingRowDto row) =>
        row.Over90Days > 0 ? "critical" : row.Days1To30 + row.Days31To60 + row.Days61To90 > 0 ? "overdue" : "current";

    /// <summary>
    /// Newest invoice first, with InvoiceId breaking ties on the same date.
    /// </summary>
    private IEnumerable<OutstandingInvoiceDto> OutstandingInvoices(int partyId) =>
        _reports.OutstandingInvoices.Where(x => x.PartyId == partyId).OrderByDescending(x => x.InvoiceDate)
            .ThenByDescending(x => x.InvoiceId);

    private decimal TotalOverdue => _reports.Receivables.Sum(x =>
        x.Days1To30 + x.Days31To60 + x.Days61To90 + x.Over90Days);

    /// <summary>
    /// This total includes jobsheet balances, while OverduePercent uses invoice receivables only.
    /// </summary>
    private decimal TotalCustomerOutstanding => _reports.Receivables.Sum(x => x.Total)
        + _reports.OutstandingJobsheets.Sum(x => x.BalanceDue);
    /// <summary>
    /// Returns 0 when the receivable total is zero or negative, which avoids dividing by zero. An
    /// overdue amount of 2,500 on a total of 10,000 gives 25.
    /// </summary>
    private decimal OverduePercent => _reports.Receivables.Sum(x => x.Total) <= 0 ? 0
        : TotalOverdue * 100 / _reports.Receivables.Sum(x => x.Total);
    /// <summary>
    /// Phone and credit limit come from the customer's first outstanding invoice, so a customer
    /// with none shows neither.
    /// </summary>
    private OutstandingInvoiceDto? CustomerProfile(int partyId) =>
        _reports.OutstandingInvoices.FirstOrDefault(x => x.PartyId == partyId);
    private string CustomerPhone(int partyId) =>
        string.IsNullOrWhiteSpace(CustomerProfile(partyId)?.PhoneNumber) ? "No phone" : CustomerProfile(partyId)!.PhoneNumber;
    private string CreditUtilization(int partyId, decimal balance)
    {
        var limit = CustomerProfile(partyId)?.CreditLimit ?? 0;
        // The percentage is capped at 999. A limit of 10,000 with a balance of 4,500 shows "45%
        // used".
        return limit <= 0 ? "No credit limit set" : $"₹{limit:N2} limit · {Math.Min(999, balance * 100 / limit):N0}% used";
    }
    private string DueClass(OutstandingInvoiceDto invoice)
    {
        var asOf = (_to ?? DateTime.Today).Date;
        // Due before the as-of date is overdue, and due within the next three days (inclusive) is
        // due-soon.
        if (invoice.DueDate.Date < asOf) return "due-over";
        return invoice.DueDate.Date <= asOf.AddDays(3) ? "due-soon" : "due-current";
    }

    private Task DownloadCustomerStatement(PartyAgeingRowDto customer)
    {
        var invoices = OutstandingInvoices(customer.PartyId).ToList();
        // Text fields pass through Csv, while amounts and dates are written as they are. With no
        // invoices, the file holds only the header row.
        var csv = "Customer Account,Customer,Phone,Invoice,Invoice Date,Due Date,Invoice Total,Paid,Balance Due\n" +
            string.Join("\n", invoices.Select(x => $"{CustomerAccountNumber(customer.PartyId)},{Csv(customer.PartyName)},{Csv(x.PhoneNumber)},{Csv(x.InvoiceNumber)},{x.InvoiceDate:yyyy-MM-dd},{x.DueDate:yyyy-MM-dd},{x.InvoiceTotal},{x.PaidAmount},{x.BalanceDue}"));
        return DownloadCsv($"customer-statement-{CustomerAccountNumber(customer.PartyId)}-{DateTime.Today:yyyyMMdd}.csv", csv);
    }

    private async Task CollectCustomerBalance(PartyAgeingRowDto customer)
    {
        // Invoices are ordered by earliest due date, then invoice date, so the payment settles
        // those first.
        var invoices = OutstandingInvoices(customer.PartyId).OrderBy(x => x.DueDate).ThenBy(x => x.InvoiceDate).ToList();
        // With no open invoices, no dialog opens.
        if (invoices.Count == 0) return;

        var dialogResult = await DialogService.ShowAsync<Components.Dialogs.InvoiceSettlementDialog>(
            "Collect Customer Balance",
            new DialogParameters<Components.Dialogs.InvoiceSettlementDialog>
            {
                { d => d.InvoiceNumber, $"{invoices.Count} outstanding invoice(s)" },
                { d => d.CustomerName, customer.PartyName },
                { d => d.OutstandingAmount, customer.Total },
                { d => d.IsRefund, false },
                { d => d.SourceLabel, "POS customer account" }
            },
            new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        var result = await dialogResult.Result;
        // A cancelled dialog, or one returning another data type, exits before the busy flag is
        // set.
        if (result is null || result.Canceled || result.Data is not CollectInvoicePaymentDto settlement) return;

        _collectionBusy = true;
        await InvokeAsync(StateHasChanged);
        // The yield lets the busy state render before the API calls start.
        await Task.Yield();
        try
        {
            var remaining = settlement.Amount;
            var stopped = false;
            foreach (var invoice in invoices)
            {
                if (remaining <= 0) break;
                // Each invoice receives at most its own balance. Paying 1,500 against balances of
                // 1,000 and 800 posts 1,000, then 500. Any amount beyond all balances stays
                // unallocated.
                var amount = Math.Min(remaining, invoice.BalanceDue);
                var response = await InvoicesApi.CollectPaymentAsync(invoice.InvoiceId, new CollectInvoicePaymentDto
                {
                    Amount = amount, Method = settlement.Method, ReferenceNumber = settlement.ReferenceNumber
                });
                if (!response.IsSuccess)
                {
                    // Collection stops at the first failure. Payments already posted to earlier
                    // invoices remain.
                    Snackbar.Add(response.ErrorMessage ?? $"Collection stopped at {invoice.InvoiceNumber}.", Severity.Warning);
                    stopped = true;
                    break;
                }
                remaining -= amount;
            }
            if (!stopped) Snackbar.Add("Collection allocated to the oldest outstanding invoices first.", Severity.Success);
            // The reload runs even after a stop, so the partial payments show up.
            await LoadWorkspace(false);
            await LoadReports();
        }
        finally { _collectionBusy = false; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>
    /// A zero or negative id maps to AR-UNASSIGNED. Otherwise the id is padded to six digits, so 42
    /// becomes AR-000042.
    /// </summary>
    private static string CustomerAccountNumber(int partyId) => partyId <= 0 ? "AR-UNASSIGNED" : $"AR-{partyId:000000}";

    private async Task CollectOutstanding(OutstandingInvoiceDto invoice)
    {
        var dialogResult = await DialogService.ShowAsync<Components.Dialogs.InvoiceSettlementDialog>(
            "Collect Payment",
            new DialogParameters<Components.Dialogs.InvoiceSettlementDialog>
            {
                { dialog => dialog.InvoiceNumber, invoice.InvoiceNumber },
                { dialog => dialog.CustomerName, invoice.CustomerName },
                { dialog => dialog.OutstandingAmount, invoice.BalanceDue },
                { dialog => dialog.IsRefund, false },
                { dialog => dialog.SourceLabel, "POS invoice" }
            },
            new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        var result = await dialogResult.Result;
        if (result is null || result.Canceled || result.Data is not CollectInvoicePaymentDto settlement) return;
        _collectionBusy = true;
        await InvokeAsync(StateHasChanged);
        await Task.Yield();
        try
        {
            // The settlement returned by the dialog is posted unchanged against this single
            // invoice.
            var response = await InvoicesApi.CollectPaymentAsync(invoice.InvoiceId, settlement);
            if (!response.IsSuccess)
            {
                Snackbar.Add(response.ErrorMessage ?? "Unable to collect payment.", Severity.Warning);
                // A failure returns before the reload. The finally block still clears the busy
                // flag.
                return;
            }
            await LoadWorkspace(false);
            await LoadReports();
            Snackbar.Add($"Payment collected for {invoice.InvoiceNumber}. Customer outstanding and accounts were updated.", Severity.Success);
        }
        finally
        {
            _collectionBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}
