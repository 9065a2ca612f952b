/*
 * Tenant records for the admin side, plus the input for one approval check. ClientTenantDto puts
 * several kinds of data into one flat object: identity and GST settings, subscription plan and
 * limits, the linked owner account, many setup and usage counts, hub health, and the latest
 * invoice, GRN, shift and approval. Every figure is just a property with a default; nothing here
 * computes the counts or checks them against the subscription limits. ApprovalValidationRequestDto
 * bundles an outlet, an action code, a PIN and context strings into one request.
 */
using System;
using System.Collections.Generic;

namespace POS.Shared.Dtos;

public class ClientTenantDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ContactName { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    /// <summary>
    /// Country defaults to "India" and IsGstRegistered defaults to true, while Gstin starts empty.
    /// </summary>
    public string Country { get; set; } = "India";
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public bool IsGstRegistered { get; set; } = true;
    public string Gstin { get; set; } = string.Empty;
    public string LegalName { get; set; } = string.Empty;
    /// <summary>
    /// Profile and POS experience default to "GENERAL_RETAIL" and "Retail", and of the two POS
    /// flags only retail is enabled.
    /// </summary>
    public string BusinessProfileCode { get; set; } = "GENERAL_RETAIL";
    public string PreferredPosExperience { get; set; } = "Retail";
    public bool CanUseRetailPos { get; set; } = true;
    public bool CanUseFoodPos { get; set; }
    public bool RequireHsnForGstBilling { get; set; }
    /// <summary>
    /// A new instance describes a free trial pending setup, and the end dates below stay null until
    /// they are filled.
    /// </summary>
    public string ProvisioningStatus { get; set; } = "PendingSetup";
    public string SubscriptionStatus { get; set; } = "Trial";
    public string SubscriptionPlanCode { get; set; } = "TRIAL";
    public string SubscriptionPlanName { get; set; } = "Free trial";
    public string SubscriptionBillingCycle { get; set; } = "Trial";
    public DateTime? SubscriptionEndsAt { get; set; }
    public DateTime? SubscriptionGraceEndsAt { get; set; }
    public DateTime? TrialEndsAt { get; set; }
    /// <summary>
    /// Default limits are one outlet, five users and two devices per outlet.
    /// </summary>
    public int SubscriptionMaxOutlets { get; set; } = 1;
    public int SubscriptionMaxUsers { get; set; } = 5;
    public int SubscriptionMaxDevicesPerOutlet { get; set; } = 2;
    /// <summary>
    /// Feature codes start as an empty list, so the list is non-null after construction.
    /// </summary>
    public List<string> EnabledFeatureCodes { get; set; } = new();
    /// <summary>
    /// Unlike IsActive on the print route DTOs, this defaults to false.
    /// </summary>
    public bool IsActive { get; set; }
    /// <summary>
    /// The owner fields describe one linked account, and the name fields keep their empty defaults
    /// unless they are set.
    /// </summary>
    public int? OwnerAuthUserId { get; set; }
    public string OwnerUserName { get; set; } = string.Empty;
    public string OwnerDisplayName { get; set; } = string.Empty;
    public bool OwnerIsActive { get; set; }
    public DateTime? OwnerLinkedAt { get; set; }
    public DateTime? OwnerLastLoginAt { get; set; }
    /// <summary>
    /// Counts are plain ints that default to 0, so a 0 can mean either none or not filled in.
    /// </summary>
    public int OutletCount { get; set; }
    public int ActiveOutletCount { get; set; }
    public int StaffUserCount { get; set; }
    public int ActiveStaffUserCount { get; set; }
    public int MenuCount { get; set; }
    public int ActiveMenuCount { get; set; }
    public int ActiveCategoryCount { get; set; }
    public int ActiveProductCount { get; set; }
    public int PricedProductCount { get; set; }
    public int HsnMappedProductCount { get; set; }
    public int UomConfiguredProductCount { get; set; }
    public int CostedProductCount { get; set; }
    public int ReorderConfiguredProductCount { get; set; }
    public int CommissionProductCount { get; set; }
    public int StockedProductCount { get; set; }
    public int ActiveSupplierCount { get; set; }
    public int CompletedGrnCount { get; set; }
    public int ActiveCustomerCount { get; set; }
    public int OperatingExpenseCount { get; set; }
    public int VariantProductCount { get; set; }
    public int SerialTrackedProductCount { get; set; }
    public int AvailableSerialCount { get; set; }
    public int BatchTrackedProductCount { get; set; }
    public int ActiveBatchCount { get; set; }
    public int PrintRouteCount { get; set; }
    public int OnlinePrintBridgeCount { get; set; }
    public int RegisteredHubCount { get; set; }
    public int HubCoveredOutletCount { get; set; }
    public int OperationalHubCount { get; set; }
    public int OnlineHubCount { get; set; }
    /// <summary>
    /// These two hub counters are long, while every other count in the class is int.
    /// </summary>
    public long PendingHubUploadCount { get; set; }
    public long FailedHubOperationCount { get; set; }
    public DateTime? LastHubSeenAt { get; set; }
    public string HubLastError { get; set; } = string.Empty;
    public DateTime? FirstOutletCreatedAt { get; set; }
    public DateTime? FirstStaffUserCreatedAt { get; set; }
    public DateTime? FirstMenuCreatedAt { get; set; }
    /// <summary>
    /// Each Latest* group pairs empty strings with nullable dates, so an absent record shows as
    /// empty text and a null time.
    /// </summary>
    public string LatestInvoiceNumber { get; set; } = string.Empty;
    public decimal? LatestInvoiceTotal { get; set; }
    public DateTime? LatestInvoiceAt { get; set; }
    public string LatestInvoiceOutletName { get; set; } = string.Empty;
    public string LatestGrnNumber { get; set; } = string.Empty;
    public DateTime? LatestGrnAt { get; set; }
    public string LatestGrnOutletName { get; set; } = string.Empty;
    public string LatestGrnStatus { get; set; } = string.Empty;
    public string LatestShiftNumber { get; set; } = string.Empty;
    public DateTime? LatestShiftAt { get; set; }
    public string LatestShiftOutletName { get; set; } = string.Empty;
    public string LatestShiftStatus { get; set; } = string.Empty;
    public string LatestApprovalActionName { get; set; } = string.Empty;
    /// <summary>
    /// A nullable bool with three states, so null stays distinct from false.
    /// </summary>
    public bool? LatestApprovalIsApproved { get; set; }
    public DateTime? LatestApprovalAt { get; set; }
    public string LatestApprovalOutletName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Holds one approval check: the outlet, action code and PIN, plus bill token, table code and
/// reason strings, all defaulting to empty.
/// </summary>
public class ApprovalValidationRequestDto
{
    public int OutletId { get; set; }
    public string ActionCode { get; set; } = string.Empty;
    public string Pin { get; set; } = string.Empty;
    public string BillToken { get; set; } = string.Empty;
    public string TableCode { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}
