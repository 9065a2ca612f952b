/*
 * Code-behind for a panel that records direct money movements for an outlet (receipts, payments,
 * payroll, employee advances and reimbursements) and shows a paged history of them with reversal.
 * The selected mode decides which categories, counter accounts and staff lookups apply.
 * SetDefaults re-picks the category and accounts from the outlet's active accounts whenever the
 * mode, the outlet or the entry changes. Save validates the entry, stamps its time, posts it
 * through the API client, then resets the entry, reloads the first history page and raises
 * Changed. Reversal takes two steps: BeginReverse holds the chosen item, and Reverse posts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Constants;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class FinancialOperationsPanel
{
    // ── Controlled entry modes ──────────────────────────────────────────
    private record Mode(string Key, string Label, string Icon, string Help, string Description);

    /// <summary>
    /// Keys must match the strings tested in Categories, NeedsStaff, ExpectedCounterCode and
    /// IconFor. Current uses First, so a _mode value missing from this array throws.
    /// </summary>
    private static readonly Mode[] Modes =
    {
        new("MoneyIn", "Money received", "south_west", "Direct receipt", "Customer receipt, owner capital, interest or other income without a POS invoice."),
        new("MoneyOut", "Money paid", "north_east", "Expense or payment", "Rent, utilities, professional fees, tax, drawings or another direct payment."),
        new("Payroll", "Payroll", "badge", "Salary & deduction", "Post gross salary, employee deductions and net settlement in one balanced entry."),
        new("EmployeeAdvance", "Employee advance", "payments", "Recoverable amount", "Record a recoverable salary or staff advance as an outlet asset."),
        new("Reimbursement", "Reimbursement", "receipt", "Employee expense", "Reimburse an approved business expense paid personally by an employee.")
    };

    /// <summary>
    /// The entry stores the code, not the label. For MoneyIn, ExpectedCounterCode maps only four of
    /// these codes, and every other code falls to OTHER_INCOME.
    /// </summary>
    private static readonly (string Code, string Label)[] InCategories =
    {
        ("DIRECT_RECEIPT", "Direct customer receipt"), ("CUSTOMER_ADVANCE", "Customer advance"),
        ("OTHER_INCOME", "Other business income"), ("INTEREST_INCOME", "Interest received"),
        ("COMMISSION_INCOME", "Commission received"), ("RENTAL_INCOME", "Rental income"),
        ("SCRAP_SALE", "Scrap / waste sale"), ("INSURANCE_CLAIM", "Insurance claim received"),
        ("OWNER_CAPITAL", "Owner capital introduced"), ("LOAN_RECEIVED", "Loan received"),
        ("SUPPLIER_REFUND", "Supplier refund")
    };

    /// <summary>
    /// Built once from the expense catalog plus three non-expense codes. MoneyOut uses this list,
    /// and so does any mode the Categories switch does not name.
    /// </summary>
    private static readonly (string Code, string Label)[] OutCategories =
        ExpensePurposeCatalog.All.Select(x => (x.Code, x.Label))
            .Concat([("OWNER_DRAWING", "Owner drawings"), ("SUPPLIER_PAYMENT", "Supplier payment"), ("TAX_PAYMENT", "Tax payment")]).ToArray();

    /// <summary>
    /// Kept equal to _entry.OperationType by ChangeMode, SetDefaults and Save's reset.
    /// </summary>
    private string _mode = "MoneyIn";
    private string _historyType = string.Empty;
    private string _reverseReason = string.Empty;
    /// <summary>
    /// Holds only the picked day; Save adds the current time of day.
    /// </summary>
    private DateTime? _occurredAt = DateTime.Today;
    /// <summary>
    /// OutletId 0 means the entry is not yet initialised, which OnParametersSetAsync uses to apply
    /// defaults once.
    /// </summary>
    private FinancialOperationCreateDto _entry = new() { OperationType = "MoneyIn" };
    private FinancialOperationPageDto _history = new();
    private List<FinancialStaffDto> _staff = [];
    private bool _saving;
    private bool _historyBusy;
    private bool _staffBusy;
    private bool _reversing;
    /// <summary>
    /// Non-null only while a reversal confirmation is open.
    /// </summary>
    private FinancialOperationDto? _reverseItem;

    [Parameter] public int? OutletId { get; set; }
    [Parameter] public IReadOnlyList<FinancialAccountDto> Accounts { get; set; } = Array.Empty<FinancialAccountDto>();
    [Parameter] public IReadOnlyList<(int Id, string Name)> Outlets { get; set; } = Array.Empty<(int, string)>();
    [Parameter] public EventCallback Changed { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private FinancialAccountsApiClient Api { get; set; } = default!;

    private Mode Current => Modes.First(x => x.Key == _mode);
    private bool IsMoneyIn => _mode == "MoneyIn";
    private bool IsPayroll => _mode == "Payroll";
    private bool NeedsStaff => _mode is "Payroll" or "EmployeeAdvance" or "Reimbursement";
    private decimal StatutoryDeductions => _entry.TdsAmount + _entry.ProfessionalTaxAmount + _entry.EmployeeContributionAmount;
    /// <summary>
    /// The larger of the manual deduction and the statutory total is subtracted, and the result is
    /// clamped at zero. Example: gross 30000, deduction 2000, and statutory 1500 + 200 + 1800 =
    /// 3500 give a net of 26500.
    /// </summary>
    private decimal NetAmount => Math.Max(0, _entry.GrossAmount - Math.Max(_entry.DeductionAmount, StatutoryDeductions));

    private IEnumerable<(string Code, string Label)> Categories => _mode switch
    {
        "Payroll" => new[] { ("SALARY", "Salary / wages") },
        "EmployeeAdvance" => new[] { ("EMPLOYEE_ADVANCE", "Employee advance") },
        "Reimbursement" => new[] { ("REIMBURSEMENT", "Approved reimbursement") },
        "MoneyIn" => InCategories,
        _ => OutCategories
    };

    /// <summary>
    /// Filters on the entry's outlet rather than the parameter, so picking another outlet changes
    /// the offered accounts.
    /// </summary>
    private IEnumerable<FinancialAccountDto> OutletAccounts => Accounts
        .Where(x => x.OutletId == _entry.OutletId && x.IsActive);
    /// <summary>
    /// User-created asset accounts all qualify; system asset accounts qualify only when coded CASH
    /// or BANK.
    /// </summary>
    private IEnumerable<FinancialAccountDto> PaymentAccounts => OutletAccounts
        .Where(x => x.AccountType == "Asset" && (x.Code is "CASH" or "BANK" || !x.IsSystem));
    private IEnumerable<FinancialAccountDto> CounterAccounts
    {
        get
        {
            // Prefers accounts whose code matches the expected one, ignoring case. If the outlet
            // has none, every Expense account is offered instead, even for a MoneyIn source.
            var expected = ExpectedCounterCode(_mode, _entry.Category);
            var exact = OutletAccounts.Where(x => x.Code.Equals(expected, StringComparison.OrdinalIgnoreCase)).ToList();
            return exact.Count > 0 ? exact : OutletAccounts.Where(x => x.AccountType == "Expense");
        }
    }
    private string PostingHint => IsMoneyIn ? "Debit cash/bank · credit selected source"
                                  : IsPayroll ? "Salary expense · net pay · deduction liability"
                                  : "Debit selected purpose · credit cash/bank";

    /// <summary>
    /// Runs on every parameter update. Defaults and staff load only while the entry's outlet is 0,
    /// but history reloads each time at the current page. With no OutletId and an empty Outlets
    /// list, the default tuple gives Id 0, so initialisation is tried again next time.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_entry.OutletId == 0)
        {
            _entry.OutletId = OutletId ?? Outlets.FirstOrDefault().Id;
            SetDefaults(); await LoadStaff();
        }
        await LoadHistory(_history.PageNumber <= 0 ? 1 : _history.PageNumber);
    }

    private async Task ChangeMode(string mode)
    {
        _mode = mode;
        // Starts a fresh entry that drops amounts, staff and note. The outlet parameter takes
        // precedence over the current selection.
        _entry = new FinancialOperationCreateDto { OutletId = OutletId ?? _entry.OutletId, OperationType = mode };
        _occurredAt = DateTime.Today;
        SetDefaults();
        if (NeedsStaff)
        {
            await LoadStaff();
        }
    }

    private async Task OutletChanged(int id)
    {
        // Account ids are cleared because accounts belong to one outlet. Staff is reloaded for the
        // new outlet; LoadStaff returns at once for modes without staff.
        _entry.OutletId = id; _entry.PaymentAccountId = 0; _entry.CounterAccountId = 0; SetDefaults();
        await LoadStaff();
    }

    /// <summary>
    /// Only the counter account depends on the category; the payment account is left as chosen.
    /// </summary>
    private Task CategoryChanged(string category) { _entry.Category = category; _entry.CounterAccountId = CounterAccounts.FirstOrDefault()?.Id ?? 0; return Task.CompletedTask; }

    /// <summary>
    /// Category must be set before CounterAccountId, because CounterAccounts reads _entry.Category.
    /// An empty category list yields a default tuple whose null code becomes an empty string.
    /// </summary>
    private void SetDefaults()
    {
        _entry.OperationType = _mode;
        _entry.Category = Categories.FirstOrDefault().Code ?? string.Empty;
        _entry.PaymentAccountId = PaymentAccounts.FirstOrDefault()?.Id ?? 0;
        _entry.CounterAccountId = CounterAccounts.FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// Example: MoneyOut with TAX_PAYMENT expects OUTPUT_TAX. A MoneyOut catalog code not listed
    /// here expects OPERATING_EXPENSE.
    /// </summary>
    private static string ExpectedCounterCode(string mode, string category) => mode switch
    {
        "Payroll" => "SALARY_EXPENSE",
        "EmployeeAdvance" => "EMPLOYEE_ADVANCE",
        "Reimbursement" => "OPERATING_EXPENSE",
        "MoneyIn" => category switch
        {
            "OWNER_CAPITAL" => "CAPITAL", "CUSTOMER_ADVANCE" => "CUSTOMER_ADVANCE", "LOAN_RECEIVED" => "LOAN_PAYABLE",
            "SUPPLIER_REFUND" => "PURCHASE_RETURN", _ => "OTHER_INCOME"
        },
        _ => category switch
        {
            "OWNER_DRAWING" => "DRAWINGS", "SUPPLIER_PAYMENT" => "SUPPLIER_PAYABLE",
            "TAX_PAYMENT" => "OUTPUT_TAX", "BANK_CHARGES" => "BANK_FEES", "OTHER_EXPENSE" => "OTHER_EXPENSE", _ => "OPERATING_EXPENSE"
        }
    };

    private async Task LoadStaff()
    {
        // Skips the call for MoneyIn and MoneyOut, leaving _staff as it was.
        if (!NeedsStaff) return;
        _staffBusy = true;
        var result = await Api.GetFinancialStaffAsync(_entry.OutletId);
        // Failure empties the list so employees of a previously loaded outlet can't be picked.
        _staff = result.IsSuccess ? result.Data ?? [] : [];
        if (!result.IsSuccess)
            Snackbar.Add(result.ErrorMessage ?? "Unable to load employees.", Severity.Warning);
        _staffBusy = false;
    }

    private async Task Save()
    {
        // "StaffUserId is not > 0" rejects both null and non-positive ids.
        if (_entry.OutletId <= 0 || _entry.PaymentAccountId <= 0 || _entry.CounterAccountId <= 0 || _entry.GrossAmount <= 0 || string.IsNullOrWhiteSpace(_entry.Note)
            || (NeedsStaff && _entry.StaffUserId is not > 0))
        { Snackbar.Add("Complete the outlet, employee/party, accounts, amount and audit note.", Severity.Warning); return; }
        _saving = true;
        // Combines the picked day with the current clock time. A day picked while the time is
        // 14:20 is posted at 14:20 on that day.
        _entry.OccurredAt = (_occurredAt ?? DateTime.Today).Date.Add(DateTime.Now.TimeOfDay);
        var result = await Api.PostFinancialOperationAsync(_entry);
        if (result.IsSuccess)
        {
            Snackbar.Add("Balanced financial transaction posted.", Severity.Success);
            // Only the outlet and the mode survive the reset after a successful post.
            var outlet = _entry.OutletId;
            _entry = new FinancialOperationCreateDto { OutletId = outlet, OperationType = _mode };
            SetDefaults();
            await LoadHistory(1);
            await Changed.InvokeAsync();
        }
        else Snackbar.Add(result.ErrorMessage ?? "Unable to post this transaction.", Severity.Warning);
        _saving = false;
    }

    private async Task HistoryTypeChanged(string type)
    {
        _historyType = type;
        await LoadHistory(1);
    }

    private async Task LoadHistory(int page)
    {
        _historyBusy = true;
        // Filters by the OutletId parameter, not the entry's outlet, so a null parameter requests
        // every outlet. A blank type sends null for no type filter, and pages hold 8 items.
        var result = await Api.GetOperationsAsync(OutletId, string.IsNullOrWhiteSpace(_historyType) ? null : _historyType, null, null, page, 8);
        // On failure the previously loaded page stays on screen.
        if (result.IsSuccess) _history = result.Data ?? new();
        else Snackbar.Add(result.ErrorMessage ?? "Unable to load operation history.", Severity.Warning);
        _historyBusy = false;
    }
    private void BeginReverse(FinancialOperationDto item) { _reverseItem = item; _reverseReason = string.Empty; }
    private void CancelReverse() { _reverseItem = null; _reverseReason = string.Empty; }

    private async Task Reverse()
    {
        if (_reverseItem is null) return;
        _reversing = true;
        var result = await Api.ReverseFinancialOperationAsync(_reverseItem.Id, _reverseReason);
        // Reloads the same history page so the reversed item shows its new state, then notifies
        // the parent.
        if (result.IsSuccess) { Snackbar.Add("Transaction reversed with a complete audit trail.", Severity.Success); CancelReverse(); await LoadHistory(_history.PageNumber); await Changed.InvokeAsync(); }
        else Snackbar.Add(result.ErrorMessage ?? "Unable to reverse this transaction.", Severity.Warning);
        _reversing = false;
    }
    /// <summary>
    /// Reimbursement and any unknown type share the receipt icon, matching the icons in Modes.
    /// </summary>
    private static string IconFor(string type) => type switch { "MoneyIn" => "south_west", "MoneyOut" => "north_east", "Payroll" => "badge", "EmployeeAdvance" => "payments", _ => "receipt" };
}
