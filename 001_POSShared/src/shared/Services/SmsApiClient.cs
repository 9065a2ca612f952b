/*
 * Wraps the SMS settings, usage and reminder endpoints as calls that return ApiResult values
 * through ApiClientHelper.ExecuteAsync. Reads deserialize the body into a DTO. Most writes go
 * through the private SendAsync, which prefixes the path with api/sms/, chooses PUT or POST, and
 * returns true once the response passes the success check. Invoice reminders take two requests on
 * one client: the invoice id is first exchanged for a token, and that token then addresses the
 * reminder route.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class SmsApiClient(IHttpClientFactory factory, IClientAuthService auth)
{
    /// <summary>
    /// Holds only the token from the invoice identity response; other JSON properties in that body
    /// are ignored during deserialization.
    /// </summary>
    private sealed class ReminderIdentity
    {
        public Guid Token { get; set; }
    }
    public Task<ApiResult<SmsReminderPolicyDto>> GetReminderPolicyAsync()
        => ApiClientHelper.ExecuteAsync(async () => await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth)).GetFromJsonAsync<SmsReminderPolicyDto>("api/sms/owner-usage/reminders"), "Payment reminders");
    /// <summary>
    /// Saved with PUT through SendAsync, unlike the POST-based test and retry calls.
    /// </summary>
    public Task<ApiResult<bool>> SaveReminderPolicyAsync(SmsReminderPolicyDto request)
        => SendAsync("owner-usage/reminders", request);
    public Task<ApiResult<SmsOwnerUsageDto>> GetOwnerUsageAsync()
        => ApiClientHelper.ExecuteAsync(async () => await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth)).GetFromJsonAsync<SmsOwnerUsageDto>("api/sms/owner-usage"), "SMS usage");
    public Task<ApiResult<SmsProviderConfigDto>> GetProviderAsync()
        => ApiClientHelper.ExecuteAsync(async () => await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth)).GetFromJsonAsync<SmsProviderConfigDto>("api/sms/provider"), "SMS provider");
    public Task<ApiResult<bool>> SaveProviderAsync(SmsProviderConfigDto request) => SendAsync("provider", request);
    public Task<ApiResult<bool>> SaveAccessAsync(SmsAccessSaveDto request) => SendAsync("access", request);
    public Task<ApiResult<bool>> SaveOperationsAsync(SmsOperationsSaveDto request) => SendAsync("operations", request);
    public Task<ApiResult<bool>> SavePlanLimitsAsync(SmsPlanLimitDto request) => SendAsync("plan-limits", request);
    /// <summary>
    /// Test and retry pass post as true, so they are POSTed; every other SendAsync caller uses PUT.
    /// </summary>
    public Task<ApiResult<bool>> TestAsync(SmsTestRequestDto request) => SendAsync("test", request, true);
    /// <summary>
    /// The empty anonymous object serializes as {}, so the retry request still carries a JSON body.
    /// </summary>
    public Task<ApiResult<bool>> RetryAsync(long id) => SendAsync($"messages/{id}/retry", new { }, true);
    /// <summary>
    /// Builds "api/sms/" + path; for example, "access" becomes "api/sms/access". Every caller
    /// shares the "SMS operations" label, so this label does not tell failures apart by operation.
    /// The response is disposed after the success check.
    /// </summary>
    private Task<ApiResult<bool>> SendAsync<T>(string path, T request, bool post=false)
        => ApiClientHelper.ExecuteAsync(async () => { var c = await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth); using var response = post ? await c.PostAsJsonAsync("api/sms/" + path,request) : await c.PutAsJsonAsync("api/sms/" + path,request); await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response); return true; }, "SMS operations");

    /// <summary>
    /// Looks up the invoice's identity token first, because the reminder route is keyed by that
    /// token rather than by the numeric id.
    /// </summary>
    public Task<ApiResult<bool>> RemindInvoiceAsync(int id)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            using var client = await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth);
            using var identityResponse = await client.GetAsync($"api/customer-documents/identity/invoice/{id}");
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(identityResponse);
            var identity = await identityResponse.Content.ReadFromJsonAsync<ReminderIdentity>();
            // A missing body or an empty Guid leaves no usable token, so the call throws inside
            // the delegate before any reminder is sent.
            if (identity is null || identity.Token == Guid.Empty)
                throw new InvalidOperationException("Invoice identity is unavailable.");
            // The token is formatted with "D", the hyphenated form, and the POST is sent with no
            // content.
            using var response = await client.PostAsync($"api/sms/invoice/by-token/{identity.Token:D}/reminder", null);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "Payment reminder");

    /// <summary>
    /// The tenant filter is appended only when a value is given; for example, 7 yields
    /// "api/sms/setup?clientTenantId=7", and null requests the plain setup route.
    /// </summary>
    public Task<ApiResult<SmsSetupDto>> GetAsync(int? clientTenantId = null)
        => ApiClientHelper.ExecuteAsync(async () => await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth))
            .GetFromJsonAsync<SmsSetupDto>("api/sms/setup" + (clientTenantId.HasValue ? $"?clientTenantId={clientTenantId}" : "")), "SMS setup");

    public Task<ApiResult<bool>> SaveServiceAsync(SmsServiceSettingsDto settings)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            using var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth))
                .PutAsJsonAsync("api/sms/service", settings);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "SMS service");

    /// <summary>
    /// The whole template list is sent in one PUT, and true is returned only after the success
    /// check passes.
    /// </summary>
    public Task<ApiResult<bool>> SaveAsync(List<SmsTemplateSettingDto> templates)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            using var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(factory, auth))
                .PutAsJsonAsync("api/sms/templates", templates);
            await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
            return true;
        }, "SMS templates");
}
