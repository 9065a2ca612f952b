/*
 * Lets a signed-in owner pick a shared operating expense, then either edit it or cancel it, and
 * post that correction to the API. The page also lists recent corrections with how many outlets
 * have acknowledged each one. On start it resolves the tenant from the current user, and Load then
 * fetches both the expense list and the correction history. Choosing an expense fills _request
 * from that expense, and the form appears only while a selection exists. Submit posts _request; on
 * success it clears the form and reloads, and any failed call shows its message in the warning
 * alert.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using POS.Shared.Dtos;
using POS.Shared.Entities;
using POS.Shared.Components.Layout;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/shared-expense-corrections")]
public class SharedExpenseCorrectionsPage : ComponentBase
{
    [Inject] private IClientAuthService Auth { get; set; } = null!;
    [Inject] private IHttpClientFactory Clients { get; set; } = null!;

    /// <summary>
    /// Holds the form's current edits; ExpenseId stays Guid.Empty until an expense is chosen, which
    /// keeps the form hidden.
    /// </summary>
    private SharedExpenseCorrectionRequest _request = new();
    /// <summary>
    /// Kept apart from _request because the date picker binds a nullable DateTime; it is copied
    /// into the request only in Submit.
    /// </summary>
    private DateTime? _date;
    private List<OperatingExpense> _expenses = [];
    private List<SharedExpenseCorrectionView> _history = [];
    /// <summary>
    /// Tenant id from the current user, or 0 when there is no user or tenant id; Load makes no
    /// request while it is 0 or less.
    /// </summary>
    private int _tenant;
    /// <summary>
    /// Disables both buttons during Submit, but a refresh through Load does not set it.
    /// </summary>
    private bool _busy;
    private string? _error;

    /// <summary>
    /// Sequence numbers are fixed constants tied to each source position so Blazor can diff
    /// renders; the numbers reused inside the loops are correct because every iteration comes from
    /// the same source line.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Shared expense corrections | GaldaNo")));
        builder.CloseComponent();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pa-4");
        builder.AddMarkupContent(5, "<h1>Shared expense corrections</h1>");
        builder.AddMarkupContent(6, "<p>Correct a historical expense across its original outlets. Each outlet accepts its own ledger adjustment. Billing continues while an unavailable outlet is pending. The business-wide expense completes after every outlet acknowledges.</p>");
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<MudAlert>(7);
            builder.AddComponentParameter(8, "Severity", Severity.Warning);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(b => b.AddContent(10, _error)));
            builder.CloseComponent();
        }
        builder.OpenComponent<MudButton>(11);
        // Refresh calls Load directly, refetching the expense list and the history together.
        builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        builder.AddComponentParameter(13, "Disabled", _busy);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(15, "Refresh progress")));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<Guid>>(16);
        builder.AddComponentParameter(17, "Value", _request.ExpenseId);
        // Select runs on every pick and replaces the whole request, so switching expenses discards
        // any edits already typed.
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<Guid>(this, Select));
        builder.AddComponentParameter(19, "Label", "Shared expense");
        builder.AddComponentParameter(20, "Class", "my-3");
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(b =>
        {
            foreach (var expense in _expenses)
            {
                b.OpenComponent<MudSelectItem<Guid>>(22);
                b.AddComponentParameter(23, "Value", expense.SyncId);
                b.AddAttribute(24, "ChildContent", (RenderFragment)(c =>
                {
                    c.AddContent(25, expense.ExpenseDate.ToString("dd MMM yyyy"));
                    c.AddMarkupContent(26, " · ");
                    c.AddContent(27, expense.Description);
                    c.AddMarkupContent(28, " · ");
                    // Shows the gross figure, for example Amount 100 plus TaxAmount 15 displays as
                    // 115.00.
                    c.AddContent(29, (expense.Amount + expense.TaxAmount).ToString("N2"));
                }));
                b.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The correction form renders only after an expense is chosen; Submit's reset to a new
        // request hides it again.
        if (_request.ExpenseId != Guid.Empty)
        {
            builder.OpenComponent<MudAlert>(30);
            builder.AddComponentParameter(31, "Severity", Severity.Info);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(b => b.AddContent(33,
                "The original outlets, category and payment method stay attached to this expense. Replacement amounts are divided equally, with any rounding remainder assigned to the last outlet.")));
            builder.CloseComponent();

            builder.OpenComponent<MudCheckBox<bool>>(34);
            builder.AddComponentParameter(35, "Label", "Cancel this expense with reversing entries");
            builder.AddComponentParameter(36, "Value", _request.CancelExpense);
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _request.CancelExpense = v));
            builder.CloseComponent();

            // Cancelling hides the edit fields, but _request still holds the values Select copied
            // in and sends them with the request.
            if (!_request.CancelExpense)
            {
                builder.OpenComponent<MudTextField<string>>(38);
                builder.AddComponentParameter(39, "Label", "Corrected description");
                builder.AddComponentParameter(40, "MaxLength", 250);
                builder.AddComponentParameter(41, "Value", _request.Description);
                builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _request.Description = v));
                builder.CloseComponent();

                builder.OpenComponent<MudNumericField<decimal>>(43);
                builder.AddComponentParameter(44, "Label", "Amount before tax");
                builder.AddComponentParameter(45, "Min", 0m);
                builder.AddComponentParameter(46, "Value", _request.Amount);
                builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => _request.Amount = v));
                builder.CloseComponent();

                builder.OpenComponent<MudNumericField<decimal>>(48);
                builder.AddComponentParameter(49, "Label", "Tax amount");
                builder.AddComponentParameter(50, "Min", 0m);
                builder.AddComponentParameter(51, "Value", _request.TaxAmount);
                builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => _request.TaxAmount = v));
                builder.CloseComponent();

                builder.OpenComponent<MudDatePicker>(53);
                builder.AddComponentParameter(54, "Label", "Expense date (open accounting period)");
                builder.AddComponentParameter(55, "Date", _date);
                builder.AddComponentParameter(56, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v => _date = v));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudTextField<string>>(57);
            builder.AddComponentParameter(58, "Label", "Reason for correction");
            builder.AddComponentParameter(59, "MaxLength", 300);
            builder.AddComponentParameter(60, "Value", _request.Reason);
            builder.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _request.Reason = v));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(62);
            builder.AddComponentParameter(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddComponentParameter(64, "Disabled", _busy);
            builder.AddComponentParameter(65, "Color", Color.Primary);
            builder.AddComponentParameter(66, "Variant", Variant.Filled);
            builder.AddComponentParameter(67, "Class", "my-3");
            builder.AddAttribute(68, "ChildContent", (RenderFragment)(b => b.AddContent(69, "Submit correction")));
            builder.CloseComponent();
        }

        builder.AddMarkupContent(70, "<h2>Recent correction progress</h2>");
        foreach (var item in _history)
        {
            builder.OpenComponent<MudPaper>(71);
            builder.AddComponentParameter(72, "Outlined", true);
            builder.AddComponentParameter(73, "Class", "pa-3 my-2");
            builder.AddAttribute(74, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(75, "strong");
                b.AddContent(76, item.Correction.Before.Description);
                b.AddMarkupContent(77, " · ");
                b.AddContent(78, item.Status);
                b.CloseElement();

                b.OpenElement(79, "p");
                // Compares the count of acknowledged outlets with the count of parts, so 2
                // acknowledged out of 3 parts reads "2 of 3 outlets acknowledged."
                b.AddContent(80, item.AppliedOutlets.Count);
                b.AddContent(81, " of ");
                b.AddContent(82, item.Correction.Parts.Count);
                b.AddContent(83, " outlets acknowledged. ");
                b.AddContent(84, item.Correction.Reason);
                b.CloseElement();

                b.OpenElement(85, "p");
                b.AddContent(86, "Pending outlets: ");
                // Pending outlets are the parts' outlet ids minus the acknowledged ones; Except
                // also drops duplicates. For example, parts for outlets 1, 2 and 3 with outlet 2
                // applied display "1, 3", and an empty string once all have applied.
                b.AddContent(87, string.Join(", ", item.Correction.Parts.Select(x => x.OutletId)
                    .Except(item.AppliedOutlets)));
                b.CloseElement();

                if (!string.IsNullOrEmpty(item.LastError))
                {
                    b.OpenComponent<MudAlert>(88);
                    b.AddComponentParameter(89, "Severity", Severity.Warning);
                    b.AddAttribute(90, "ChildContent", (RenderFragment)(c => c.AddContent(91, item.LastError)));
                    b.CloseComponent();
                }

                b.OpenElement(92, "small");
                b.AddContent(93, item.Correction.OperationId);
                b.CloseElement();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var user = await Auth.GetCurrentUserAsync();
        // A missing user and a missing tenant id both end as 0, which Load treats as "not signed
        // in as owner".
        _tenant = user?.ClientTenantId ?? 0;
        await Load();
    }

    private async Task Load()
    {
        // Returns before any HTTP call and leaves both lists as they were, so the page shows only
        // the warning.
        if (_tenant <= 0)
        {
            _error = "Sign in as the business owner to coordinate shared expenses.";
            return;
        }
        var result = await ApiClientHelper.ExecuteAsync(async () =>
        {
            var client = ApiClientHelper.CreateAuthorizedClientAsync(Clients, Auth);
            // The two GETs run in sequence on one client. If the history call fails, _expenses
            // already holds the new list while _history keeps its previous contents. A null JSON
            // body becomes an empty list.
            _expenses = await client.GetFromJsonAsync<List<OperatingExpense>>(
                $"api/shared-expenses?clientTenantId={_tenant}") ?? [];
            _history = await client.GetFromJsonAsync<List<SharedExpenseCorrectionView>>(
                $"api/shared-expenses/corrections?clientTenantId={_tenant}") ?? [];
            return true;
        }, "Shared expense progress");
        // A successful load clears any earlier error, including one left by a failed Submit.
        _error = result.IsSuccess ? null : result.ErrorMessage;
    }

    private void Select(Guid id)
    {
        // Single needs exactly one expense in the loaded list with this SyncId; the dropdown only
        // offers SyncIds from that same list.
        var expense = _expenses.Single(x => x.SyncId == id);
        // The new request copies the expense's current values as the starting point and carries
        // its UpdatedAt as ExpectedUpdatedAt. CancelExpense and Reason start at their defaults for
        // each new selection.
        _request = new() { ExpenseId = id, ExpectedUpdatedAt = expense.UpdatedAt,
            Amount = expense.Amount, TaxAmount = expense.TaxAmount,
            ExpenseDate = expense.ExpenseDate, Description = expense.Description };
        _date = expense.ExpenseDate;
    }

    private async Task Submit()
    {
        _busy = true;
        try
        {
            // With no date picked, the request carries default(DateTime) as the expense date.
            _request.ExpenseDate = _date ?? default;
            var result = await ApiClientHelper.ExecuteAsync(async () =>
            {
                using var response = await ApiClientHelper.CreateAuthorizedClientAsync(Clients, Auth)
                    .PostAsJsonAsync($"api/shared-expenses/corrections?clientTenantId={_tenant}", _request);
                // The response is checked before the lambda returns true, so a rejected post ends
                // as a failed result rather than a success.
                await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
                return true;
            }, "Shared expense correction");
            // On failure the request is left as typed so the user can adjust it and resubmit.
            if (!result.IsSuccess) { _error = result.ErrorMessage; return; }
            // Clearing the request before reloading hides the form and returns the dropdown to no
            // selection. The reload brings in the new correction's progress entry.
            _request = new();
            await Load();
        }
        finally { _busy = false; }
    }
}
