/*
 * Plain data carriers for SMS messaging and customer-facing documents, with no calls to anything
 * else. They cover SMS setup and template switches, per-client and per-outlet access grants, plan
 * limits, usage and audit, one-time-code requests, provider routing, and the order and repair
 * details shown on a customer document. Lists default to empty instances and most strings to empty
 * text, so readers can enumerate without null checks. Only two members compute anything:
 * `SmsOperationsDto.LowBalance` and `SmsOwnerUsageDto.RemainingSegments`.
 */
using System.Collections.Generic;
namespace POS.Shared.Dtos;
/// <summary>
/// Positional record with value equality, but `Variables` is an array, so two definitions with
/// equal variable contents in different arrays compare unequal.
/// </summary>
public sealed record SmsTemplateDefinition(string Code,string Name,string Category,string Content,string[] Variables);
public sealed class SmsTemplateSettingDto{public string Code{get;set;}="";public bool Enabled{get;set;}public string DltTemplateId{get;set;}="";}
/// <summary>
/// `Header` starts as "ZALVADEX" unless a caller sets it. `Operations` and `Service` are nullable,
/// so consumers must handle a setup that carries neither.
/// </summary>
public sealed class SmsSetupDto{public string PublicBaseUrl{get;set;}="";public string Header{get;set;}="ZALVADEX";public string EntityId{get;set;}="";public List<SmsTemplateSettingDto> Templates{get;set;}=new();public List<SmsQueueItemDto> RecentMessages{get;set;}=new();public SmsOperationsDto? Operations{get;set;}public SmsServiceSettingsDto? Service{get;set;}public bool DeliveryAvailable{get;set;}public bool LocalTesting{get;set;}public bool CanManageRegistration{get;set;}public List<SmsClientOptionDto> Clients{get;set;}=new();}
public sealed class SmsClientOptionDto{public int Id{get;set;}public string Name{get;set;}="";}
/// <summary>
/// Every flag defaults to false, so a fresh instance grants and enables nothing, for both immediate
/// and scheduled sending.
/// </summary>
public sealed class SmsServiceSettingsDto{public bool ScheduledGranted{get;set;}public bool ScheduledSubscriptionAllowed{get;set;}public bool AutomaticRemindersEnabled{get;set;}public int ClientTenantId{get;set;}public bool Granted{get;set;}public bool Enabled{get;set;}public bool SubscriptionAllowed{get;set;}public List<SmsModuleGrantDto> Modules{get;set;}=new();public List<SmsOutletSettingDto> Outlets{get;set;}=new();}
public sealed class SmsModuleGrantDto{public string ModuleCode{get;set;}="";public bool Granted{get;set;}}
/// <summary>
/// Carries only the grant fields of `SmsServiceSettingsDto`. The enabled and subscription flags and
/// the outlet list are not part of a save.
/// </summary>
public sealed class SmsAccessSaveDto{public bool ScheduledGranted{get;set;}public int ClientTenantId{get;set;}public bool Granted{get;set;}public List<SmsModuleGrantDto> Modules{get;set;}=new();}
public sealed class SmsOutletSettingDto{public int OutletId{get;set;}public string Name{get;set;}="";public bool Enabled{get;set;}public bool ScheduledEnabled{get;set;}}
/// <summary>
/// `Balance`, `Total` and `Subtotal` are stored values, not computed, so nothing here keeps them
/// consistent with `Paid`, `Discount` or `Tax`. `CustomOrder` and `Estimate` may be null.
/// </summary>
public sealed class CustomerDocumentDto { public string Title{get;set;} = ""; public string Number{get;set;} = ""; public string ShopName{get;set;} = ""; public string Status{get;set;} = ""; public string Device{get;set;} = ""; public CustomerOrderDetailsDto? CustomOrder{get;set;} public decimal Advance{get;set;} public CustomerRepairEstimateDto? Estimate{get;set;} public string ReportedIssue{get;set;} = ""; public List<CustomerRepairEventDto> RepairEvents{get;set;} = new(); public List<CustomerDocumentLineDto> Lines{get;set;} = new(); public DateTime Date{get;set;} public DateTime? ExpectedDeliveryAt{get;set;} public bool IsFinal{get;set;} public decimal Subtotal{get;set;} public decimal Discount{get;set;} public decimal Tax{get;set;} public decimal Total{get;set;} public decimal Paid{get;set;} public decimal Balance{get;set;} public bool IsRefund{get;set;} }
public sealed class CustomerOrderDetailsDto { public string DesignTitle{get;set;} = ""; public string Flavour{get;set;} = ""; public string CakeMessage{get;set;} = ""; public string FulfilmentType{get;set;} = ""; public string ApprovalStatus{get;set;} = ""; public string ProofStatus{get;set;} = ""; public string InvoiceNumber{get;set;} = ""; public decimal WeightKg{get;set;} public DateTime UpdatedAtUtc{get;set;} public decimal DeliveryFee{get;set;} public List<CustomOrderPhoto> Proofs{get;set;} = new(); public List<CustomOrderReceipt> Payments{get;set;} = new(); public List<CustomerDocumentOrderLineDto> Lines{get;set;} = new(); }
/// <summary>
/// `Total` is stored beside `Quantity` and `UnitPrice` rather than derived from them.
/// </summary>
public sealed record CustomerDocumentOrderLineDto(string Description,decimal Quantity,decimal UnitPrice,decimal Total);
public sealed class CustomerRepairEventDto { public string Status{get;set;} = ""; public DateTime Date{get;set;} }
/// <summary>
/// `Purpose` defaults to "PasswordReset" when the caller does not set it.
/// </summary>
public sealed class SmsOtpRequestDto{public string UserName{get;set;}="";public string Purpose{get;set;}="PasswordReset";}
/// <summary>
/// The default `Message` reads the same whether or not the account has a registered number.
/// </summary>
public sealed class SmsOtpChallengeDto{public Guid ChallengeId{get;set;}public string Message{get;set;}="If this account has a registered mobile number, a code will be sent shortly.";}
/// <summary>
/// Unlike the other `Enabled` flags in these types, this one defaults to true, so a preference
/// created without setting it switches the template on.
/// </summary>
public sealed class SmsPreferenceDto{public int OutletId{get;set;}public string TemplateCode{get;set;}="";public bool Enabled{get;set;}=true;}
/// <summary>
/// `LowBalance` is true if the plan looks unset or either usage figure has reached 80 percent.
/// Unset means zero segments, a null price or a zero spend limit. With `MonthlySegments` 1000,
/// `UsedSegments` 800 meets 800 and flags low while 799 does not. With a limit of 500, a
/// `ReservedCost` of 400 flags low.
/// </summary>
public sealed class SmsOperationsDto{public List<SmsModuleGrantDto> PlanModules{get;set;}=new();public string PlanCode{get;set;}="";public int ClientTenantId{get;set;}public int MonthlySegments{get;set;}public decimal? SegmentPrice{get;set;}public decimal MonthlySpendLimit{get;set;}public int UsedSegments{get;set;}public decimal ReservedCost{get;set;}public bool LowBalance=>MonthlySegments==0||SegmentPrice is null||MonthlySpendLimit==0||UsedSegments>=MonthlySegments*0.8m||ReservedCost>=MonthlySpendLimit*0.8m;public bool ScheduledIncluded{get;set;}public List<SmsPreferenceDto> Preferences{get;set;}=new();public List<SmsAuditDto> Audit{get;set;}=new();}
public sealed class SmsOperationsSaveDto{public int ClientTenantId{get;set;}public decimal MonthlySpendLimit{get;set;}public List<SmsPreferenceDto> Preferences{get;set;}=new();}
/// <summary>
/// `NotMapped` keeps Entity Framework from mapping `PlanModules` and `ScheduledIncluded` when this
/// class is used as an entity. Both are nullable, so "not supplied" stays distinct from an empty
/// list or false.
/// </summary>
public sealed class SmsPlanLimitDto{public string PlanCode{get;set;}="";[System.ComponentModel.DataAnnotations.Schema.NotMapped]public List<SmsModuleGrantDto>? PlanModules{get;set;}[System.ComponentModel.DataAnnotations.Schema.NotMapped]public bool? ScheduledIncluded{get;set;}public int MonthlySegments{get;set;}public decimal? SegmentPrice{get;set;}}
/// <summary>
/// A null `OutletId` means no outlet is named.
/// </summary>
public sealed class SmsTestRequestDto{public int ClientTenantId{get;set;}public int? OutletId{get;set;}}
public sealed class SmsOwnerUsageDto
{
    /// <summary>
    /// `RemainingSegments` clamps at zero: 100 monthly and 120 used gives 0, not -20.
    /// </summary>
    public bool Enabled{get;set;} public bool SubscriptionAllowed{get;set;} public bool ProviderAvailable{get;set;} public string PlanCode{get;set;}=""; public int MonthlySegments{get;set;} public int UsedSegments{get;set;} public int RemainingSegments=>Math.Max(0,MonthlySegments-UsedSegments); public decimal MonthlySpendLimit{get;set;} public decimal ReservedCost{get;set;}
    public List<SmsOwnerScopeDto> Scopes{get;set;}=new(); public List<SmsOwnerMessageDto> Messages{get;set;}=new();
}
/// <summary>
/// Scope → module → notification forms a three-level tree for one outlet.
/// </summary>
public sealed class SmsOwnerScopeDto
{
    public int OutletId{get;set;} public string Name{get;set;}=""; public bool Enabled{get;set;}
    public List<SmsOwnerModuleDto> Modules{get;set;}=new();
}
public sealed class SmsOwnerModuleDto
{
    public string Name{get;set;}=""; public List<SmsOwnerNotificationDto> Notifications{get;set;}=new();
}
public sealed class SmsOwnerNotificationDto
{
    public string Name{get;set;}=""; public bool Enabled{get;set;}
}

public sealed class SmsProviderConfigDto
{
    /// <summary>
    /// `Provider` defaults to "MSG91". `HasApiKey` is a separate flag that nothing here derives
    /// from `ApiKey`.
    /// </summary>
    public bool Enabled{get;set;} public string Provider{get;set;}="MSG91"; public string ApiKey{get;set;}=""; public bool HasApiKey{get;set;} public bool LocalOverride{get;set;}
    public List<string> AvailableProviders{get;set;}=new();
    public List<SmsProviderRouteDto> Routes{get;set;}=new();
}
public sealed class SmsProviderRouteDto
{
    public string Code{get;set;}=""; public bool Enabled{get;set;}
    public string ProviderTemplateId{get;set;}="";
    /// <summary>
    /// `VariableNames` starts as an empty array, never null, unless a caller assigns null.
    /// </summary>
    public string[] VariableNames{get;set;}=Array.Empty<string>();
}
