/*
 * Declares part of the inventory page component's state: busy flags, selected inventory items, a
 * bulk tax rule id, ledger outlet and date values, and an error message. It also declares string
 * constants for tab keys, item filters, ageing buckets and priorities, but no methods.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using POS.Shared.Dtos;

namespace POS.Shared.Components.Pages
{
    public partial class InventoryPage : ComponentBase
    {
        /// <summary>
        /// Set to false explicitly; the other bool fields default to false anyway.
        /// </summary>
        private bool _isTransferring = false;
        /// <summary>
        /// Nullable, so each selection stays null until assigned.
        /// </summary>
        private InventoryProductDto? _selectedAdjustmentItem;
        private InventoryProductDto? _selectedTransferItem;
        private InventoryProductDto? _selectedDestinationTransferItem;
        private int _bulkTaxRuleId;
        /// <summary>
        /// All three ledger values start null.
        /// </summary>
        private int? _ledgerOutletId;
        private DateTime? _ledgerFromDate;
        private DateTime? _ledgerToDate;
        private string? _errorMessage;
        private bool _isSaving;
        /// <summary>
        /// These are strings rather than flags, so each can hold a key value instead of only on or
        /// off.
        /// </summary>
        private string? _savingTaxKey;
        private string? _savingAvailabilityKey;
        /// <summary>
        /// Starts true, unlike every other flag here.
        /// </summary>
        private bool _isLoading = true;
        private bool _isBulkSaving;
        private bool _isSavingAllTax;

        /// <summary>
        /// Tab keys are lowercase single words, while the constants below are capitalised words,
        /// some with spaces.
        /// </summary>
        private const string InventoryAdjustmentsTab = "adjustments";
        private const string InventoryStockTab = "stock";
        private const string InventoryHsnTab = "hsn";
        private const string InventoryAuditTab = "audit";
        private const string InventoryAgeingTab = "ageing";
        private const string InventoryReportsTab = "reports";
        /// <summary>
        /// AllItemsFilter, AllBuckets, AllPriorities and AllSuppliers all equal "All", so a string
        /// matching one matches all four.
        /// </summary>
        private const string AllItemsFilter = "All";
        private const string UnmappedHsnFilter = "Unmapped HSN";
        private const string AvailableFilter = "Available";
        private const string LowInventoryFilter = "Low Inventory";
        private const string OutOfStockFilter = "Out of Stock";
        private const string NearExpiryFilter = "Near Expiry";
        private const string ExpiredFilter = "Expired";
        private const string InactiveFilter = "Inactive";
        private const string AllBuckets = "All";
        private const string FreshBucket = "Fresh";
        /// <summary>
        /// WatchBucket and WatchPriority both equal "Watch".
        /// </summary>
        private const string WatchBucket = "Watch";
        private const string SlowBucket = "Slow";
        private const string DormantBucket = "Dormant";
        private const string AllPriorities = "All";
        private const string AllSuppliers = "All";
        private const string UrgentPriority = "Urgent";
        private const string HighPriority = "High";
        private const string WatchPriority = "Watch";
    }
}
