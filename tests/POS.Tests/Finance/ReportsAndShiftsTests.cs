using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Components.Pages;
using POS.Shared.Components.Shared;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Shared.Utilities;
using static POS.Tests.Finance.FinanceHost;

namespace POS.Tests.Finance;

public sealed class ReportsAndShiftsTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    /// <summary>A signed-in cashier without report permissions.</summary>
    private sealed class CashierAuth : IClientAuthService
    {
        public event Action SessionChanged { add { } remove { } }
        public ClientSessionStatusDto SessionStatus { get; } = new() { IsAuthenticated = true };
        public Task<LoginResultDto> LoginAsync(LoginRequestDto request) => throw new NotSupportedException();
        public Task<AuthUserDto> GetCurrentUserAsync() => Task.FromResult(new AuthUserDto { UserName = "cashier", UserType = "Staff", RoleCode = "CASHIER", PermissionCodes = ["billing.create"] });
        public Task<string> GetSessionTokenAsync() => Task.FromResult(string.Empty);
        public Task RevalidateAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task LogoutAsync() => Task.CompletedTask;
    }

    [Fact]
    public async Task Runs_the_profit_and_loss_report()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<ProfitLossReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Masala Dosa", cut.Markup));
        Assert.Contains("77,000.00", cut.Markup);
    }

    [Fact]
    public async Task Refuses_the_profit_and_loss_report_without_the_permission_even_from_the_toolbar()
    {
        await using var host = await SignedInAsync(standIn, new CashierAuth());
        var cut = host.Context.Render<ProfitLossReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Profit and loss reporting is not enabled for your role", cut.Markup));

        Click(cut, "Run P&L");
        Assert.ThrowsAny<Exception>(() => cut.WaitForAssertion(() => Assert.Contains("Masala Dosa", cut.Markup), TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public async Task Exports_the_shift_history()
    {
        await using var host = await SignedInAsync(standIn);
        var download = host.Context.JSInterop.SetupVoid("posPrint.downloadText", _ => true);
        download.SetVoidResult();
        var cut = host.Context.Render<ShiftHistoryReportsPage>();
        cut.WaitForAssertion(() => Assert.Contains("SH-0003", cut.Markup));

        Click(cut, "Excel");

        var call = Assert.Single(download.Invocations);
        Assert.StartsWith("shift-history-", (string)call.Arguments[0]!);
        Assert.Contains("SH-0002", (string)call.Arguments[1]!);
        cut.WaitForAssertion(() => Assert.Contains("Shift history Excel downloaded.", host.Snacks));
    }

    [Fact]
    public async Task Opens_a_shift_with_the_denomination_count()
    {
        await using var host = await SignedInAsync(standIn);
        var dialogs = (IDialogService)host.Context.Services.GetService(typeof(IDialogService))!;
        IDialogReference? reference = null;
        await host.Dialogs.InvokeAsync(async () => reference = await dialogs.ShowAsync<OpenShiftDialog>("Open Shift",
            new DialogParameters<OpenShiftDialog> { { x => x.OutletName, "Main Outlet" }, { x => x.CanEditOpeningCash, true } }));
        Click(host.Dialogs, "Count Denominations");
        host.Dialogs.WaitForAssertion(() => Assert.Contains("Opening Cash Denominations", host.Dialogs.Markup));

        var counts = host.Dialogs.FindComponents<MudNumericField<int>>();
        await counts[1].InvokeAsync(() => counts[1].Instance.ValueChanged.InvokeAsync(3)); // 3 x 500
        await counts[4].InvokeAsync(() => counts[4].Instance.ValueChanged.InvokeAsync(2)); // 2 x 50
        Click(host.Dialogs, "Use Total");
        host.Dialogs.WaitForAssertion(() => Assert.Contains("500 x 3, 50 x 2", host.Dialogs.Markup));
        Click(host.Dialogs, "Open Shift");

        var result = await reference!.Result;
        var opened = Assert.IsType<OpenShiftDialog.OpenShiftDialogResult>(result!.Data);
        Assert.Equal(1600m, opened.OpeningCash);
        Assert.Contains("500 x 3, 50 x 2", opened.Notes);
    }

    [Fact]
    public async Task Shift_report_and_close_confirmation_render_and_confirm()
    {
        await using var host = await SignedInAsync(standIn);
        var dialogs = (IDialogService)host.Context.Services.GetService(typeof(IDialogService))!;
        var shift = new ShiftSummaryDto { Id = 3, ShiftNumber = "SH-0003", OutletName = "Main Outlet", Status = "Open", ExpectedCash = 9600m, TotalSales = 21000m };

        await host.Dialogs.InvokeAsync(() => dialogs.ShowAsync<ShiftReportDialog>("Shift", new DialogParameters<ShiftReportDialog> { { x => x.Shift, shift } }));
        host.Dialogs.WaitForAssertion(() => Assert.Contains("SH-0003", host.Dialogs.Markup));
        await host.Dialogs.InvokeAsync(() => host.Dialogs.Instance.DismissAll());

        IDialogReference? reference = null;
        await host.Dialogs.InvokeAsync(async () => reference = await dialogs.ShowAsync<ShiftCloseConfirmDialog>("Close", new DialogParameters<ShiftCloseConfirmDialog>
        {
            { x => x.Shift, shift }, { x => x.ClosingCash, 9500m }, { x => x.CardAmount, 8400m }, { x => x.UpiAmount, 5000m }
        }));
        host.Dialogs.WaitForAssertion(() => Assert.Contains("Confirm shift closing", host.Dialogs.Markup));
        Click(host.Dialogs, "Confirm & Close Shift");
        Assert.Equal(true, (await reference!.Result)!.Data);
    }

    [Fact]
    public async Task Finance_cards_and_rows_render()
    {
        await using var host = await SignedInAsync(standIn);
        Assert.Equal(string.Empty, host.Context.Render<JournalRows>().Markup.Trim());
        Assert.Contains("₹ 1,250.50", host.Context.Render<Kpi>(p => p.Add(x => x.Label, "Cash").Add(x => x.Value, 1250.5m)).Markup);
        var rows = host.Context.Render<JournalRowsView>(p => p.Add(x => x.BankingStyle, true));
        Assert.Contains("No cash or bank movement yet", rows.Markup);
    }

    [Fact]
    public void Report_tables_encode_their_cells()
    {
        var html = new StringBuilder();
        ReportHtmlTableBuilder.AppendTable(html, "Vendors & Co", ["Name"], [["<b>Tea</b>"]]);
        Assert.Equal("<section class=\"section\"><h2>Vendors &amp; Co</h2><table><thead><tr><th>Name</th></tr></thead><tbody><tr><td>&lt;b&gt;Tea&lt;/b&gt;</td></tr></tbody></table></section>", html.ToString());
    }

    [Fact]
    public async Task The_reports_page_links_each_report()
    {
        await using var host = await SignedInAsync(standIn);
        var cut = host.Context.Render<ReportsPage>();
        foreach (var href in new[] { "/reports/profit-loss", "/reports/shift-history", "/operating-expenses", "/reports/inventory", "/accounts" })
        {
            Assert.NotNull(cut.Find($"a[href='{href}']"));
        }
    }
}
