/*
 * Wraps the owner-admin, super-admin and subscription HTTP endpoints in typed async methods that
 * each return an ApiResult. Every call builds a new authorized HttpClient from the injected
 * factory and auth service, sends one request, and hands that work to ApiClientHelper.ExecuteAsync
 * along with a short label naming the operation. Most reads deserialize JSON and replace a null
 * body with an empty DTO or list. Most writes check the status through
 * EnsureSuccessOrThrowFriendlyAsync before reading the returned DTO, and deletes report true once
 * that check passes. The class keeps no state beyond the two injected services, so its methods
 * need no call order and each builds its own route and query string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using POS.Shared.Dtos;
using POS.Shared.Exceptions;

namespace POS.Shared.Services;

/// <summary>
/// The only fields are the two injected services, and they are never reassigned. Each method asks
/// the helper for a new client instead of caching one, so whatever authorization the helper
/// attaches is applied again on every request.
/// </summary>
public class OwnerAdminApiClient
{
    /// <summary>
    /// Supplies the HttpClient instances. It is handed to
    /// ApiClientHelper.CreateAuthorizedClientAsync on every call together with _authService.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Passed alongside the factory so the helper can authorize each client it creates. No method
    /// in this class calls it directly.
    /// </summary>
    private readonly IClientAuthService _authService;

    /// <summary>
    /// Stores both dependencies exactly as given, without null checks.
    /// </summary>
    public OwnerAdminApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
    {
        _httpClientFactory = httpClientFactory;
        _authService = authService;
    }

    /// <summary>
    /// Typical read: the client is created, the JSON body is deserialized, and the ?? turns a
    /// literal JSON null into a new empty DTO. A successful call therefore carries a non-null
    /// dashboard object. The whole lambda runs inside ExecuteAsync, with "Owner dashboard" passed
    /// as its label.
    /// </summary>
    public Task<ApiResult<OwnerDashboardDto>> GetDashboardAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<OwnerDashboardDto>("api/owner-admin/dashboard", cancellationToken) ?? new OwnerDashboardDto(), "Owner dashboard");

    /// <summary>
    /// Same read pattern for the outlet list. A null body becomes an empty list, so callers can
    /// enumerate the result without a null check.
    /// </summary>
    public Task<ApiResult<List<OutletDto>>> GetOutletsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<OutletDto>>("api/owner-admin/outlets", cancellationToken) ?? new List<OutletDto>(), "Outlets");

    /// <summary>
    /// Country list for location pickers, with no parameters. A null body yields an empty list.
    /// </summary>
    public Task<ApiResult<List<LocationCountryDto>>> GetCountriesAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<LocationCountryDto>>("api/owner-admin/locations/countries", cancellationToken) ?? new List<LocationCountryDto>(), "Location countries");

    /// <summary>
    /// The country code is percent-encoded with Uri.EscapeDataString, so characters such as
    /// '&amp;', '=' or spaces cannot break out of the single query parameter. A null code makes
    /// EscapeDataString throw ArgumentNullException inside the delegate, before any request is
    /// sent.
    /// </summary>
    public Task<ApiResult<List<LocationStateDto>>> GetStatesAsync(string countryCode, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<LocationStateDto>>($"api/owner-admin/locations/states?countryCode={Uri.EscapeDataString(countryCode)}", cancellationToken) ?? new List<LocationStateDto>(), "Location states");

    /// <summary>
    /// Mirrors GetStatesAsync one level down: the state code is escaped into the query, and a null
    /// body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<LocationCityDto>>> GetCitiesAsync(string stateCode, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<LocationCityDto>>($"api/owner-admin/locations/cities?stateCode={Uri.EscapeDataString(stateCode)}", cancellationToken) ?? new List<LocationCityDto>(), "Location cities");

    /// <summary>
    /// Typical write: POST the DTO as JSON, verify the status, then deserialize the echoed entity.
    /// The same endpoint receives the upsert DTO whatever its contents; this client does not tell
    /// apart a create from an update.
    /// </summary>
    public Task<ApiResult<OutletDto>> SaveOutletAsync(OutletUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/outlets", request, cancellationToken);
        // The status check must come before reading the body, or an error payload would be parsed
        // as an OutletDto. The helper throws on failure, so the next line runs only for success
        // codes.
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // Unlike the reads, a JSON null body is passed through as null rather than swapped for an
        // empty DTO.
        return await response.Content.ReadFromJsonAsync<OutletDto>(cancellationToken);
    }, "Outlet save");

    /// <summary>
    /// The outlet is removed by id, and the force flag travels as a query parameter. The result is
    /// true once the server accepts the request.
    /// </summary>
    public Task<ApiResult<bool>> DeleteOutletAsync(int outletId, bool force = false, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/outlets/{outletId}?force={force.ToString().ToLowerInvariant()}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // Reached only after the status check passes. Failures leave through the exception thrown
        // by the helper, so this method never returns false.
        return true;
    }, "Outlet delete");

    /// <summary>
    /// Asks the server to issue a new captain sync code for one outlet and returns the updated
    /// outlet.
    /// </summary>
    public Task<ApiResult<OutletDto>> RegenerateCaptainSyncCodeAsync(int outletId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsync($"api/owner-admin/outlets/{outletId}/captain-sync-code", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<OutletDto>(cancellationToken);
    }, "Captain sync code");

    /// <summary>
    /// Tables are listed per outlet, with the outlet id in the route. A null body becomes an empty
    /// list.
    /// </summary>
    public Task<ApiResult<List<AdminDiningTableDto>>> GetTablesAsync(int outletId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<AdminDiningTableDto>>($"api/owner-admin/outlets/{outletId}/tables", cancellationToken) ?? new List<AdminDiningTableDto>(), "Outlet tables");

    /// <summary>
    /// Same write pattern as SaveOutletAsync, against the tables endpoint.
    /// </summary>
    public Task<ApiResult<AdminDiningTableDto>> SaveTableAsync(DiningTableUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/tables", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<AdminDiningTableDto>(cancellationToken);
    }, "Table save");

    /// <summary>
    /// Deletes a table by id and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteTableAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/tables/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Table delete");

    /// <summary>
    /// Menus are listed per outlet. A null body yields an empty list.
    /// </summary>
    public Task<ApiResult<List<AdminMenuDto>>> GetMenusAsync(int outletId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<AdminMenuDto>>($"api/owner-admin/outlets/{outletId}/menus", cancellationToken) ?? new List<AdminMenuDto>(), "Outlet menus");

    /// <summary>
    /// Posts the menu DTO and returns the server's copy of the saved menu.
    /// </summary>
    public Task<ApiResult<AdminMenuDto>> SaveMenuAsync(MenuUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/menus", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<AdminMenuDto>(cancellationToken);
    }, "Menu save");

    /// <summary>
    /// Deletes a menu by id, following the same delete pattern as tables and outlets.
    /// </summary>
    public Task<ApiResult<bool>> DeleteMenuAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/menus/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Catalog delete");

    /// <summary>
    /// Reads the assignment set for one menu. A null body yields an empty MenuAssignmentsDto.
    /// </summary>
    public Task<ApiResult<MenuAssignmentsDto>> GetMenuAssignmentsAsync(int menuId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<MenuAssignmentsDto>($"api/owner-admin/menus/{menuId}/assignments", cancellationToken) ?? new MenuAssignmentsDto(), "Menu assignments");

    /// <summary>
    /// Posts the whole assignment request to a shared route; the menu is identified by the DTO, not
    /// the URL. Returns the resulting assignment set.
    /// </summary>
    public Task<ApiResult<MenuAssignmentsDto>> SaveMenuAssignmentsAsync(MenuAssignmentUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/menus/assignments", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<MenuAssignmentsDto>(cancellationToken);
    }, "Menu assignment save");

    /// <summary>
    /// Tenant-wide currency settings. A null body becomes a default CurrencySettingsDto.
    /// </summary>
    public Task<ApiResult<CurrencySettingsDto>> GetCurrencySettingsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<CurrencySettingsDto>("api/owner-admin/settings/currency", cancellationToken) ?? new CurrencySettingsDto(), "Currency settings");

    /// <summary>
    /// Saves the currency settings with an upsert DTO and returns the stored settings.
    /// </summary>
    public Task<ApiResult<CurrencySettingsDto>> SaveCurrencySettingsAsync(CurrencySettingsUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/settings/currency", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CurrencySettingsDto>(cancellationToken);
    }, "Currency settings save");

    /// <summary>
    /// Reads the credit policy. A null body becomes a default CreditPolicySettingsDto.
    /// </summary>
    public Task<ApiResult<CreditPolicySettingsDto>> GetCreditPolicySettingsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<CreditPolicySettingsDto>("api/owner-admin/settings/credit-policy", cancellationToken) ?? new CreditPolicySettingsDto(), "Credit policy settings");

    /// <summary>
    /// Sends the same DTO type that GetCreditPolicySettingsAsync returns, so a fetched object can
    /// be edited and posted back unchanged in shape.
    /// </summary>
    public Task<ApiResult<CreditPolicySettingsDto>> SaveCreditPolicySettingsAsync(CreditPolicySettingsDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/settings/credit-policy", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CreditPolicySettingsDto>(cancellationToken);
    }, "Credit policy settings save");

    /// <summary>
    /// Lists coupons, optionally narrowed to active ones or to one outlet.
    /// </summary>
    public Task<ApiResult<List<DiscountCouponDto>>> GetDiscountCouponsAsync(bool activeOnly = false, int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // activeOnly is always sent and outletId only when supplied. For example, activeOnly false
        // with outletId 7 gives "activeOnly=false&outletId=7", and with no outlet just
        // "activeOnly=false".
        var query = $"activeOnly={activeOnly.ToString().ToLowerInvariant()}";
        if (outletId.HasValue)
        {
            query += $"&outletId={outletId.Value}";
        }

        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<DiscountCouponDto>>($"api/owner-admin/discount-coupons?{query}", cancellationToken) ?? new List<DiscountCouponDto>();
    }, "Discount coupons");

    /// <summary>
    /// Saves a coupon from its upsert DTO and returns the stored coupon.
    /// </summary>
    public Task<ApiResult<DiscountCouponDto>> SaveDiscountCouponAsync(DiscountCouponUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/discount-coupons", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<DiscountCouponDto>(cancellationToken);
    }, "Discount coupon save");

    /// <summary>
    /// Deletes a coupon by id and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteDiscountCouponAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/discount-coupons/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Discount coupon delete");

    /// <summary>
    /// Asks the server to price a coupon redemption. bestOffer goes in the query and the quote
    /// request in the body. The successful result may be null when no coupon applies.
    /// </summary>
    public Task<ApiResult<DiscountCouponDto>> QuoteCouponRedemptionAsync(CouponRedemptionQuoteDto request, bool bestOffer = false, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync($"api/owner-admin/discount-coupons/quote?bestOffer={bestOffer.ToString().ToLowerInvariant()}", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // The body is read as text rather than with ReadFromJsonAsync. ReadFromJsonAsync fails on
        // an empty body with a JsonException, and here an empty body must mean "no coupon".
        var responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
        // An empty or whitespace body, or the literal null in any letter case and with surrounding
        // whitespace, becomes a null coupon instead of an error.
        if (string.IsNullOrWhiteSpace(responseBody) || string.Equals(responseBody.Trim(), "null", System.StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // JsonSerializerDefaults.Web gives camelCase names and case-insensitive property matching,
        // the same settings ReadFromJsonAsync uses elsewhere in this class, so the DTO binds the
        // same way on both paths.
        return JsonSerializer.Deserialize<DiscountCouponDto>(responseBody, new JsonSerializerOptions(JsonSerializerDefaults.Web));
    }, "Coupon redemption");

    /// <summary>
    /// Returns every invoice series configuration as a list. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<InvoiceSeriesSettingsDto>>> GetInvoiceSeriesSettingsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<InvoiceSeriesSettingsDto>>("api/owner-admin/settings/invoice-series", cancellationToken) ?? new List<InvoiceSeriesSettingsDto>(), "Invoice series settings");

    /// <summary>
    /// Saves one series from its upsert DTO and returns the stored series.
    /// </summary>
    public Task<ApiResult<InvoiceSeriesSettingsDto>> SaveInvoiceSeriesSettingsAsync(InvoiceSeriesSettingsUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/settings/invoice-series", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<InvoiceSeriesSettingsDto>(cancellationToken);
    }, "Invoice series save");

    /// <summary>
    /// clientTenantId narrows the rules to one tenant only when it is positive.
    /// </summary>
    public Task<ApiResult<List<TaxRuleDto>>> GetTaxRulesAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<TaxRuleDto>>("api/owner-admin/settings/tax-rules" + (clientTenantId.HasValue && clientTenantId.Value > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty), cancellationToken) ?? new List<TaxRuleDto>(), "Tax rules");

    /// <summary>
    /// Reads the tax profile, optionally for a named tenant. A null body becomes an empty
    /// ClientTaxProfileDto.
    /// </summary>
    public Task<ApiResult<ClientTaxProfileDto>> GetClientTaxProfileAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // Unlike GetTaxRulesAsync, any value that is present is sent, including 0 or a negative
        // id. Only null omits the parameter.
        var query = clientTenantId.HasValue ? $"?clientTenantId={clientTenantId.Value}" : string.Empty;
        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<ClientTaxProfileDto>("api/owner-admin/settings/tax-profile" + query, cancellationToken) ?? new ClientTaxProfileDto();
    }, "Tax profile");

    /// <summary>
    /// Saves a tax rule and returns the stored rule.
    /// </summary>
    public Task<ApiResult<TaxRuleDto>> SaveTaxRuleAsync(TaxRuleUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/settings/tax-rules", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<TaxRuleDto>(cancellationToken);
    }, "Tax rule save");

    /// <summary>
    /// Deletes a tax rule by id and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteTaxRuleAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/settings/tax-rules/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Tax rule delete");

    /// <summary>
    /// Lists GST amendments. The optional tenant filter follows the same positive-only rule as
    /// GetTaxRulesAsync.
    /// </summary>
    public Task<ApiResult<List<GstAmendmentDto>>> GetGstAmendmentsAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<GstAmendmentDto>>("api/owner-admin/settings/gst-amendments" + (clientTenantId.HasValue && clientTenantId.Value > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty), cancellationToken) ?? new List<GstAmendmentDto>(), "GST amendments");

    /// <summary>
    /// Creates or updates an amendment from its upsert DTO and returns the stored amendment.
    /// </summary>
    public Task<ApiResult<GstAmendmentDto>> SaveGstAmendmentAsync(GstAmendmentUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // The client task is awaited on its own first, and then the POST is awaited on the
        // resulting client.
        var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
            .PostAsJsonAsync("api/owner-admin/settings/gst-amendments", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<GstAmendmentDto>(cancellationToken);
    }, "GST amendment save");

    /// <summary>
    /// Moves an amendment forward by posting to its submit route with no body. The id here is a
    /// long, unlike the int ids used for most other entities.
    /// </summary>
    public Task<ApiResult<GstAmendmentDto>> SubmitGstAmendmentAsync(long id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
            .PostAsync($"api/owner-admin/settings/gst-amendments/{id}/submit", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<GstAmendmentDto>(cancellationToken);
    }, "GST amendment submission");

    /// <summary>
    /// Approval and rejection share one DTO. The approve flag picks between the approve and reject
    /// routes, so the body itself does not carry the decision.
    /// </summary>
    public Task<ApiResult<GstAmendmentDto>> DecideGstAmendmentAsync(GstAmendmentDecisionDto request, bool approve, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
            .PostAsJsonAsync(approve ? "api/owner-admin/settings/gst-amendments/approve" : "api/owner-admin/settings/gst-amendments/reject", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<GstAmendmentDto>(cancellationToken);
    }, "GST amendment review");

    /// <summary>
    /// Fetches a simulation for one amendment by its id. A null body becomes an empty
    /// GstAmendmentSimulationDto.
    /// </summary>
    public Task<ApiResult<GstAmendmentSimulationDto>> SimulateGstAmendmentAsync(long id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<GstAmendmentSimulationDto>($"api/owner-admin/settings/gst-amendments/{id}/simulation", cancellationToken) ?? new GstAmendmentSimulationDto(), "GST amendment simulation");

    /// <summary>
    /// Posts with no body to apply an amendment to products, and returns the server's result
    /// summary.
    /// </summary>
    public Task<ApiResult<GstAmendmentApplyResultDto>> ApplyGstAmendmentToProductsAsync(long id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService))
            .PostAsync($"api/owner-admin/settings/gst-amendments/{id}/apply-products", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<GstAmendmentApplyResultDto>(cancellationToken);
    }, "GST product remapping");

    /// <summary>
    /// Both filters are always written into the query. A null interpolates as nothing, so outletId
    /// 4 with no tenant gives "outletId=4&amp;clientTenantId=".
    /// </summary>
    public Task<ApiResult<ReceiptTemplateSettingsDto>> GetReceiptTemplateSettingsAsync(int? outletId = null, int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<ReceiptTemplateSettingsDto>($"api/owner-admin/settings/receipt-template?outletId={outletId}&clientTenantId={clientTenantId}", cancellationToken) ?? new ReceiptTemplateSettingsDto(), "Receipt template settings");

    /// <summary>
    /// Lets a caller pass only a token. In GetReceiptTemplateSettingsAsync(token), the token cannot
    /// bind to the int? first parameter of the fuller overload. This overload forwards with both
    /// filters null.
    /// </summary>
    public Task<ApiResult<ReceiptTemplateSettingsDto>> GetReceiptTemplateSettingsAsync(CancellationToken cancellationToken) => GetReceiptTemplateSettingsAsync(null, null, cancellationToken);

    /// <summary>
    /// Posts the same DTO type that the read returns, and returns the stored template settings.
    /// </summary>
    public Task<ApiResult<ReceiptTemplateSettingsDto>> SaveReceiptTemplateSettingsAsync(ReceiptTemplateSettingsDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/settings/receipt-template", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<ReceiptTemplateSettingsDto>(cancellationToken);
    }, "Receipt template settings save");

    /// <summary>
    /// Lists print routes, optionally for one outlet. Unlike the tax filters, outlet id 0 would
    /// still be sent here, because only HasValue is checked.
    /// </summary>
    public Task<ApiResult<List<PrintRouteDto>>> GetPrintRoutesAsync(int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<PrintRouteDto>>("api/owner-admin/print-routes" + (outletId.HasValue ? $"?outletId={outletId.Value}" : string.Empty), cancellationToken) ?? new List<PrintRouteDto>(), "Print routes");

    /// <summary>
    /// Lists printers through the API rather than querying the local machine. A null body yields an
    /// empty list.
    /// </summary>
    public Task<ApiResult<List<InstalledPrinterDto>>> GetInstalledPrintersAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<InstalledPrinterDto>>("api/owner-admin/print-routes/installed-printers", cancellationToken) ?? new List<InstalledPrinterDto>(), "Installed printers");

    /// <summary>
    /// Resolves the route for one print type. There is no ?? fallback here, so a JSON null body
    /// yields a null PrintRouteDto on success.
    /// </summary>
    public Task<ApiResult<PrintRouteDto>> ResolvePrintRouteAsync(int? outletId, string printType, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // printType is escaped and the outlet is placed first when present. For example, outlet 3
        // and "bill copy" give "outletId=3&printType=bill%20copy". A null printType throws inside
        // EscapeDataString.
        var query = $"printType={Uri.EscapeDataString(printType)}";
        if (outletId.HasValue)
        {
            query = $"outletId={outletId.Value}&{query}";
        }

        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<PrintRouteDto>($"api/owner-admin/print-routes/resolve?{query}", cancellationToken);
    }, "Print route resolve");

    /// <summary>
    /// Saves a print route and returns the stored route.
    /// </summary>
    public Task<ApiResult<PrintRouteDto>> SavePrintRouteAsync(PrintRouteUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/print-routes", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintRouteDto>(cancellationToken);
    }, "Print route save");

    /// <summary>
    /// Deletes a print route by id and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> DeletePrintRouteAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/print-routes/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Print route delete");

    /// <summary>
    /// Uses the super-admin route family with the same authorized client. A null body yields an
    /// empty client list.
    /// </summary>
    public Task<ApiResult<List<ClientTenantDto>>> GetClientsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<ClientTenantDto>>("api/super-admin/clients", cancellationToken) ?? new List<ClientTenantDto>(), "Clients");

    /// <summary>
    /// Reads the platform-wide fleet dashboard from the super-admin routes. A null body becomes an
    /// empty DTO.
    /// </summary>
    public Task<ApiResult<PlatformFleetDashboardDto>> GetPlatformFleetAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<PlatformFleetDashboardDto>("api/super-admin/fleet", cancellationToken) ?? new PlatformFleetDashboardDto(), "Platform fleet");

    /// <summary>
    /// The only write in this class that handles a failed status itself instead of calling
    /// EnsureSuccessOrThrowFriendlyAsync.
    /// </summary>
    public Task<ApiResult<ClientTenantDto>> SaveClientAsync(ClientTenantUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/super-admin/clients", request, cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            // The error body is read as problem details. If that yields null, all the ?. accesses
            // give null and the fixed fallback message is used.
            var problem = await response.Content.ReadFromJsonAsync<ApiProblemDetails>(cancellationToken);
            // The message prefers Detail, then Title, then the fixed text. Title is also passed as
            // the exception's second argument.
            throw new BusinessRuleException(problem?.Detail ?? problem?.Title ?? "Unable to save client.", problem?.Title);
        }
        return await response.Content.ReadFromJsonAsync<ClientTenantDto>(cancellationToken);
    }, "Client save");

    /// <summary>
    /// Lists subscription plans from the subscriptions route family. A null body becomes an empty
    /// list.
    /// </summary>
    public Task<ApiResult<List<SubscriptionPlanDto>>> GetSubscriptionPlansAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<SubscriptionPlanDto>>("api/subscriptions/plans", cancellationToken) ?? new List<SubscriptionPlanDto>(), "Subscription plans");

    /// <summary>
    /// Reads the plan catalog as one DTO. A null body gives an empty catalog.
    /// </summary>
    public Task<ApiResult<SubscriptionPlanCatalogDto>> GetSubscriptionPlanCatalogAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<SubscriptionPlanCatalogDto>("api/subscriptions/plans/catalog", cancellationToken) ?? new SubscriptionPlanCatalogDto(), "Subscription plan catalog");

    /// <summary>
    /// Uses PUT, not POST, and puts the plan code into the path, so the code chooses which plan is
    /// written.
    /// </summary>
    public Task<ApiResult<SubscriptionPlanDto>> SaveSubscriptionPlanAsync(SubscriptionPlanDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PutAsJsonAsync("api/subscriptions/plans/" + Uri.EscapeDataString(request.Code), request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<SubscriptionPlanDto>(cancellationToken);
    }, "Subscription plan");

    /// <summary>
    /// Reads the current subscription. The tenant filter is sent only for positive ids, and a null
    /// body becomes an empty DTO.
    /// </summary>
    public Task<ApiResult<TenantSubscriptionDto>> GetSubscriptionAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var query = clientTenantId.HasValue && clientTenantId.Value > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<TenantSubscriptionDto>("api/subscriptions/current" + query, cancellationToken) ?? new TenantSubscriptionDto();
    }, "Subscription");

    /// <summary>
    /// Takes no tenant argument and returns the same DTO type as GetSubscriptionAsync, but from the
    /// notice route.
    /// </summary>
    public Task<ApiResult<TenantSubscriptionDto>> GetSubscriptionNoticeAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<TenantSubscriptionDto>("api/subscriptions/notice", cancellationToken) ?? new TenantSubscriptionDto(), "Subscription notice");

    /// <summary>
    /// Reads subscription history, with the same positive-only tenant filter. A null body becomes
    /// an empty list.
    /// </summary>
    public Task<ApiResult<List<SubscriptionEventDto>>> GetSubscriptionEventsAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var query = clientTenantId.HasValue && clientTenantId.Value > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<SubscriptionEventDto>>("api/subscriptions/events" + query, cancellationToken) ?? new List<SubscriptionEventDto>();
    }, "Subscription history");

    /// <summary>
    /// Reads alerts with the same tenant rule, and an empty list on a null body.
    /// </summary>
    public Task<ApiResult<List<SubscriptionAlertDto>>> GetSubscriptionAlertsAsync(int? clientTenantId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var query = clientTenantId.HasValue && clientTenantId.Value > 0 ? $"?clientTenantId={clientTenantId}" : string.Empty;
        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<SubscriptionAlertDto>>("api/subscriptions/alerts" + query, cancellationToken) ?? new List<SubscriptionAlertDto>();
    }, "Subscription alerts");

    /// <summary>
    /// Marks one alert read with a bodiless POST, and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> MarkSubscriptionAlertReadAsync(long alertId, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsync($"api/subscriptions/alerts/{alertId}/read", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Subscription alert");

    /// <summary>
    /// Posts a change request and returns the subscription as the server reports it after the
    /// change.
    /// </summary>
    public Task<ApiResult<TenantSubscriptionDto>> ChangeSubscriptionAsync(SubscriptionChangeDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/subscriptions/change", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<TenantSubscriptionDto>(cancellationToken);
    }, "Subscription update");

    /// <summary>
    /// Lists the permissions known to the server. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<PermissionDto>>> GetPermissionsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<PermissionDto>>("api/owner-admin/permissions", cancellationToken) ?? new List<PermissionDto>(), "Permissions");

    /// <summary>
    /// Lists roles. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<RoleDto>>> GetRolesAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<RoleDto>>("api/owner-admin/roles", cancellationToken) ?? new List<RoleDto>(), "Roles");

    /// <summary>
    /// Saves a role from its upsert DTO and returns the stored role.
    /// </summary>
    public Task<ApiResult<RoleDto>> SaveRoleAsync(RoleUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/roles", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<RoleDto>(cancellationToken);
    }, "Role save");

    /// <summary>
    /// Lists staff users. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<StaffUserDto>>> GetStaffUsersAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<StaffUserDto>>("api/owner-admin/staff-users", cancellationToken) ?? new List<StaffUserDto>(), "Staff users");

    /// <summary>
    /// Saves a staff user and returns the stored user.
    /// </summary>
    public Task<ApiResult<StaffUserDto>> SaveStaffUserAsync(StaffUserUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/staff-users", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<StaffUserDto>(cancellationToken);
    }, "Staff user save");

    /// <summary>
    /// Deletes a staff user by id and returns true once the status check passes.
    /// </summary>
    public Task<ApiResult<bool>> DeleteStaffUserAsync(int id, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .DeleteAsync($"api/owner-admin/staff-users/{id}", cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Staff user delete");

    /// <summary>
    /// Lists approval rules. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<ApprovalRuleDto>>> GetApprovalRulesAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<ApprovalRuleDto>>("api/owner-admin/approval-rules", cancellationToken) ?? new List<ApprovalRuleDto>(), "Approval rules");

    /// <summary>
    /// Saves an approval rule and returns the stored rule.
    /// </summary>
    public Task<ApiResult<ApprovalRuleDto>> SaveApprovalRuleAsync(ApprovalRuleUpsertDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/approval-rules", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<ApprovalRuleDto>(cancellationToken);
    }, "Approval rule save");

    /// <summary>
    /// Asks the server whether an action needs approval or is approved, and returns its validation
    /// result.
    /// </summary>
    public Task<ApiResult<ApprovalValidationResultDto>> ValidateApprovalAsync(ApprovalValidationRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/approval-rules/validate", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<ApprovalValidationResultDto>(cancellationToken);
    }, "Approval validation");

    /// <summary>
    /// Creates an OTP-based approval request and returns the request record the server created.
    /// </summary>
    public Task<ApiResult<ApprovalOtpRequestDto>> CreateApprovalOtpAsync(ApprovalOtpCreateDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/approval-otp", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<ApprovalOtpRequestDto>(cancellationToken);
    }, "Approval OTP request");

    /// <summary>
    /// Validates an OTP and returns the same result type as ValidateApprovalAsync.
    /// </summary>
    public Task<ApiResult<ApprovalValidationResultDto>> ValidateApprovalOtpAsync(ApprovalOtpValidateDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var response = await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .PostAsJsonAsync("api/owner-admin/approval-otp/validate", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<ApprovalValidationResultDto>(cancellationToken);
    }, "Approval OTP validation");

    /// <summary>
    /// Lists OTP approval requests that are still pending. A null body becomes an empty list.
    /// </summary>
    public Task<ApiResult<List<ApprovalOtpRequestDto>>> GetPendingApprovalOtpsAsync(CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
        await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<ApprovalOtpRequestDto>>("api/owner-admin/approval-otp/pending", cancellationToken) ?? new List<ApprovalOtpRequestDto>(), "Pending approval OTPs");

    /// <summary>
    /// Builds the audit query from an optional filter. Each set field adds one parameter, and the
    /// parameters are joined with '&amp;'.
    /// </summary>
    public Task<ApiResult<List<ApprovalAuditLogDto>>> GetApprovalAuditLogsAsync(ApprovalAuditFilterDto? filter = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // A null filter is replaced by a default one, so Take is always available for the first
        // parameter.
        filter ??= new ApprovalAuditFilterDto();
        // take is always sent, so the query string is never empty and the '?' in the route always
        // has something after it.
        var query = new List<string> { $"take={filter.Take}" };
        if (filter.OutletId.HasValue) query.Add($"outletId={filter.OutletId.Value}");
        // The action code is trimmed before escaping, and a blank or whitespace code is left out
        // completely.
        if (!string.IsNullOrWhiteSpace(filter.ActionCode)) query.Add("actionCode=" + Uri.EscapeDataString(filter.ActionCode.Trim()));
        // The bool is lower-cased to "true" or "false" to match the other flags this client sends.
        if (filter.IsApproved.HasValue) query.Add("isApproved=" + filter.IsApproved.Value.ToString().ToLowerInvariant());
        // Dates are converted to UTC and written in round-trip "O" format, then escaped. This way
        // the ':' and any '+' sign survive as literal characters in the query.
        if (filter.FromDate.HasValue) query.Add("fromDate=" + Uri.EscapeDataString(filter.FromDate.Value.ToUniversalTime().ToString("O")));
        if (filter.ToDate.HasValue) query.Add("toDate=" + Uri.EscapeDataString(filter.ToDate.Value.ToUniversalTime().ToString("O")));
        // For example, Take 50 with OutletId 2 and IsApproved false gives
        // "approval-audit?take=50&outletId=2&isApproved=false". A null body becomes an empty list.
        return await ApiClientHelper.CreateAuthorizedClientAsync(_httpClientFactory, _authService)
            .GetFromJsonAsync<List<ApprovalAuditLogDto>>("api/owner-admin/approval-audit?" + string.Join('&', query), cancellationToken) ?? new List<ApprovalAuditLogDto>();
    }, "Approval audit");
}
