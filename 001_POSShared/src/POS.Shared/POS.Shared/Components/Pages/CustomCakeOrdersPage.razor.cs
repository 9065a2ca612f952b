/*
 * Declares part of a Blazor page component's state as private fields (flags, nullable references,
 * ids and decimal amounts), with no members here that read or set them.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using POS.Shared.Components.Layout;
using POS.Shared.Dtos;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
namespace POS.Shared.Components.Pages;

public partial class CustomCakeOrdersPage : ComponentBase
{
    /// <summary>
    /// Each bool starts as false and each nullable field as null until assigned.
    /// </summary>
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
    /// <summary>
    /// Nullable ints let "no value" be told apart from an id of zero.
    /// </summary>
    private int? _outletId;
    private CustomOrderSettingsDto? _settings;
    private CustomOrderReport? _report;
    private int? _defaultProductId;
    private int _selectedTaxRuleId;
    /// <summary>
    /// Decimal amounts start at zero.
    /// </summary>
    private decimal _newPrice;
    private decimal _newAdvance;
    private decimal _newDeliveryFee;
}
