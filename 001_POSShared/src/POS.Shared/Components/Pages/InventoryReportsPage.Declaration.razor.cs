/*
 * Loads the data behind an inventory reports page that answers several report routes, fetching
 * only what the active report needs. LoadAsync forwards to LoadReportAsync, which clears the error
 * and sets the loading flag. It then calls the inventory API for valuation, reorder, ageing or
 * ledger data, and for the reorder report first fetches outlets. Missing results become empty
 * report objects, and the first error message reported is kept.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Services;
using MudBlazor;
using POS.Shared.Components.Layout;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/reports/inventory")]
[Route("/reports/inventory/valuation")]
[Route("/reports/inventory/reorder")]
[Route("/reports/inventory/ageing")]
[Route("/reports/inventory/ledger")]
[Route("/reports/inventory/{ReportRoute}")]
[Route("/inventory/reports")]
public partial class InventoryReportsPage : ComponentBase
{
    /// <summary>
    /// Values compared with _activeReport to pick which data set is fetched.
    /// </summary>
    private const string ValuationReport = "valuation";
    private const string ReorderReport = "reorder";
    private const string AgeingReport = "ageing";
    private const string LedgerReport = "ledger";
    private const string FreshBucket = "Fresh";
    private const string SlowBucket = "Slow";
    private const string DormantBucket = "Dormant";
    private const string UrgentPriority = "Urgent";
    private const string HighPriority = "High";

    private string? _errorMessage;
    private bool _isLoading;
    /// <summary>
    /// Zero or less means no outlet chosen yet.
    /// </summary>
    private int _selectedOutletId;
    private bool _isCreatingPo;
    private PurchaseOrderDto? _lastPurchaseOrder;

    private Task LoadAsync() => LoadReportAsync();

    private async Task LoadReportAsync()
    {
        _errorMessage = null;
        _isLoading = true;
        // Renders the loading state before the first await so the page shows it during the calls.
        await InvokeAsync(StateHasChanged);

        try
        {
            if (_activeReport == ReorderReport)
            {
                var outletResult = await OwnerAdminApiClient.GetOutletsAsync();
                // Assigned directly, not with ??=, so an outlet error takes priority over any
                // later report error.
                _errorMessage = outletResult.ErrorMessage;
                _outlets = outletResult.Data ?? [];
                // Keeps an existing choice; otherwise picks the first active outlet, then the
                // first outlet, then 0 when the list is empty.
                if (_selectedOutletId <= 0)
                    _selectedOutletId = _outlets.FirstOrDefault(outlet => outlet.IsActive)?.Id ?? _outlets.FirstOrDefault()?.Id ?? 0;
            }

            if (_activeReport == ValuationReport)
            {
                var valuationResult = await InventoryApiClient.GetValuationAsync();
                _errorMessage ??= valuationResult.ErrorMessage;
                // Null data becomes an empty report so rendering never sees null.
                _valuation = valuationResult.Data ?? new InventoryValuationDto();
            }
            else if (_activeReport == ReorderReport)
            {
                var reorderResult = await InventoryApiClient.GetReorderSuggestionsAsync();
                _errorMessage ??= reorderResult.ErrorMessage;
                _reorder = reorderResult.Data ?? new InventoryReorderReportDto();
            }
            else if (_activeReport == AgeingReport)
            {
                var ageingResult = await InventoryApiClient.GetAgeingAsync();
                _errorMessage ??= ageingResult.ErrorMessage;
                _ageing = ageingResult.Data ?? new InventoryAgeingReportDto();
            }
            else if (_activeReport == LedgerReport)
            {
                var valuationResult = await InventoryApiClient.GetValuationAsync();
                _errorMessage ??= valuationResult.ErrorMessage;
                _valuation = valuationResult.Data ?? new InventoryValuationDto();
                // The ledger view also needs the valuation data, so it is fetched first.
                await LoadLedgerAsync();
            }
        }
        finally
        {
            // Runs even if an API call throws, so the page never stays stuck loading; the
            // exception still propagates.
            _isLoading = false;
        }
    }
}
