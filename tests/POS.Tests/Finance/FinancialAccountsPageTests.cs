using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

public sealed class FinancialAccountsPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    internal static IRenderedComponent<FinancialAccountsPage> Open(FinanceHost host, string tab)
    {
        var cut = host.Context.Render<FinancialAccountsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Cash in hand", cut.Markup));
        cut.FindAll(".finance-tabs button").First(b => b.TextContent.EndsWith(tab)).Click();
        return cut;
    }

    [Fact]
    public async Task Posts_a_funds_transfer()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Transfers");

        Set(cut.FindComponents<MudSelect<int>>(), "From account", 1);
        Set(cut.FindComponents<MudSelect<int>>(), "To account", 2);
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount", 5000m);
        Click(cut, "Post transfer");

        cut.WaitForAssertion(() => Assert.Contains("Fund transfer posted.", host.Snacks));
        var accounts = (await host.Http.GetFromJsonAsync<FinancialAccountSummaryDto>("api/financial-accounts"))!.Accounts;
        Assert.Equal((20030m - 5000m, 140000m + 5000m), (accounts.Single(a => a.Id == 1).Balance, accounts.Single(a => a.Id == 2).Balance));
    }

    [Fact]
    public async Task Refuses_an_unbalanced_journal()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Journals");
        var selects = cut.FindComponents<MudSelect<int>>();
        var amounts = cut.FindComponents<MudNumericField<decimal>>();
        await selects[0].InvokeAsync(() => selects[0].Instance.ValueChanged.InvokeAsync(6));
        await selects[1].InvokeAsync(() => selects[1].Instance.ValueChanged.InvokeAsync(1));
        await amounts[0].InvokeAsync(() => amounts[0].Instance.ValueChanged.InvokeAsync(1000m));
        await amounts[3].InvokeAsync(() => amounts[3].Instance.ValueChanged.InvokeAsync(900m));
        Click(cut, "Post journal");

        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("Debits (1000.00) must equal credits (900.00)")));
        Assert.Null(await host.StoredAsync("api/financial-accounts/journals"));
    }

    [Fact]
    public async Task Requests_a_period_close()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Periods");

        Set(cut.FindComponents<MudTextField<string>>(), "Period name", "Dec 2026");
        var close = cut.FindComponents<MudCheckBox<bool>>().First(x => x.Instance.Label == "Request close");
        await close.InvokeAsync(() => close.Instance.ValueChanged.InvokeAsync(true));
        Click(cut, "Save period");

        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.StartsWith("Close requested.")));
        async Task<AccountingPeriodDto> Saved() => (await host.Http.GetFromJsonAsync<AccountingWorkspaceDto>("api/financial-accounts/workspace"))!.Periods[^1];
        Assert.Equal(("Dec 2026", "Closed"), ((await Saved()).Name, (await Saved()).Status));

        cut.WaitForAssertion(() => cut.FindAll("tr").Last(r => r.TextContent.Contains("Dec 2026")).QuerySelector("button")!.Click());
        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.StartsWith("Closing cancelled.")));
        Assert.Equal("Open", (await Saved()).Status);
    }

    [Fact]
    public async Task Ledger_and_balance_sheet_totals_balance()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Reports");
        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Totals · difference ₹ 0.00", cut.Markup);
            Assert.Equal(2, cut.FindAll("tfoot th").Count(th => th.TextContent == "₹ 366,000.00"));
            Assert.Contains("₹ 210,000.00 Cr", cut.Markup);
        });

        Click(cut, "Balance sheet");
        cut.WaitForAssertion(() =>
        {
            var rows = cut.FindAll("tr").Select(r => r.TextContent).ToList();
            Assert.Contains(rows, r => r.Contains("Total assets") && r.Contains("₹ 177,500.00"));
            Assert.Contains(rows, r => r.Contains("Liabilities and equity") && r.Contains("₹ 177,500.00"));
            Assert.Contains(rows, r => r.Contains("Difference") && r.Contains("₹ 0.00"));
        });

        Click(cut, "Profit & loss");
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tr").Select(r => r.TextContent), r => r.Contains("Net profit") && r.Contains("₹ 112,000.00")));
    }

    [Fact]
    public async Task Receivables_are_graded_by_ageing_and_filtered_by_risk()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Reports");
        cut.WaitForAssertion(() => Assert.Contains("Ledger summary", cut.Markup));
        Click(cut, "Borrow / outstanding");

        cut.WaitForAssertion(() =>
        {
            Assert.Equal(["Critical", "Overdue"], cut.FindAll(".risk-badge").Select(x => x.TextContent).Order());
            Assert.Contains("60.0% of invoice balance", cut.Markup.Replace("<!--!-->", string.Empty));
        });

        var risk = cut.FindComponents<MudSelect<string>>().First(x => x.Instance.Label == "Risk");
        await risk.InvokeAsync(() => risk.Instance.ValueChanged.InvokeAsync("critical"));
        cut.WaitForAssertion(() => Assert.Equal(["Critical"], cut.FindAll(".risk-badge").Select(x => x.TextContent)));
    }
}

/// <summary>Collections change the stand-in's receivables, so they get a stand-in of their own.</summary>
public sealed class ReceivableCollectionTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    private static IRenderedComponent<FinancialAccountsPage> Open(FinanceHost host, string tab) => FinancialAccountsPageTests.Open(host, tab);

    [Fact]
    public async Task Collecting_a_balance_stops_without_success_when_an_invoice_fails()
    {
        await using var host = await SignedInAsync(standIn);
        // Two credit sales of Ravi Kumar (the stored reports' outstanding invoices point at them).
        var reports = await host.Http.GetFromJsonAsync<FinancialReportDto>("api/financial-accounts/reports");
        foreach (var outstanding in reports!.OutstandingInvoices.Where(x => x.CustomerName == "Ravi Kumar").OrderBy(x => x.InvoiceDate))
        {
            var sale = await host.Http.PostAsJsonAsync("api/invoices", new { outletId = 1, invoiceDate = outstanding.InvoiceDate, items = new[] { new { productId = 1, quantity = 1, unitPrice = outstanding.BalanceDue } } });
            outstanding.InvoiceId = (await sale.Content.ReadFromJsonAsync<InvoiceDetailDto>())!.Id;
        }

        await host.Http.PutAsJsonAsync("api/financial-accounts/reports", reports);
        var cut = Open(host, "Reports");
        cut.WaitForAssertion(() => Assert.Contains("Ledger summary", cut.Markup));
        Click(cut, "Borrow / outstanding");

        // The newer invoice is settled elsewhere after the page loaded: the stand-in has no balance due on it.
        var (older, newer) = (reports.OutstandingInvoices.First(x => x.InvoiceNumber == "INV-0990"), reports.OutstandingInvoices.First(x => x.InvoiceNumber == "INV-1001"));
        await host.Http.PostAsJsonAsync($"api/invoices/{newer.InvoiceId}/payments", new { amount = newer.BalanceDue, method = 1 });

        cut.FindAll(".mud-paper").First(p => p.TextContent.Contains("Ravi Kumar"))
            .QuerySelectorAll("button").First(b => b.TextContent.Contains("Collect balance")).Click();
        var dialog = host.Dialogs;
        dialog.WaitForAssertion(() => Assert.Contains("2 outstanding invoice(s)", dialog.Markup));
        dialog.FindAll("button").First(b => b.TextContent.Trim() == "Collect").Click();

        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("has no balance due")));
        Assert.DoesNotContain("Collection allocated to the oldest outstanding invoices first.", host.Snacks);
        Assert.Equal(older.BalanceDue, (await host.Http.GetFromJsonAsync<InvoiceDetailDto>($"api/invoices/{older.InvoiceId}"))!.PaidAmount);
    }
}
