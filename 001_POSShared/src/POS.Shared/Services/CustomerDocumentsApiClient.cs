/*
 * Gets shareable customer links for repairs, invoices and custom orders, and fetches a shared
 * document without authentication. Repair and invoice links take two authorized calls. The first
 * turns the numeric id into a document token through the identity endpoint, and the second asks
 * for the share URL for that token. Order links already have a token, so they skip the first step.
 */
using System.Net;
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class CustomerDocumentsApiClient
{
    private readonly IHttpClientFactory _factory;
    private readonly IClientAuthService _auth;

    public CustomerDocumentsApiClient(IHttpClientFactory factory, IClientAuthService auth) { _factory = factory; _auth = auth; }

    public Task<ApiResult<string>> RepairLinkAsync(int id) => LinkAsync("repair", id);

    /// <summary>
    /// Only a null body throws here. A body with an empty Url is returned as is.
    /// </summary>
    public Task<ApiResult<string>> OrderLinkAsync(Guid token) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
        using var response = await client.GetAsync($"api/customer-documents/share/order/{token:D}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        var link = await response.Content.ReadFromJsonAsync<InvoiceLink>();
        return link?.Url ?? throw new InvalidOperationException("Customer link is unavailable.");
    }, "Customer order link");

    public Task<ApiResult<string>> InvoiceLinkAsync(int id) => LinkAsync("invoice", id);

    /// <summary>
    /// The kind is "repair" or "invoice" and appears in both paths. For example, kind "invoice" and
    /// id 42 call identity/invoice/42, then share/invoice/{token}.
    /// </summary>
    private Task<ApiResult<string>> LinkAsync(string kind, int id) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = await ApiClientHelper.CreateAuthorizedClientAsync(_factory, _auth);
        using var identityResponse = await client.GetAsync($"api/customer-documents/identity/{kind}/{id}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(identityResponse);
        var identity = await identityResponse.Content.ReadFromJsonAsync<DocumentIdentity>() ?? throw new InvalidOperationException("Customer document identity is unavailable.");
        // A body without a Token deserializes to Guid.Empty, so this check catches an identity
        // reply that parsed but carried no token.
        if (identity.Token == Guid.Empty) throw new InvalidOperationException("Customer document identity is unavailable.");
        using var response = await client.GetAsync($"api/customer-documents/share/{kind}/{identity.Token:D}");
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        var link = await response.Content.ReadFromJsonAsync<InvoiceLink>();
        return string.IsNullOrWhiteSpace(link?.Url) ? throw new InvalidOperationException("Customer link is unavailable.") : link.Url;
    }, "Customer document link");

    /// <summary>
    /// The Authorization header is cleared, so the document is requested anonymously by its token.
    /// The "D" format gives the hyphenated 36-character form.
    /// </summary>
    public Task<ApiResult<CustomerDocumentDto>> GetAsync(string kind, Guid token) => ApiClientHelper.ExecuteAsync(async () =>
    {
        using var client = _factory.CreatePosApiClient();
        client.DefaultRequestHeaders.Authorization = null;
        using var response = await client.GetAsync($"api/customer-documents/{kind}/{token:D}");
        // A 404 returns null as the payload instead of throwing, so callers can tell "no such
        // document" apart from other failures.
        if (response.StatusCode == HttpStatusCode.NotFound) return null!;
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<CustomerDocumentDto>();
    }, "Customer document");

    private sealed class InvoiceLink { public string Url { get; set; } = ""; }
    private sealed class DocumentIdentity { public Guid Token { get; set; } }
}
