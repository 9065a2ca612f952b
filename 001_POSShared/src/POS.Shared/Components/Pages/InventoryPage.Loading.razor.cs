/*
 * Loads everything the inventory page shows in one sequential pass: outlets, the inventory
 * overview, approval rules, tax rules (only when the current user may view them) and the latest
 * 100 audit entries. Each result falls back to an empty list or object when its data is null. The
 * first error from outlets, overview or audit is kept, and approval-rule and tax-rule errors are
 * ignored. Once the data is replaced, tax edits and the selection are reconciled, and the first
 * stock-tracked product fills any empty selection or ledger key.
 */
using Microsoft.AspNetCore.Components;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
    private async Task LoadAsync()
    {
        _isLoading = true;
        try
        {
            var currentUser = await AuthService.GetCurrentUserAsync();
            var outlets = await OwnerAdminApiClient.GetOutletsAsync();
            _errorMessage = outlets.ErrorMessage;
            _outlets = outlets.Data ?? new List<OutletDto>();

            // Keeps an outlet that is already chosen; otherwise it takes the first active outlet,
            // then any outlet, then 0 when the list is empty.
            if (_adjustment.OutletId <= 0)
            {
                _adjustment.OutletId = _outlets.FirstOrDefault(outlet => outlet.IsActive)?.Id
                                       ?? _outlets.FirstOrDefault()?.Id
                                       ?? 0;
            }

            var overviewResult = await InventoryApiClient.GetOverviewAsync();
            // Fills the message only if earlier steps left it null, so the first failure is the
            // one shown.
            if (_errorMessage == null)
            {
                _errorMessage = overviewResult.ErrorMessage;
            }
            _overview = overviewResult.Data ?? new InventoryOverviewDto();

            var approvalRulesResult = await OwnerAdminApiClient.GetApprovalRulesAsync();
            _approvalRules = approvalRulesResult.Data ?? new List<ApprovalRuleDto>();

            if (CanViewInventoryTaxSetup(currentUser))
            {
                var taxRulesResult = await OwnerAdminApiClient.GetTaxRulesAsync();
                _taxRules = taxRulesResult.Data ?? new List<TaxRuleDto>();
            }
            else
            {
                _taxRules = new List<TaxRuleDto>();
            }

            var auditResult = await InventoryApiClient.GetAuditAsync(100);
            if (_errorMessage == null)
            {
                _errorMessage = auditResult.ErrorMessage;
            }
            _auditLogs = auditResult.Data ?? new List<InventoryAuditLogDto>();
            // Runs after all lists are replaced, so edits and selection are checked against fresh
            // data.
            SyncTaxEdits();
            PruneSelection();

            if (string.IsNullOrWhiteSpace(_selectedItemKey))
            {
                var firstTrackedItem = _overview.Products.FirstOrDefault(item => item.TrackStock);
                if (firstTrackedItem is not null)
                {
                    SelectInventoryItem(InventoryItemKey(firstTrackedItem));
                }
            }

            if (string.IsNullOrWhiteSpace(_ledgerItemKey))
            {
                var firstTrackedItem = _overview.Products.FirstOrDefault(item => item.TrackStock);
                if (firstTrackedItem is not null)
                {
                    _ledgerItemKey = InventoryItemKey(firstTrackedItem);
                    // This is awaited here, so the loading flag stays set until the ledger has
                    // loaded.
                    await LoadLedgerAsync();
                }
            }
        }
        finally
        {
            // Cleared in finally so that an exception cannot leave the page stuck in the loading
            // state.
            _isLoading = false;
        }
    }
}
