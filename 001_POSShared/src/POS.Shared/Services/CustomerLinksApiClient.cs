/*
 * Wraps the customer-link endpoints. Staff calls use a client authorized through
 * IClientAuthService: estimate review and publishing, portal settings, and listing, revoking or
 * renewing links. Public calls go through PublicClient, which strips the Authorization header.
 * These are landing, OTP request and verify, viewing details, and estimate or order decisions.
 * Those that act on a verified session pass a grant string in the X-Customer-Access header
 * instead. VerifyAsync returns a CustomerLinkGrantDto, and the grant-taking calls use that same
 * header name.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class CustomerLinksApiClient
{
    private readonly IHttpClientFactory _factory;
    private readonly IClientAuthService _auth;
    /// <summary>
    /// Only PublishEstimateAsync uses this, and it forwards the call unchanged.
    /// </summary>
    private readonly JobsheetsApiClient _jobsheets;

    public CustomerLinksApiClient(IHttpClientFactory factory, IClientAuthService auth, JobsheetsApiClient jobsheets)
    {
        _factory = factory;
        _auth = auth;
        _jobsheets = jobsheets;
    }

    /// <summary>
    /// Takes two steps, like the document links. The repair id becomes a token through
    /// identity/repair/{id}, and the token selects the response-review list.
    /// </summary>
    public Task<ApiResult<List<CustomerEstimateResponseReviewDto>>> ReviewEstimateResponsesAsync(int id) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
        using var identityResponse = await client.GetAsync($"api/customer-documents/identity/repair/{id}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(identityResponse);
        var identity = await identityResponse.Content.ReadFromJsonAsync<ReviewIdentity>() ?? throw new InvalidOperationException("Repair identity is unavailable.");
        if (identity.Token == Guid.Empty) throw new InvalidOperationException("Repair identity is unavailable.");
        using var response = await client.GetAsync($"api/customer-links/response-review/{identity.Token:D}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // A null JSON body becomes an empty list, so callers never get a null list from a
        // successful call.
        return await response.Content.ReadFromJsonAsync<List<CustomerEstimateResponseReviewDto>>() ?? new();
    }, "Review customer responses");

    public Task<ApiResult<CustomerRepairEstimateDto?>> EstimateAsync(int id) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
        using var response = await client.GetAsync($"api/customer-links/estimate/{id}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        // A 204 No Content reply yields null instead of deserializing an empty body, which the
        // nullable result type allows.
        return response.StatusCode == HttpStatusCode.NoContent ? null : await response.Content.ReadFromJsonAsync<CustomerRepairEstimateDto>();
    }, "Repair estimate");

    public Task<ApiResult<bool>> PublishEstimateAsync(int id, CustomerRepairEstimateDto value) => _jobsheets.PublishEstimateAsync(id, value);

    public Task<ApiResult<bool>> DecideAsync(string code, string grant, CustomerEstimateDecisionDto value) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = PublicClient();
        // The code is escaped with Uri.EscapeDataString, so characters such as "/" in it ("a/b"
        // becomes "a%2Fb") stay inside one path segment.
        using var request = new HttpRequestMessage(HttpMethod.Post, $"api/customer-links/public/{Uri.EscapeDataString(code)}/estimate-decision") { Content = JsonContent.Create(value) };
        // The grant goes in this custom header, not the cleared Authorization header.
        request.Headers.Add("X-Customer-Access", grant);
        using var response = await client.SendAsync(request);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Estimate response");

    /// <summary>
    /// The tenant and outlet ids form the path, so settings are read and written per outlet.
    /// </summary>
    public Task<ApiResult<CustomerPortalSettingsDto>> PortalAsync(int tenant, int outlet) =>
        ApiClientHelper.ExecuteAsync(async () => await (await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth)).GetFromJsonAsync<CustomerPortalSettingsDto>($"api/sms/portal/{tenant}/{outlet}"), "Customer portal");

    public Task<ApiResult<bool>> SavePortalAsync(int tenant, int outlet, CustomerPortalSettingsDto value) => ApiClientHelper.ExecuteAsync(async () =>
    { using var response = await (await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth)).PutAsJsonAsync($"api/sms/portal/{tenant}/{outlet}", value); await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response); return true; }, "Customer portal");

    public Task<ApiResult<CustomerLinkLandingDto?>> LandingAsync(string code) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = _factory.CreatePosApiClient();
        client.DefaultRequestHeaders.Authorization = null;
        using var response = await client.GetAsync($"api/customer-links/public/{Uri.EscapeDataString(code)}");
        // An unknown link code gives null instead of an error, so the caller can show a not-found
        // state.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CustomerLinkLandingDto>();
    }, "Customer link");

    public Task<ApiResult<SmsOtpChallengeDto>> RequestAsync(string code, string mobile) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = PublicClient();
        // Sends the mobile number and gets back an SmsOtpChallengeDto describing the verification
        // challenge.
        using var response = await client.PostAsJsonAsync($"api/customer-links/public/{Uri.EscapeDataString(code)}/otp", new CustomerLinkOtpRequestDto { Mobile = mobile });
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<SmsOtpChallengeDto>();
    }, "Verification code");

    public Task<ApiResult<CustomerLinkGrantDto>> VerifyAsync(string code, CustomerLinkVerifyDto value) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = PublicClient();
        using var response = await client.PostAsJsonAsync($"api/customer-links/public/{Uri.EscapeDataString(code)}/verify", value);
        // A 401 is checked before EnsureSuccessOrThrowFriendlyAsync, so the user sees this
        // OTP-specific message instead of the generic one.
        if (response.StatusCode == HttpStatusCode.Unauthorized) throw new InvalidOperationException("The code is invalid or expired. Check the SMS or request a new code after five minutes.");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CustomerLinkGrantDto>();
    }, "Verify mobile");

    public Task<ApiResult<CustomerDocumentDto>> DetailsAsync(string code, string grant) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = PublicClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, $"api/customer-links/public/{Uri.EscapeDataString(code)}/details");
        request.Headers.Add("X-Customer-Access", grant);
        using var response = await client.SendAsync(request);
        // Here a 401 means the grant was rejected, and the message asks the customer to verify the
        // mobile again.
        if (response.StatusCode == HttpStatusCode.Unauthorized) throw new InvalidOperationException("This viewing session expired or the link is unavailable. Verify your mobile again.");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CustomerDocumentDto>();
    }, "Customer document");

    public Task<ApiResult<List<CustomerLinkManagedDto>>> ManagedAsync(int tenant) => ApiClientHelper.ExecuteAsync(async () =>
        await (await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth)).GetFromJsonAsync<List<CustomerLinkManagedDto>>($"api/customer-links/manage/{tenant}"), "Customer links");

    /// <summary>
    /// With revoke true this posts to manage/{code}/revoke, otherwise to manage/{code}/renew. Both
    /// send no body.
    /// </summary>
    public Task<ApiResult<bool>> ChangeAsync(string code, bool revoke) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
        using var response = await client.PostAsync($"api/customer-links/manage/{Uri.EscapeDataString(code)}/{(revoke ? "revoke" : "renew")}", null);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Customer link sharing");

    /// <summary>
    /// Gives each public call its own factory client with any Authorization header removed, so
    /// staff credentials are never sent to the public endpoints.
    /// </summary>
    private HttpClient PublicClient()
    {
        var client = _factory.CreatePosApiClient();
        client.DefaultRequestHeaders.Authorization = null;
        return client;
    }

    public Task<ApiResult<bool>> DecideOrderAsync(string code, string grant, CustomOrderCustomerAction value) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = PublicClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, $"api/customer-links/public/{Uri.EscapeDataString(code)}/order-decision") { Content = JsonContent.Create(value) };
        request.Headers.Add("X-Customer-Access", grant);
        using var response = await client.SendAsync(request);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return true;
    }, "Order approval");

    private sealed class ReviewIdentity { public Guid Token { get; set; } }
}
