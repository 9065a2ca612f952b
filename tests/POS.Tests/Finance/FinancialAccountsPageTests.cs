/*
 * Opens FinancialAccountsPage on one of its tabs and checks a funds transfer, a refused unbalanced
 * journal, and a period-close request with its cancellation. Each is checked through the UI and
 * then through the stored data over HTTP. Open is also used by the report and ledger tests to
 * reach their tabs.
 */
using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

/// <summary>
/// The three tests share one StandInServer, and only the transfer moves balances on accounts 1 and
/// 2. That is why the transfer can assert its seeded starting figures as absolute numbers.
/// </summary>
public sealed class FinancialAccountsPageTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    internal static IRenderedComponent<FinancialAccountsPage> Open(FinanceHost host, string tab)
    {
        var cut = host.Context.Render<FinancialAccountsPage>();
        // Cash in hand is an account name; once it shows, the accounts have loaded and the tab
        // strip can be used.
        cut.WaitForAssertion(() => Assert.Contains("Cash in hand", cut.Markup));
        // Tab buttons are matched by how their text ends, so callers pass just the tab's name.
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
        // Account 1 goes from 21030 to 16030, and account 2 goes from 140000 to 145000.
        Assert.Equal((21030m - 5000m, 140000m + 5000m), (accounts.Single(a => a.Id == 1).Balance, accounts.Single(a => a.Id == 2).Balance));
    }

    [Fact]
    public async Task Refuses_an_unbalanced_journal()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = Open(host, "Journals");
        var selects = cut.FindComponents<MudSelect<int>>();
        var amounts = cut.FindComponents<MudNumericField<decimal>>();
        // Inputs are found by position. The first journal line debits account 6 and the second
        // credits account 1. amounts[3] is the second line's credit field, as the 900.00 credits
        // in the expected message shows.
        await selects[0].InvokeAsync(() => selects[0].Instance.ValueChanged.InvokeAsync(6));
        await selects[1].InvokeAsync(() => selects[1].Instance.ValueChanged.InvokeAsync(1));
        await amounts[0].InvokeAsync(() => amounts[0].Instance.ValueChanged.InvokeAsync(1000m));
        await amounts[3].InvokeAsync(() => amounts[3].Instance.ValueChanged.InvokeAsync(900m));
        Click(cut, "Post journal");

        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.Contains("Debits (1000.00) must equal credits (900.00)")));
        // Debits of 1000 against credits of 900 are refused. A null here means the journals read
        // returned a non-success status.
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
        // Periods[^1] is the newest period, and requesting a close is enough to make it Closed.
        Assert.Equal(("Dec 2026", "Closed"), ((await Saved()).Name, (await Saved()).Status));

        // The first button in the Dec 2026 row cancels the close. It is found inside
        // WaitForAssertion because the table re-renders after the save.
        cut.WaitForAssertion(() => cut.FindAll("tr").Last(r => r.TextContent.Contains("Dec 2026")).QuerySelector("button")!.Click());
        cut.WaitForAssertion(() => Assert.Contains(host.Snacks, x => x.StartsWith("Closing cancelled.")));
        Assert.Equal("Open", (await Saved()).Status);
    }
}
