using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using POS.Shared.State;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/custom-orders")]
public partial class CustomCakeOrdersPage : ComponentBase
{
    private bool _mutating;
    private decimal _ruleRadius;
    private decimal _ruleFee;
    private bool _savingDraft;
    private bool _canSettings;
    private bool _storageBusy;
    private bool _confirmCleanup;
    private CustomOrderStorageSummary? _storage;
    private DateTime? _selectedDay;
    private bool _showNewOrder;
    private CakeOrder? _selectedOrder;
    private int? _outletId;
    private CustomOrderSettingsDto? _settings;
    private CustomOrderReport? _report;
    private int? _defaultProductId;
    private int _selectedTaxRuleId;
    private decimal _newPrice;
    private decimal _newAdvance;
    private decimal _newDeliveryFee;

    private sealed class CakeOrder
    {
        public int Id { get; set; }
        public int? SaleId { get; set; }
        public int? SaleReturnId { get; set; }
        public string CustomerName { get; set; } = "";
        public string Phone { get; set; } = "";
        public DateTime OrderDateTime { get; set; } = DateTime.Now;
        public int? ProductId { get; set; }
        public string Occasion { get; set; } = "";
        public string Message { get; set; } = "";
        public string SpecialRequest { get; set; } = "";
        public decimal Price { get; set; }
        public decimal AdvancePayment { get; set; }
        public decimal DeliveryFee { get; set; }
        public string DeliveryAddress { get; set; } = "";
        public POS.Shared.State.CustomOrderStatus Status { get; set; } = POS.Shared.State.CustomOrderStatus.Pending;
        public bool IsPaid { get; set; }
        public int? AssignedBakerId { get; set; }
        public DateTime? PickupOrDeliveryDateTime { get; set; }
        public string? SnapshotProductName { get; set; }
        public string SnapshotTaxName { get; set; } = "";
        public decimal SnapshotTaxPercent { get; set; }
    }
}
