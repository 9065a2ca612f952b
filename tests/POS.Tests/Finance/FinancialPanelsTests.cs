using System.Net.Http.Json;
using Bunit;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Dtos;
using POS.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

public sealed class FinancialPanelsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    private async Task<List<FinancialAccountDto>> AccountsAsync(FinanceHost host) =>
        (await host.Http.GetFromJsonAsync<FinancialAccountSummaryDto>("api/financial-accounts"))!.Accounts;

    [Fact]
    public async Task Posts_a_money_out_entry_and_refuses_a_reversal_without_a_reason()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialOperationsPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        cut.WaitForAssertion(() => Assert.Contains("ELECTRICITY", cut.Markup));

        cut.FindAll(".operation-modes button").First(b => b.TextContent.Contains("Money paid")).Click();
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount", 1200m);
        Set(cut.FindComponents<MudTextField<string>>(), "Purpose, approval or audit note", "Plumber visit");
        Click(cut, "POST BALANCED TRANSACTION");

        cut.WaitForAssertion(() => Assert.Contains("Balanced financial transaction posted.", host.Snacks));
        var history = await host.Http.GetFromJsonAsync<FinancialOperationPageDto>("api/financial-accounts/operations");
        var posted = history!.Items[0];
        Assert.Equal(("MoneyOut", 1200m, "Posted"), (posted.OperationType, posted.NetAmount, posted.Status));

        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("button[title='Reverse transaction']").Count));
        cut.FindAll("button[title='Reverse transaction']")[0].Click();
        Assert.True(cut.FindComponents<MudButton>().Single(b => b.Markup.Contains("Reverse safely")).Instance.Disabled);
        var api = host.Context.Services.GetRequiredService<FinancialAccountsApiClient>();
        Assert.False((await api.ReverseFinancialOperationAsync(posted.Id, " ")).IsSuccess);
        Assert.Equal("Posted", (await host.Http.GetFromJsonAsync<FinancialOperationPageDto>("api/financial-accounts/operations"))!.Items[0].Status);
    }

    [Fact]
    public async Task Money_paid_offers_drawings_supplier_and_tax_payments()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialOperationsPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        cut.WaitForAssertion(() => Assert.Contains("ELECTRICITY", cut.Markup));
        cut.FindAll(".operation-modes button").First(b => b.TextContent.Contains("Money paid")).Click();

        var purposes = cut.FindComponents<MudSelectItem<string>>().Select(x => x.Instance.Value).ToList();
        Assert.Contains("OWNER_DRAWING", purposes);
        Assert.Contains("SUPPLIER_PAYMENT", purposes);
        Assert.Contains("TAX_PAYMENT", purposes);
    }

    [Fact]
    public async Task Saves_a_recurring_expense_and_a_budget()
    {
        await using var host = await SignedInAsync(standIn);
        var accounts = await AccountsAsync(host);
        var cut = host.Context.Render<FinancialPlanningPanel>(p => p
            .Add(x => x.Accounts, accounts)
            .Add(x => x.Outlets, new List<(int Id, string Name)> { (1, "Main Outlet") }));
        cut.WaitForAssertion(() => Assert.Contains("Shop rent", cut.Markup));

        Set(cut.FindComponents<MudTextField<string>>(), "Schedule name", "Broadband");
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount", 999m);
        Click(cut, "Save schedule");
        cut.WaitForAssertion(() => Assert.Contains("Recurring expense saved.", host.Snacks));
        cut.WaitForAssertion(() => Assert.Contains("Broadband", cut.Markup));
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Approved budget", 5000m);
        Click(cut, "Save budget");
        cut.WaitForAssertion(() => Assert.Contains("Budget saved.", host.Snacks));

        var controls = await host.Http.GetFromJsonAsync<FinancialControlWorkspaceDto>("api/financial-accounts/controls");
        Assert.Contains(controls!.RecurringExpenses, x => x.Name == "Broadband" && x.Amount == 999m && x.PaymentAccountId > 0);
        Assert.Contains(controls.Budgets, x => x.BudgetAmount == 5000m && x.FinancialAccountId > 0);
    }
}
