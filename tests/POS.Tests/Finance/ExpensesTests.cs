/*
 * Drives the operating-expense page and the shared-expense-correction page through bunit against
 * one StandInServer, then checks each outcome twice: in the rendered markup or snackbars, and by
 * reading stored rows back over HTTP. Each test signs in through FinanceHost, waits for seeded
 * rows to render before touching any input, and sets MudBlazor inputs by their labels. A theory
 * checks the expense-purpose catalogue's mapping to report categories, which needs no server.
 */
using System.Net.Http.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using POS.Shared.Components.Pages;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Services;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

/// <summary>
/// All tests here share one StandInServer through the class fixture, so what one test saves is
/// visible to the others.
/// </summary>
public sealed class ExpensesTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Saves_an_operating_expense_under_its_report_category()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<OperatingExpensesPage>();
        // Seeing the seeded Deep cleaning row means the page's first load has finished before the
        // form is used.
        cut.WaitForAssertion(() => Assert.Contains("Deep cleaning", cut.Markup));
        // The page opens on its list, and the entry form sits behind the Entry tab.
        cut.FindAll(".expense-tab-strip button").First(b => b.TextContent.Contains("Entry")).Click();

        // INTERNET_PHONE is a purpose code, and the saved row later reports it under the Internet
        // category.
        Set(cut.FindComponents<MudSelect<string>>(), "Business purpose", "INTERNET_PHONE");
        // The outlet scope is the only int select with a SelectedValuesChanged handler, which sets
        // it apart from the rest. Passing [1] scopes the expense to outlet 1, which the snackbar
        // names Main Outlet.
        var scope = cut.FindComponents<MudSelect<int>>().First(x => x.Instance.SelectedValuesChanged.HasDelegate);
        await scope.InvokeAsync(() => scope.Instance.SelectedValuesChanged.InvokeAsync([1]));
        // Paying from account 2 is stored as the Bank Transfer payment method.
        Set(cut.FindComponents<MudSelect<int>>(), "Pay from", 2);
        Set(cut.FindComponents<MudTextField<string>>(), "Description", "Broadband December");
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount before GST", 1000m);
        // The total is the amount plus the tax: 1000 + 180 = 1180, which is checked below.
        Set(cut.FindComponents<MudNumericField<decimal>>(), "GST / tax", 180m);
        Click(cut, "Save Expense");

        cut.WaitForAssertion(() => Assert.Contains("Operating expense saved in Main Outlet.", host.Snacks));
        var saved = (await host.Http.GetFromJsonAsync<List<OperatingExpenseDto>>("api/operating-expenses"))!.Single(x => x.Description == "Broadband December");
        Assert.Equal(("Internet", 1180m, "Bank Transfer"), (saved.Category, saved.TotalAmount, saved.PaymentMethod));
        cut.WaitForAssertion(() => Assert.Contains("Broadband December", cut.Markup));
    }

    [Fact]
    public async Task An_account_managed_expense_cannot_be_edited()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<OperatingExpensesPage>();
        cut.WaitForAssertion(() => Assert.Contains("Deep cleaning", cut.Markup));

        var rows = cut.FindAll("tr");
        // Electricity bill is managed by an account, so its row renders no buttons, while the
        // ordinary Deep cleaning row keeps them.
        Assert.Empty(rows.Single(r => r.TextContent.Contains("Electricity bill")).QuerySelectorAll("button"));
        Assert.NotEmpty(rows.Single(r => r.TextContent.Contains("Deep cleaning")).QuerySelectorAll("button"));

        var api = host.Context.Services.GetRequiredService<OperatingExpensesApiClient>();
        // Id 1 is the Electricity bill row, as the last check confirms. The page only hides its
        // buttons; these calls show that the API itself refuses both the edit and the delete.
        var result = await api.SaveAsync(new OperatingExpenseUpsertDto { Id = 1, OutletId = 1, OutletIds = [1], Category = "UTILITIES", Description = "Edited", Amount = 1 });
        Assert.False(result.IsSuccess);
        Assert.False((await api.DeleteAsync(1)).IsSuccess);
        // The row keeps its original description, so the refused save changed nothing.
        Assert.Contains((await host.Http.GetFromJsonAsync<List<OperatingExpenseDto>>("api/operating-expenses"))!, x => x.Id == 1 && x.Description == "Electricity bill");
    }

    [Fact]
    public async Task Lists_and_totals_the_expenses_of_the_dates_outlet_category_and_search_asked()
    {
        await using var host = await SignedInAsync(standIn);
        var api = host.Context.Services.GetRequiredService<OperatingExpensesApiClient>();
        async Task<OperatingExpenseListResultDto> Get(OperatingExpenseFilterDto filter) => (await api.GetAsync(filter)).Data!;
        // One window that covers both seeded December rows; the narrower queries below reuse its
        // dates.
        var december = new OperatingExpenseFilterDto { FromDate = new DateTime(2026, 12, 1), ToDate = new DateTime(2026, 12, 8) };

        // The window holds two rows totalling 4970. From 6 December only Deep cleaning remains, at
        // 1770, so Electricity bill makes up the other 3200.
        Assert.Equal((2, 4970m), ((await Get(december)).TotalCount, (await Get(december)).Summary.TotalAmount));
        var late = await Get(new() { FromDate = new DateTime(2026, 12, 6), ToDate = december.ToDate });
        Assert.Equal(("Deep cleaning", 1770m), (Assert.Single(late.Expenses).Description, late.Summary.TotalAmount));
        // The category filter takes the report category name rather than a purpose code, and the
        // summary then holds just that one category.
        var utilities = await Get(new() { FromDate = december.FromDate, ToDate = december.ToDate, Category = "Utilities" });
        Assert.Equal(("Electricity bill", "Utilities"), (Assert.Single(utilities.Expenses).Description, Assert.Single(utilities.Summary.Categories).Category));
        // The word sparkle is not in Deep cleaning's description, so the search also matches some
        // other field. No dates are given for this query.
        Assert.Equal("Deep cleaning", Assert.Single((await Get(new() { Search = "sparkle" })).Expenses).Description);
        // Outlet 2 has no expenses in the window, so its summary count is zero.
        Assert.Equal(0, (await Get(new() { OutletId = 2, FromDate = december.FromDate, ToDate = december.ToDate })).Summary.Count);
    }

    [Theory]
    [InlineData("FUEL", "Transport", "TRAVEL_CONVEYANCE")]
    [InlineData("HOUSEKEEPING", "Cleaning", "HOUSEKEEPING")]
    public void Expense_purposes_map_to_report_categories_and_back_to_their_first_purpose(string code, string category, string back)
    {
        // FUEL maps forward to Transport, but Transport maps back to TRAVEL_CONVEYANCE. The
        // reverse lookup returns the category's first purpose, which need not be the code you
        // started from; HOUSEKEEPING round-trips to itself.
        Assert.Equal(category, ExpensePurposeCatalog.FindByCode(code)!.ReportCategory);
        Assert.Equal(back, ExpensePurposeCatalog.FindByReportCategory(category)!.Code);
        Assert.Contains(category, ExpensePurposeCatalog.ReportCategories);
    }

    [Fact]
    public async Task Corrects_a_shared_expense_only_with_a_reason()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<SharedExpenseCorrectionsPage>();
        // Exactly one shared expense is offered, and its rendered item shows that the list has
        // loaded.
        cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<MudSelectItem<Guid>>()));

        Set(cut.FindComponents<MudSelect<Guid>>(), "Shared expense", Guid.Parse("a1b2c3d4-1111-4222-8333-444455556666"));
        // The amount is deliberately uneven, so the split checked below shows where the leftover
        // cent goes.
        Set(cut.FindComponents<MudNumericField<decimal>>(), "Amount before tax", 6600.01m);
        Click(cut, "Submit correction");
        // The first submit has no reason, so it is refused with this message and nothing is saved;
        // the single correction read later comes only from the second submit.
        cut.WaitForAssertion(() => Assert.Contains("Give a reason for the correction.", cut.Markup));

        Set(cut.FindComponents<MudTextField<string>>(), "Reason for correction", "Printer billed extra copies");
        Click(cut, "Submit correction");

        // A new correction starts with neither of the two outlets it touches having acknowledged
        // it, and the text echoes the reason given.
        cut.WaitForAssertion(() => Assert.Contains("0 of 2 outlets acknowledged. Printer billed extra copies", cut.Markup));
        var view = (await host.Http.GetFromJsonAsync<List<SharedExpenseCorrectionView>>("api/shared-expenses/corrections"))!.Single();
        // 6600.01 across two outlets becomes 3300 and 3300.01, so the extra cent lands on the last
        // part, and the correction stays Pending.
        Assert.Equal([3300m, 3300.01m], view.Correction.Parts.Select(x => x.AfterAmount));
        Assert.Equal("Pending", view.Status);
    }
}
