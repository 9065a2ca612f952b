/*
 * Runs a financial planning panel with forms for recurring expenses, budgets, receivable
 * allocations, approval thresholds and accountant integrations. When the outlet parameter changes,
 * it assigns that outlet to the recurring, budget and allocation forms, fills default accounts,
 * and fetches the control workspace. Each save sends one form through the API client and reports
 * the outcome in a snackbar. After a successful save, it reloads the workspace and raises Changed
 * so the parent can refresh.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class FinancialPlanningPanel {
    [Parameter] public IReadOnlyList<FinancialAccountDto> Accounts { get; set; } = [];
    [Parameter] public IReadOnlyList<(int Id, string Name)> Outlets { get; set; } = [];
    [Parameter] public int? OutletId { get; set; }
    [Parameter] public EventCallback Changed { get; set; }
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] FinancialAccountsApiClient Api { get; set; } = null!;

    static readonly string[] Frequencies = ["Weekly", "Monthly", "Quarterly", "Yearly"];
    static readonly string[] Providers = ["Tally", "Zoho Books", "Generic CSV"];
    static readonly (string Code, string Label)[] Actions = [("accounts.money.pay", "Money paid"), ("accounts.payroll", "Payroll"), ("accounts.transfer", "Fund transfer"), ("accounts.journal", "Manual journal")];

    FinancialControlWorkspaceDto _workspace = new();
    RecurringExpenseDto _recurring = new();
    FinancialBudgetDto _budget = new();
    ReceivableAllocationDto _allocation = new();
    AccountantIntegrationDto _integration = new();
    FinancialApprovalThresholdDto _threshold = new();
    DateTime? _recurringDate = DateTime.Today;
    DateTime? _budgetFrom = new(DateTime.Today.Year, 1, 1);
    DateTime? _budgetTo = new(DateTime.Today.Year, 12, 31);
    bool _loading;
    /// <summary>
    /// Starts at -1 so the first parameter pass always loads, since the compared value is never
    /// below 0.
    /// </summary>
    int _loadedOutlet = -1;

    IEnumerable<FinancialAccountDto> AssetAccounts(int outlet) => Accounts.Where(x => x.OutletId == outlet && x.IsActive && x.AccountType == "Asset");
    IEnumerable<FinancialAccountDto> Expenses(int outlet) => Accounts.Where(x => x.OutletId == outlet && x.IsActive && x.AccountType == "Expense");

    protected override async Task OnParametersSetAsync() {
        var outlet = OutletId ?? 0;
        if (_loadedOutlet == outlet) {
            return;
        }
        _loadedOutlet = outlet;
        // With no OutletId, the forms use the first outlet; an empty Outlets list yields a default
        // tuple, so the Id becomes 0.
        outlet = OutletId ?? Outlets.FirstOrDefault().Id;
        _recurring.OutletId = _budget.OutletId = _allocation.OutletId = outlet;
        SetDefaults();
        // Load still passes the raw OutletId, which may be null, rather than the resolved outlet.
        await Load();
    }

    void SetDefaults() {
        // Each form takes the first active account of the right type for its outlet, or 0 when
        // there is none.
        _recurring.PaymentAccountId = AssetAccounts(_recurring.OutletId).FirstOrDefault()?.Id ?? 0;
        _recurring.ExpenseAccountId = Expenses(_recurring.OutletId).FirstOrDefault()?.Id ?? 0;
        _budget.FinancialAccountId = Expenses(_budget.OutletId).FirstOrDefault()?.Id ?? 0;
        _allocation.PaymentAccountId = AssetAccounts(_allocation.OutletId).FirstOrDefault()?.Id ?? 0;
    }

    async Task Load() {
        _loading = true;
        try {
            var response = await Api.GetControlsAsync(OutletId);
            if (response.IsSuccess) {
                _workspace = response.Data ?? new();
            } else {
                Snackbar.Add(response.ErrorMessage ?? "Unable to load planning controls.", Severity.Warning);
            }
        } finally {
            // The finally block clears the busy flag even when the call throws.
            _loading = false;
        }
    }

    async Task SaveRecurring() {
        _recurring.NextRunDate = _recurringDate ?? DateTime.Today;
        await Save(Api.SaveRecurringExpenseAsync(_recurring), "Recurring expense saved.");
    }

    async Task SaveBudget() {
        _budget.PeriodStart = _budgetFrom ?? DateTime.Today;
        _budget.PeriodEnd = _budgetTo ?? DateTime.Today;
        await Save(Api.SaveBudgetAsync(_budget), "Budget saved.");
    }

    async Task Allocate() {
        await Save(Api.AllocateReceivableAsync(_allocation), "Receipt allocated to invoice.");
        // The form gets a fresh OperationId after every attempt, whether or not it succeeded.
        _allocation.OperationId = Guid.NewGuid();
    }

    Task SaveThreshold() => Save(Api.SaveApprovalThresholdAsync(_threshold), "Approval threshold saved.");

    Task SaveIntegration() => Save(Api.SaveAccountantIntegrationAsync(_integration), "Accountant integration saved.");

    /// <summary>
    /// The caller has already started the operation, so this method only awaits the result.
    /// </summary>
    async Task Save(Task<ApiResult<bool>> operation, string success) {
        var response = await operation;
        Snackbar.Add(response.IsSuccess ? success : response.ErrorMessage ?? "Unable to save financial control.", response.IsSuccess ? Severity.Success : Severity.Warning);
        if (response.IsSuccess) {
            // The workspace reloads before Changed fires, so the parent is notified after this
            // panel is up to date.
            await Load();
            await Changed.InvokeAsync();
        }
    }
}
