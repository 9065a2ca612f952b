/*
 * Decides whether the billing page may take sales for the current login, and lets the cashier open
 * or close a shift from the page. LoadOperationContextAsync narrows active outlets to those the
 * login may use, optionally pins the outlet that owns a requested table, and then follows one of
 * two paths. The retail path picks one outlet and needs no menu; the other path scans outlets for
 * a menu published now. Both paths then require an active invoice series and a usable open shift.
 * Every early exit writes _setupMessage and _canOpenShiftHere, which the open and close shift
 * handlers also update.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Components.Dialogs;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class BillingPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Returns true only when outlet, invoice series, shift and (outside retail) menu are all
    /// resolved; otherwise _setupMessage explains why and _canOpenShiftHere says whether an Open
    /// Shift action applies.
    /// </summary>
    private async Task<bool> LoadOperationContextAsync()
    {
        _currentUser = await AuthService.GetCurrentUserAsync();
        // Reset before any await so a reload cannot keep a shift or setup flag left over from an
        // earlier outlet.
        _requiresInvoiceSeriesSetup = false;
        _hasOpenShift = false;
        _shiftSummary = new ShiftSummaryDto();

        var outletsResult = await OwnerAdminApiClient.GetOutletsAsync();
        // ??= keeps the first error seen during this load, so later calls do not overwrite it.
        _errorMessage ??= outletsResult.ErrorMessage;
        var activeOutlets = (outletsResult.Data ?? [])
            .Where(outlet => outlet.IsActive)
            .ToList();

        // A positive StaffUserId restricts the list to assigned outlets, and an empty assignment
        // list means none rather than all; a null user or StaffUserId 0 sees every active outlet.
        if (_currentUser?.StaffUserId > 0)
        {
            if (_currentUser.OutletIds.Count == 0)
                activeOutlets = [];
            else
            {
                var allowedOutletIds = _currentUser.OutletIds.ToHashSet();
                activeOutlets = activeOutlets.Where(outlet => allowedOutletIds.Contains(outlet.Id)).ToList();
            }
        }

        if (activeOutlets.Count == 0)
        {
            _canOpenShiftHere = false;
            _setupMessage = _currentUser?.StaffUserId > 0
                ? "This login is not linked to any active outlet. Ask Owner Admin to assign at least one outlet to this cashier."
                : "Create at least one active outlet in Owner Admin before opening POS billing.";
            return false;
        }

        // Can move _selectedOutletId to the outlet that owns _selectedTableCode before outlets are
        // scoped below.
        await ApplyRequestedTableOutletAsync(activeOutlets);

        var hasRequestedTable = !string.IsNullOrWhiteSpace(_selectedTableCode) && _selectedOutletId > 0;
        var scopedOutlets = hasRequestedTable
            ? activeOutlets.Where(outlet => outlet.Id == _selectedOutletId).ToList()
            : activeOutlets;

        // Reached when a table was requested but the outlet picked for it is not among the active
        // outlets for this login.
        if (scopedOutlets.Count == 0)
        {
            _canOpenShiftHere = false;
            _setupMessage = $"Table {_selectedTableCode} is not linked to an active outlet available to this login.";
            return false;
        }

        if (IsRetailExperience)
        {
            // Keeps the current selection if it is in scope, else the first by name; e.g. outlets
            // "B" (id 2) and "A" (id 5) with no selection give outlet 5.
            var retailOutlet = scopedOutlets.FirstOrDefault(outlet => outlet.Id == _selectedOutletId)
                ?? scopedOutlets.OrderBy(outlet => outlet.Name).First();
            _selectedOutletId = retailOutlet.Id;
            _selectedOutletName = retailOutlet.Name;
            WorkspaceIdentity.SetOutlet(_selectedOutletName);

            // The invoice series is checked before the shift, so the cashier is never offered a
            // shift they could not bill under.
            if (!await HasActiveInvoiceSeriesAsync(_selectedOutletId))
            {
                _requiresInvoiceSeriesSetup = true;
                _canOpenShiftHere = false;
                _setupMessage = $"Configure and activate an invoice series for {_selectedOutletName} before opening Retail POS. This prevents unnumbered or duplicate invoices.";
                return false;
            }
            _requiresInvoiceSeriesSetup = false;

            var retailShiftResult = await ShiftsApiClient.GetCurrentAsync(_selectedOutletId);
            _errorMessage ??= retailShiftResult.ErrorMessage;
            _shiftSummary = retailShiftResult.Data ?? new ShiftSummaryDto();
            _hasOpenShift = IsUsableOpenShift(_shiftSummary);
            // An open shift exists but IsUsableOpenShift rejects it, so opening another here is
            // not offered.
            if (_shiftSummary.HasOpenShift && !_hasOpenShift)
            {
                _canOpenShiftHere = false;
                _setupMessage = $"This outlet already has an open shift under {_shiftSummary.OpenedByName}. Close or recover that shift before retail billing.";
                return false;
            }
            if (!_hasOpenShift)
            {
                _canOpenShiftHere = true;
                _setupMessage = $"Open a shift for {_selectedOutletName} before starting Retail POS.";
                return false;
            }

            // Retail billing uses no menus, so any menu selection from an earlier load is cleared.
            _activeMenuId = 0;
            _activeMenuIds.Clear();
            _selectedServiceMode = RetailCounterMode;
            _canOpenShiftHere = false;
            _setupMessage = null;
            return true;
        }

        // The fallback pair is the first outlet, in candidate order, that has a matching menu; the
        // selected pair is the first such outlet whose current shift is usable, and it wins when
        // found.
        OutletDto? selectedOutlet = null;
        AdminMenuDto? selectedMenu = null;
        List<int> selectedMenuIds = [];
        OutletDto? fallbackOutlet = null;
        AdminMenuDto? fallbackMenu = null;
        List<int> fallbackMenuIds = [];

        // Puts the currently selected outlet first, then the rest by name; e.g. selection 7 among
        // "Zeta" (7) and "Alpha" (3) tries 7 before 3.
        var candidateOutlets = scopedOutlets
            .OrderByDescending(outlet => _selectedOutletId > 0 && outlet.Id == _selectedOutletId ? 1 : 0)
            .ThenBy(outlet => outlet.Name)
            .ToList();

        foreach (var outletCandidate in candidateOutlets)
        {
            var menusResult = await OwnerAdminApiClient.GetMenusAsync(outletCandidate.Id);
            _errorMessage ??= menusResult.ErrorMessage;
            var activeMenus = (menusResult.Data ?? [])
                .Where(IsMenuPublishedNow)
                .OrderBy(menu => menu.Priority)
                .ThenBy(menu => menu.Name)
                .ToList();

            var matchingMenus = activeMenus
                .Where(menu => ServiceModeMatches(menu.ServiceMode, _selectedServiceMode))
                .ToList();

            // When nothing matches the service mode and no menu was active yet, the top-priority
            // published menu stands in so a first load still finds a menu.
            if (matchingMenus.Count == 0 && _activeMenuId == 0 && activeMenus.Count > 0)
            {
                matchingMenus.Add(activeMenus[0]);
            }

            var matchingMenu = matchingMenus.FirstOrDefault();
            if (matchingMenu is not null)
            {
                // ??= and the count check keep the first matching outlet's values as the fallback
                // rather than the last one scanned.
                fallbackOutlet ??= outletCandidate;
                fallbackMenu ??= matchingMenu;
                if (fallbackMenuIds.Count == 0)
                {
                    fallbackMenuIds = matchingMenus.Select(menu => menu.Id).ToList();
                }

                // Prefer an outlet where this employee already has a usable open shift.
                var shiftResult = await ShiftsApiClient.GetCurrentAsync(outletCandidate.Id);
                _errorMessage ??= shiftResult.ErrorMessage;
                var summary = shiftResult.Data;
                // break stops the scan at the first outlet with a usable shift, so later outlets
                // are never queried.
                if (summary is not null && IsUsableOpenShift(summary))
                {
                    selectedOutlet = outletCandidate;
                    selectedMenu = matchingMenu;
                    selectedMenuIds = matchingMenus.Select(menu => menu.Id).ToList();
                    _shiftSummary = summary;
                    _hasOpenShift = true;
                    break;
                }
            }
        }

        // Without an outlet with a usable shift, the first outlet with a matching menu is used.
        selectedOutlet ??= fallbackOutlet;
        selectedMenu ??= fallbackMenu;
        if (selectedMenuIds.Count == 0)
            selectedMenuIds = fallbackMenuIds;

        // When the held summary belongs to another outlet, as happens after falling back, it is
        // fetched again for the chosen outlet.
        if (selectedOutlet is not null && selectedMenu is not null && _shiftSummary.OutletId != selectedOutlet.Id)
        {
            var shiftResult = await ShiftsApiClient.GetCurrentAsync(selectedOutlet.Id);
            _errorMessage ??= shiftResult.ErrorMessage;
            _shiftSummary = shiftResult.Data ?? new ShiftSummaryDto();
            _hasOpenShift = IsUsableOpenShift(_shiftSummary);
        }

        // scopedOutlets cannot be empty here because of the earlier count check, so index 0
        // exists; the page still names an outlet in its message.
        if (selectedOutlet is null || selectedMenu is null)
        {
            _canOpenShiftHere = false;
            _selectedOutletId = scopedOutlets[0].Id;
            _selectedOutletName = scopedOutlets[0].Name;
            WorkspaceIdentity.SetOutlet(_selectedOutletName);
            _setupMessage = $"No published {_selectedServiceMode} menu is available right now for {_selectedOutletName}. Open Owner Admin > Menus to create, assign, or publish a menu for this outlet.";
            return false;
        }

        // Computed now because the ServiceMode parameter takes precedence over the menu's own mode
        // below.
        var requestedServiceMode = NormalizeServiceMode(ServiceMode);
        _selectedOutletId = selectedOutlet.Id;
        _selectedOutletName = selectedOutlet.Name;
        WorkspaceIdentity.SetOutlet(_selectedOutletName);

        if (!await HasActiveInvoiceSeriesAsync(_selectedOutletId))
        {
            _requiresInvoiceSeriesSetup = true;
            _canOpenShiftHere = false;
            _setupMessage = $"Configure and activate an invoice series for {_selectedOutletName} before starting POS billing. This prevents unnumbered or duplicate invoices.";
            return false;
        }
        _requiresInvoiceSeriesSetup = false;
        _activeMenuId = selectedMenu.Id;
        // Distinct drops repeated ids; the single selected menu is used if the list is empty.
        _activeMenuIds = selectedMenuIds.Count > 0 ? selectedMenuIds.Distinct().ToList() : [selectedMenu.Id];
        // A non-blank ServiceMode parameter wins; otherwise the page adopts the chosen menu's
        // mode.
        _selectedServiceMode = !string.IsNullOrWhiteSpace(ServiceMode)
            ? requestedServiceMode
            : NormalizeServiceMode(selectedMenu.ServiceMode);

        // Makes sure the shift state describes the outlet now stored in _selectedOutletId before
        // it is tested.
        if (_shiftSummary.OutletId != _selectedOutletId)
        {
            var shiftResult = await ShiftsApiClient.GetCurrentAsync(_selectedOutletId);
            _errorMessage ??= shiftResult.ErrorMessage;
            _shiftSummary = shiftResult.Data ?? new ShiftSummaryDto();
            _hasOpenShift = IsUsableOpenShift(_shiftSummary);
        }

        if (_shiftSummary.HasOpenShift && !_hasOpenShift)
        {
            // Falls back to a generic name when the shift summary carries no opener name.
            var openedBy = string.IsNullOrWhiteSpace(_shiftSummary.OpenedByName) ? "another employee" : _shiftSummary.OpenedByName;
            _canOpenShiftHere = false;
            _setupMessage = $"This outlet already has an open shift under {openedBy}. Sign in with that employee, or ask Owner Admin/Manager to close or recover that shift before billing.";
            return false;
        }

        // No open shift at all: the page offers to open one here, which OpenShiftFromBillingAsync
        // handles.
        if (!_hasOpenShift)
        {
            _canOpenShiftHere = true;
            _setupMessage = $"Open a shift for {_selectedOutletName} before starting POS billing. Enter the opening cash drawer amount to continue.";
            return false;
        }

        _canOpenShiftHere = false;
        return true;
    }

    /// <summary>
    /// Answers from the workspace cache first; only positive answers are cached, so an outlet
    /// without a series is queried again on every load and is picked up once a series is activated.
    /// </summary>
    private async Task<bool> HasActiveInvoiceSeriesAsync(int outletId)
    {
        if (_workspaceExperience.ConfiguredInvoiceSeriesOutletIds.Contains(outletId))
            return true;

        var result = await WorkspaceApiClient.HasActiveInvoiceSeriesAsync(outletId);
        if (result.Data)
        {
            _workspaceExperience.ConfiguredInvoiceSeriesOutletIds.Add(outletId);
            return true;
        }

        // A false or failed lookup both return false, and any error message is kept only if none
        // is recorded yet.
        _errorMessage ??= result.ErrorMessage;
        return false;
    }

    /// <summary>
    /// Resolves which outlet owns the requested table, in order: the OutletId parameter, the
    /// current selection, the only match, the first match with a usable open shift, then the first
    /// match.
    /// </summary>
    private async Task ApplyRequestedTableOutletAsync(List<OutletDto> activeOutlets)
    {
        if (string.IsNullOrWhiteSpace(_selectedTableCode) || activeOutlets.Count == 0)
            return;

        var allowedOutletIds = activeOutlets.Select(outlet => outlet.Id).ToHashSet();
        var tablesResult = await TableOrdersApiClient.GetTablesAsync();
        _errorMessage ??= tablesResult.ErrorMessage;
        // Table codes match case-insensitively, and only tables in outlets this login may use are
        // considered.
        var matchingTables = (tablesResult.Data ?? [])
            .Where(table => allowedOutletIds.Contains(table.OutletId))
            .Where(table => string.Equals(table.Code, _selectedTableCode, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // An unknown table code leaves the selection unchanged, so LoadOperationContextAsync still
        // checks it against the scoped outlets.
        if (matchingTables.Count == 0)
            return;

        // OutletId is > 0 is false for null as well as for zero or negative values.
        var tableForRequestedOutlet = OutletId is > 0
            ? matchingTables.FirstOrDefault(table => table.OutletId == OutletId.Value)
            : null;
        var resolvedOutletId = tableForRequestedOutlet?.OutletId ?? 0;
        if (resolvedOutletId == 0 && _selectedOutletId > 0 && matchingTables.Any(table => table.OutletId == _selectedOutletId))
            resolvedOutletId = _selectedOutletId;
        if (resolvedOutletId == 0 && matchingTables.Count == 1)
            resolvedOutletId = matchingTables[0].OutletId;

        // Several outlets share the code and nothing above chose one, so each outlet's shift is
        // queried in list order.
        if (resolvedOutletId == 0)
        {
            foreach (var table in matchingTables)
            {
                var shiftResult = await ShiftsApiClient.GetCurrentAsync(table.OutletId);
                _errorMessage ??= shiftResult.ErrorMessage;
                if (IsUsableOpenShift(shiftResult.Data))
                {
                    resolvedOutletId = table.OutletId;
                    break;
                }
            }
        }

        // If no outlet has a usable shift, the first matching table's outlet is used.
        resolvedOutletId = resolvedOutletId == 0 ? matchingTables[0].OutletId : resolvedOutletId;
        var matchingOutlet = activeOutlets.FirstOrDefault(item => item.Id == resolvedOutletId);
        if (matchingOutlet is null)
            return;

        _selectedOutletId = matchingOutlet.Id;
        _selectedOutletName = matchingOutlet.Name;
    }

    /// <summary>
    /// Checks, on local time, the active flag, the inclusive date range by calendar date, the day
    /// list and then the time window.
    /// </summary>
    private static bool IsMenuPublishedNow(AdminMenuDto menu)
    {
        if (!menu.IsActive)
            return false;

        var now = DateTime.Now;
        var today = now.Date;
        if (menu.ActiveFrom.HasValue && menu.ActiveFrom.Value.Date > today)
            return false;
        if (menu.ActiveTo.HasValue && menu.ActiveTo.Value.Date < today)
            return false;

        // An empty or blank day list means every day.
        var activeDays = SplitCsv(menu.ActiveDaysCsv)
            .Select(code => code.Trim())
            .Where(code => !string.IsNullOrWhiteSpace(code))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (activeDays.Count > 0 && !activeDays.Contains(ToDayCode(now.DayOfWeek)))
            return false;

        var start = ParseMenuTime(menu.ActiveStartTime);
        var end = ParseMenuTime(menu.ActiveEndTime);
        // With neither time parseable, the menu is open all day.
        if (!start.HasValue && !end.HasValue)
            return true;

        var currentTime = now.TimeOfDay;
        if (start.HasValue && end.HasValue)
        {
            // A start later than the end wraps past midnight; e.g. 22:00 to 02:00 is open at 23:30
            // and 01:00 but not at 12:00.
            return start.Value <= end.Value
                ? currentTime >= start.Value && currentTime <= end.Value
                : currentTime >= start.Value || currentTime <= end.Value;
        }

        // With only one bound, the window is open-ended on the other side.
        return start.HasValue
            ? currentTime >= start.Value
            : currentTime <= end!.Value;
    }

    /// <summary>
    /// Blank or unparseable values return null, which IsMenuPublishedNow treats as no bound.
    /// </summary>
    private static TimeSpan? ParseMenuTime(string? value) =>
        TimeSpan.TryParseExact((value ?? string.Empty).Trim(), @"hh\:mm", null, out var parsed)
            ? parsed
            : null;

    private static IEnumerable<string> SplitCsv(string? value) =>
        string.IsNullOrWhiteSpace(value)
            ? []
            : value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Three-letter codes compared case-insensitively against ActiveDaysCsv entries; the default
    /// arm covers Sunday.
    /// </summary>
    private static string ToDayCode(DayOfWeek dayOfWeek) => dayOfWeek switch
    {
        DayOfWeek.Monday => "Mon",
        DayOfWeek.Tuesday => "Tue",
        DayOfWeek.Wednesday => "Wed",
        DayOfWeek.Thursday => "Thu",
        DayOfWeek.Friday => "Fri",
        DayOfWeek.Saturday => "Sat",
        _ => "Sun"
    };

    /// <summary>
    /// Shows the open-shift dialog for the selected outlet, opens the shift through the API, and on
    /// success marks billing ready and loads products and parked bills.
    /// </summary>
    private async Task OpenShiftFromBillingAsync()
    {
        if (_selectedOutletId <= 0)
        {
            Snackbar.Add("Select or create an outlet before opening a shift.", Severity.Warning);
            return;
        }

        var parameters = new DialogParameters<OpenShiftDialog>
        {
            { dialog => dialog.OutletName, _selectedOutletName! },
            { dialog => dialog.OutletId, _selectedOutletId },
            { dialog => dialog.SuggestedOpeningCash, _shiftSummary.SuggestedOpeningCash },
            { dialog => dialog.CanEditOpeningCash, _shiftSummary.CanEditOpeningCash },
            { dialog => dialog.CanOpenForStaff, CanOpenShiftForOtherStaff },
            { dialog => dialog.CurrentStaffUserId, _currentUser?.StaffUserId },
            { dialog => dialog.CurrentUserDisplayName, _currentUser?.DisplayName ?? string.Empty },
            { dialog => dialog.StaffUsers, _staffUsers }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.Medium,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<OpenShiftDialog>("Open Shift", parameters, options);
        var result = await dialog.Result;
        // Returns when the result is null, cancelled, or carries no OpenShiftDialogResult.
        if (result?.Canceled != false || result.Data is not OpenShiftDialog.OpenShiftDialogResult openResult)
            return;

        var openResults = await ShiftsApiClient.OpenAsync(new OpenShiftDto
        {
            OutletId = _selectedOutletId,
            OpenForStaffUserId = openResult.OpenForStaffUserId,
            OpeningCash = openResult.OpeningCash,
            Notes = openResult.Notes
        });

        if (!openResults.IsSuccess || openResults.Data is null)
        {
            Snackbar.Add(openResults.ErrorMessage ?? "Unable to open shift.", Severity.Warning);
            return;
        }

        // The API's returned summary replaces the local one so later shift closing uses its Id.
        _shiftSummary = openResults.Data;
        _hasOpenShift = true;
        _canOpenShiftHere = false;
        _setupMessage = null;
        Snackbar.Add("Shift opened. Billing is ready.", Severity.Success);
        await LoadProductsAsync();
        await LoadParkedBillsAsync();
    }

    /// <summary>
    /// Counts closing cash by denomination, refreshes the shift totals, asks for confirmation,
    /// closes the shift, then resets the page to the open-shift prompt and shows the shift report.
    /// </summary>
    private async Task CloseShiftFromBillingAsync()
    {
        var counted = await (await DialogService.ShowAsync<DenominationCounterDialog>("Closing Cash", new DialogParameters<DenominationCounterDialog> { { x => x.Title, "Closing Cash Denominations" } })).Result;
        // Cancelling the denomination dialog yields no result data, so nothing is fetched or
        // closed.
        if (counted?.Data is not DenominationCounterDialog.DenominationResult cash)
            return;

        // Refreshed so the confirmation shows current card, UPI and credit totals; the previous
        // summary is kept if the fetch returns no data.
        _shiftSummary = (await ShiftsApiClient.GetCurrentAsync(_selectedOutletId)).Data ?? _shiftSummary;
        var confirmed = await (await DialogService.ShowAsync<ShiftCloseConfirmDialog>("Close Shift", new DialogParameters<ShiftCloseConfirmDialog>
        {
            { x => x.Shift, _shiftSummary }, { x => x.ClosingCash, cash.Total }, { x => x.CardAmount, _shiftSummary.CardSales },
            { x => x.UpiAmount, _shiftSummary.UpiSales }, { x => x.CreditAmount, _shiftSummary.CreditSales }
        }, new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true })).Result;
        // A null result counts as cancelled, as in the open-shift flow.
        if (confirmed?.Canceled != false)
            return;

        // A missing shift Id is sent as 0, and the denomination summary is stored in the notes.
        var closed = await ShiftsApiClient.CloseAsync(new CloseShiftDto { ShiftId = _shiftSummary.Id ?? 0, CountedCash = cash.Total, Notes = $"Closing denominations: {cash.Summary}" });
        if (!closed.IsSuccess || closed.Data is null)
        {
            Snackbar.Add(closed.ErrorMessage ?? "Unable to close shift.", Severity.Warning);
            return;
        }

        // The report dialog gets the closed shift returned by the API, not this refreshed summary.
        _shiftSummary = (await ShiftsApiClient.GetCurrentAsync(_selectedOutletId)).Data ?? new ShiftSummaryDto();
        _hasOpenShift = false;
        _canOpenShiftHere = true;
        _setupMessage = $"Open a shift for {_selectedOutletName} before starting POS billing.";
        await DialogService.ShowAsync<ShiftReportDialog>("Shift Report", new DialogParameters<ShiftReportDialog> { { x => x.Shift, closed.Data } }, new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
    }

    /// <summary>
    /// True for a SuperAdmin user type or an OWNER or MANAGER role code, compared
    /// case-insensitively; false when no user is loaded.
    /// </summary>
    private bool CanOpenShiftForOtherStaff =>
        _currentUser is not null && (
            string.Equals(_currentUser.UserType, "SuperAdmin", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(_currentUser.RoleCode, "OWNER", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(_currentUser.RoleCode, "MANAGER", StringComparison.OrdinalIgnoreCase));
}
