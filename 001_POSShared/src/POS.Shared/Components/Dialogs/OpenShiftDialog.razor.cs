/*
 * Shows a MudBlazor dialog that collects opening cash, notes and, optionally, a staff member to
 * open a shift for, then closes with an OpenShiftDialogResult. Opening cash starts from
 * SuggestedOpeningCash. A nested denomination counter dialog can replace that amount with its
 * counted total and store a summary. Open appends that summary to the notes when it submits. Staff
 * choices come from StaffUsers, narrowed by EligibleStaffUsers and then by the search text.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Dialogs;

public partial class OpenShiftDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance MudDialog { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;

    [Parameter] public int OutletId { get; set; }
    [Parameter] public string OutletName { get; set; } = "Outlet";
    [Parameter] public decimal SuggestedOpeningCash { get; set; }
    [Parameter] public bool CanEditOpeningCash { get; set; }
    [Parameter] public bool CanOpenForStaff { get; set; }
    [Parameter] public string CurrentUserDisplayName { get; set; } = string.Empty;
    [Parameter] public int? CurrentStaffUserId { get; set; }
    [Parameter] public List<StaffUserDto> StaffUsers { get; set; } = new();

    private decimal OpeningCash { get; set; }
    private string Notes { get; set; } = string.Empty;
    private string _denominationSummary = string.Empty;
    private StaffUserDto? OpenForStaffUser { get; set; }

    /// <summary>
    /// Keeps active staff other than the current user who are assigned to this outlet, sorted by
    /// role and then name; an OutletId of zero or less skips the outlet check, and the query is
    /// rebuilt on every access.
    /// </summary>
    private IEnumerable<StaffUserDto> EligibleStaffUsers =>
        StaffUsers
            .Where(staff => staff.IsActive && !IsCurrentStaffUser(staff) && (OutletId <= 0 || staff.OutletIds.Contains(OutletId)))
            .OrderBy(staff => staff.RoleName)
            .ThenBy(staff => staff.FullName);

    private bool IsCurrentStaffUser(StaffUserDto staff)
    {
        // The id match wins first; otherwise a trimmed, case-insensitive name match also excludes
        // the staff member, so someone sharing the current user's display name is hidden even with
        // a different id.
        if (CurrentStaffUserId is { } currentId && staff.Id == currentId)
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(CurrentUserDisplayName) &&
               string.Equals(staff.FullName.Trim(), CurrentUserDisplayName.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Runs only once, so a later change to SuggestedOpeningCash does not overwrite an amount
    /// already edited or counted.
    /// </summary>
    protected override void OnInitialized() => OpeningCash = SuggestedOpeningCash;

    private void Open()
    {
        var combinedNotes = Notes;

        // For example, notes "Float short" plus a summary become "Float short", a newline, then
        // "Opening denominations: " and the summary.
        if (!string.IsNullOrWhiteSpace(_denominationSummary))
        {
            combinedNotes = string.IsNullOrWhiteSpace(combinedNotes)
                ? $"Opening denominations: {_denominationSummary}"
                : $"{combinedNotes}{Environment.NewLine}Opening denominations: {_denominationSummary}";
        }

        // The staff id is null when no staff user was picked.
        MudDialog.Close(DialogResult.Ok(new OpenShiftDialogResult(OpeningCash, combinedNotes, OpenForStaffUser?.Id)));
    }

    private async Task OpenDenominationsAsync()
    {
        var parameters = new DialogParameters<DenominationCounterDialog>
        {
            { x => x.Title, "Opening Cash Denominations" }
        };

        var options = new DialogOptions
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true
        };

        var dialog = await DialogService.ShowAsync<DenominationCounterDialog>("Add Denominations", parameters, options);
        var result = await dialog.Result;

        // A cancelled dialog or unexpected data leaves the amount and summary untouched; a
        // successful count overwrites any amount typed by hand.
        if (result is not null && !result.Canceled && result.Data is DenominationCounterDialog.DenominationResult denominationResult)
        {
            OpeningCash = denominationResult.Total;
            _denominationSummary = denominationResult.Summary;
        }
    }

    private void Cancel() => MudDialog.Cancel();

    private void HandleKeyDown(KeyboardEventArgs args)
    {
        // Enter submits straight away through the same path as the Open button.
        if (args.Key == "Enter")
        {
            Open();
        }
    }

    private Task<IEnumerable<StaffUserDto>> SearchEligibleStaffAsync(string? value, CancellationToken cancellationToken)
    {
        var source = EligibleStaffUsers;

        // A blank query returns every eligible staff user; otherwise name, role, phone or email
        // must contain the text, ignoring case.
        if (!string.IsNullOrWhiteSpace(value))
        {
            source = source.Where(item =>
                item.FullName.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.RoleName.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.PhoneNumber.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                item.Email.Contains(value, StringComparison.OrdinalIgnoreCase));
        }

        return Task.FromResult(source);
    }

    /// <summary>
    /// A null selection yields an empty label.
    /// </summary>
    private static string FormatStaffOpenLabel(StaffUserDto staff)
        => staff is null ? string.Empty : $"{staff.FullName} | {staff.RoleName} | {FormatMobile(staff)}";

    private static string FormatStaffContact(StaffUserDto staff)
        => $"{staff.RoleName} | {FormatMobile(staff)}";

    /// <summary>
    /// A blank phone number shows "No mobile".
    /// </summary>
    private static string FormatMobile(StaffUserDto staff)
        => string.IsNullOrWhiteSpace(staff.PhoneNumber) ? "No mobile" : staff.PhoneNumber;

    public sealed record OpenShiftDialogResult(decimal OpeningCash, string Notes, int? OpenForStaffUserId);
}
