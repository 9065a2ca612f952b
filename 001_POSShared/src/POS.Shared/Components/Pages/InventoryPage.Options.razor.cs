/*
 * Holds the state of the inventory page. Fixed option lists cover adjustment reasons, item status
 * filters and the page tabs. The fields hold the loaded overview, valuation, ageing and reorder
 * reports, the outlet, rule, ledger and audit lists, the search and filter strings, and the drafts
 * for adjustments, transfers and serial or unit corrections. Per-item tax edits sit in a keyed
 * buffer, apart from the loaded product data.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.Enums;
using POS.Shared.Services;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;

namespace POS.Shared.Components.Pages;

public partial class InventoryPage : ComponentBase
{
    /// <summary>
    /// The first entry matches the default reason of the adjustment draft and the preset picker.
    /// </summary>
    private static readonly string[] ReasonPresets =
    [
        "Stock count correction",
        "Damaged item",
        "Expired item",
        "Opening stock correction",
        "Receiving mismatch",
        "Internal use",
        "Other"
    ];
    /// <summary>
    /// Each label is the same as its value. "All" matches the starting status filter.
    /// </summary>
    private static readonly (string Label, string Value)[] ItemStatusFilters =
    [
        ("All", "All"),
        ("Unmapped HSN", "Unmapped HSN"),
        ("Available", "Available"),
        ("Low Inventory", "Low Inventory"),
        ("Out of Stock", "Out of Stock"),
        ("Near Expiry", "Near Expiry"),
        ("Expired", "Expired"),
        ("Inactive", "Inactive")
    ];

    private InventoryOverviewDto _overview = new();
    private InventoryValuationDto _valuation = new();
    private InventoryAgeingReportDto _ageing = new();
    private InventoryReorderReportDto _reorder = new();
    private List<OutletDto> _outlets = new();
    private List<ApprovalRuleDto> _approvalRules = new();
    private List<TaxRuleDto> _taxRules = new();
    private List<StockLedgerLineDto> _ledgerLines = new();
    private List<InventoryAuditLogDto> _auditLogs = new();
    /// <summary>
    /// A new adjustment starts as a stock-in of one unit, recorded as a manual adjustment with the
    /// first preset reason.
    /// </summary>
    private InventoryAdjustmentDto _adjustment = new()
    {
        MovementType = StockMovementType.StockIn,
        ReferenceType = ReferenceType.ManualAdjustment,
        Quantity = 1,
        Reason = "Stock count correction"
    };
    private InventoryTransferDto _transfer = new();
    private string _serialCorrectionText = "";
    private OutletStockUnitSelection _unitCorrection = new();
    private string _selectedItemKey = string.Empty;
    private string _ledgerItemKey = string.Empty;
    /// <summary>
    /// Starts equal to the draft's Reason, so the picker and the draft agree before any change.
    /// </summary>
    private string _reasonPreset = "Stock count correction";
    private string _itemSearch = string.Empty;
    private string _itemStatusFilter = "All";
    private string _bulkHsnCode = string.Empty;
    private string _valuationSearch = string.Empty;
    private string _ageingSearch = string.Empty;
    private string _ageingBucketFilter = "All";
    private string _reorderSearch = string.Empty;
    private string _reorderPriorityFilter = "All";
    private string _reorderSupplierFilter = "All";
    /// <summary>
    /// Keyed by item key. Each entry holds edited HSN and GST values apart from the product DTO, so
    /// they can change without touching the loaded data.
    /// </summary>
    private readonly Dictionary<string, InventoryTaxEditModel> _taxEdits = new();
    /// <summary>
    /// Case-insensitive, so "abc" and "ABC" count as one selected item.
    /// </summary>
    private readonly HashSet<string> _selectedInventoryKeys = new(StringComparer.OrdinalIgnoreCase);
    private string _activeInventoryTab = "stock";
    /// <summary>
    /// Id is the tab key. The starting tab "stock" must match one of these Ids.
    /// </summary>
    private static readonly (string Id, string Title, string Description, string Icon)[] InventoryTabs =
    [
        ("adjustments", "Adjustments", "Manual stock changes", "edit_note"),
        ("stock", "Stock Items", "HSN, GST and availability", "inventory_2"),
        ("hsn", "HSN Summary", "GST buckets", "receipt_long"),
        ("audit", "Audit Trail", "Recent changes", "manage_search"),
        ("ageing", "Ageing", "Slow movers", "schedule"),
        ("reports", "Reports", "Valuation and ledger", "analytics")
    ];

    /// <summary>
    /// Editable copy of one product's tax fields, filled from the product when it is made.
    /// </summary>
    private sealed class InventoryTaxEditModel
    {
        public string HsnCode { get; set; } = string.Empty;
        public string GstType { get; set; } = "CGST + SGST";

        public InventoryTaxEditModel(InventoryProductDto item)
        {
            HsnCode = item.HsnCode;
            // A null, empty or blank GstType falls back to "CGST + SGST". For example, an item
            // with GstType " " gets "CGST + SGST".
            GstType = string.IsNullOrWhiteSpace(item.GstType) ? "CGST + SGST" : item.GstType;
            TaxRate = item.TaxRate;
            CessRate = item.CessRate;
        }

        public decimal TaxRate { get; set; }
        public decimal CessRate { get; set; }
        /// <summary>
        /// The constructor does not set it, so it stays null until a rule is picked.
        /// </summary>
        public int? SelectedTaxRuleId { get; set; }
    }

    /// <summary>
    /// One summary row per HSN code, with its item count, total quantity, stock value and tax
    /// label.
    /// </summary>
    private sealed record HsnPreviewRow(
        string HsnCode,
        int ItemCount,
        int Quantity,
        decimal StockValue,
        string TaxLabel);
}
