/*
 * Extension overloads on Task<HttpClient>, so a call such as
 * CreateAuthorizedClientAsync(...).GetFromJsonAsync(...) binds here rather than to the HttpClient
 * extensions. Every overload awaits the client, sends the request, then runs
 * EnsureSuccessOrThrowFriendlyAsync. A non-2xx status therefore throws BusinessRuleException
 * before the caller sees the response.
 */
using System.Net.Http.Json;

namespace POS.Shared.Services;

/// <summary>
/// Keeps feature API clients terse: awaits the authorized client, sends the request and checks the response in one call.
/// </summary>
internal static class AuthorizedHttpClientTaskExtensions
{
    /// <summary>
    /// The result is null when the body is the JSON literal null, so callers often add "?? []" or a
    /// similar default.
    /// </summary>
    public static async Task<T?> GetFromJsonAsync<T>(
        this Task<HttpClient> clientTask,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        var response = await (await clientTask).GetAsync(requestUri, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }

    /// <summary>
    /// The checked response is returned so the caller can still read the body, such as a created
    /// record.
    /// </summary>
    public static async Task<HttpResponseMessage> PostAsJsonAsync<TValue>(
        this Task<HttpClient> clientTask,
        string requestUri,
        TValue value,
        CancellationToken cancellationToken = default)
    {
        var response = await (await clientTask).PostAsJsonAsync(requestUri, value, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return response;
    }

    public static async Task<HttpResponseMessage> PutAsJsonAsync<TValue>(
        this Task<HttpClient> clientTask,
        string requestUri,
        TValue value,
        CancellationToken cancellationToken = default)
    {
        var response = await (await clientTask).PutAsJsonAsync(requestUri, value, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return response;
    }

    public static async Task<HttpResponseMessage> DeleteAsync(
        this Task<HttpClient> clientTask,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        var response = await (await clientTask).DeleteAsync(requestUri, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return response;
    }

    public static async Task<HttpResponseMessage> PostAsync(
        this Task<HttpClient> clientTask,
        string requestUri,
        HttpContent content,
        CancellationToken cancellationToken = default)
    {
        var response = await (await clientTask).PostAsync(requestUri, content, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return response;
    }
}
