/*
 * Turns POS API calls into ApiResult values that the screens can show. Feature clients get an
 * HttpClient from CreateAuthorizedClientAsync and run their request inside ExecuteAsync. Error
 * responses pass through EnsureSuccessOrThrowFriendlyAsync, which throws BusinessRuleException
 * with the API's problem text. ExecuteAsync then catches that exception, or a transport, timeout
 * or JSON error, and turns it into a Failure or Unavailable result. The result carries a title
 * built by BuildFriendlyTitle from the feature name. Exception types not caught here still reach
 * the caller.
 */
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace POS.Shared.Services;

internal static class ApiClientHelper
{
    /// <summary>
    /// Reads the session token fresh on every call. A blank or null token clears the Authorization
    /// header, so the request goes out anonymously instead of with an empty Bearer value.
    /// </summary>
    public static async Task<HttpClient> CreateAuthorizedClientAsync(IHttpClientFactory factory, IClientAuthService authService)
    {
        var client = ServiceCollectionExtensions.CreatePosApiClient(factory);
        var token = await authService.GetSessionTokenAsync();
        client.DefaultRequestHeaders.Authorization = string.IsNullOrWhiteSpace(token)
            ? null
            : new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Only a normal return becomes Success, and featureName feeds both the messages and the title.
    /// </summary>
    public static async Task<ApiResult<T>> ExecuteAsync<T>(Func<Task<T>> action, string featureName)
    {
        try
        {
            return ApiResult<T>.Success(await action());
        }
        catch (HttpRequestException ex)
        {
            var title = BuildFriendlyTitle(featureName, unavailable: true);
            // StatusCode is set when the failure came from a response status. It is null when no
            // response arrived, for example a refused connection, which is reported as "not
            // reachable".
            return ex.StatusCode is { } status
                ? ApiResult<T>.Unavailable($"{featureName} request failed with API status {(int)status} ({status}).", title)
                : ApiResult<T>.Unavailable($"{featureName} is unavailable because the POS API is not reachable.", title);
        }
        catch (Exceptions.BusinessRuleException ex)
        {
            // "Validation message" is the title EnsureSuccessOrThrowFriendlyAsync gives to
            // combined field errors. Mapping it to null keeps ApiResult.FormatMessage from putting
            // a title in front of the field list.
            var title = string.Equals(ex.Title, "Validation message", StringComparison.OrdinalIgnoreCase)
                ? null
                : ex.Title ?? BuildFriendlyTitle(featureName);
            return ApiResult<T>.Failure(ex.Message, title);
        }
        catch (UnauthorizedAccessException ex)
        {
            return ApiResult<T>.Failure(ex.Message, "Unauthorized");
        }
        catch (InvalidOperationException ex)
        {
            return ApiResult<T>.Failure(ex.Message, BuildFriendlyTitle(featureName));
        }
        catch (JsonException)
        {
            return ApiResult<T>.Failure($"{featureName} returned an empty or invalid response. Please refresh and try again.", BuildFriendlyTitle(featureName));
        }
        catch (TaskCanceledException)
        {
            // HttpClient reports its own timeout as TaskCanceledException, and a cancelled token
            // surfaces the same way, so both are reported here as a timeout.
            return ApiResult<T>.Unavailable($"{featureName} is unavailable because the POS API request timed out.", BuildFriendlyTitle(featureName, unavailable: true));
        }
    }

    /// <summary>
    /// Returns quietly on 2xx and otherwise always throws BusinessRuleException, so code after the
    /// call can assume a successful response.
    /// </summary>
    internal static async Task EnsureSuccessOrThrowFriendlyAsync(HttpResponseMessage response, string? fallbackMessage = null)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        ApiProblemDetails? problem = null;
        try
        {
            // Reading the body as problem JSON can fail on plain-text or empty bodies; problem
            // then stays null and the status line is used.
            problem = await response.Content.ReadFromJsonAsync<ApiProblemDetails>();
        }
        catch
        {
            // Some API endpoints return plain text. Keep the generic status message in that case.
        }

        // Flattens every field's messages, drops blank ones, labels each with its field and
        // removes case-insensitive duplicates. A body without an Errors map yields an empty list.
        var validationMessages = problem?.Errors?
            .SelectMany(entry => entry.Value
                .Where(message => !string.IsNullOrWhiteSpace(message))
                .Select(message => FormatValidationMessage(entry.Key, message)))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList() ?? [];
        if (validationMessages.Count > 0)
        {
            throw new Exceptions.BusinessRuleException(string.Join(Environment.NewLine, validationMessages), "Validation message");
        }

        // Message priority is Detail, then Title, then the caller's fallback, then the numeric
        // status text. For example, a 404 with no body gives "Request failed with API status 404
        // (NotFound)."
        throw new Exceptions.BusinessRuleException(
            problem?.Detail ?? problem?.Title ?? fallbackMessage ?? $"Request failed with API status {(int)response.StatusCode} ({response.StatusCode}).",
            problem?.Title);
    }

    /// <summary>
    /// Example: field "$.customer.phoneNumber" trims to "customer.phoneNumber", the leaf becomes
    /// "phone number", and "Required" becomes "phone number: Required". "$.firstName" is labelled
    /// "first Name".
    /// </summary>
    private static string FormatValidationMessage(string field, string message)
    {
        var path = field.TrimStart('$').TrimStart('.');
        // An empty path or the "request" key refers to the whole body rather than one field, so
        // the message is returned without a label.
        if (string.IsNullOrWhiteSpace(path) || path.Equals("request", StringComparison.OrdinalIgnoreCase))
        {
            return message;
        }

        var leaf = path.Split('.').Last().Replace("Number", " number", StringComparison.Ordinal);
        var field_label = string.Concat(leaf.Select((character, index) =>
            index > 0 && char.IsUpper(character) && char.IsLower(leaf[index - 1]) ? $" {character}" : character.ToString()));
        // The label is skipped when the message already names the field in either form, which
        // avoids text like "Name: Name is required".
        return message.Contains(leaf, StringComparison.OrdinalIgnoreCase) || message.Contains(field_label, StringComparison.OrdinalIgnoreCase)
            ? message
            : $"{field_label}: {message}";
    }

    /// <summary>
    /// Examples: "Category save" gives "Cannot save category", or "Cannot reach category" when
    /// unavailable. "Product delete" gives "Cannot delete product" in both cases. "Open shift"
    /// gives "Cannot open shift". "Categories" gives "Cannot load categories", or "Categories
    /// unavailable".
    /// </summary>
    private static string BuildFriendlyTitle(string featureName, bool unavailable = false)
    {
        var cleanFeature = featureName.Trim();
        if (cleanFeature.EndsWith(" save", StringComparison.OrdinalIgnoreCase))
        {
            // The ^5 slice removes the five characters of " save".
            return $"{(unavailable ? "Cannot reach" : "Cannot save")} {cleanFeature[..^5].Trim().ToLowerInvariant()}";
        }
        if (cleanFeature.EndsWith(" delete", StringComparison.OrdinalIgnoreCase))
        {
            return $"Cannot delete {cleanFeature[..^7].Trim().ToLowerInvariant()}";
        }
        if (cleanFeature.StartsWith("Open ", StringComparison.OrdinalIgnoreCase) ||
            cleanFeature.StartsWith("Close ", StringComparison.OrdinalIgnoreCase) ||
            cleanFeature.StartsWith("Create ", StringComparison.OrdinalIgnoreCase) ||
            cleanFeature.StartsWith("Retry ", StringComparison.OrdinalIgnoreCase))
        {
            return $"Cannot {cleanFeature.ToLowerInvariant()}";
        }

        return unavailable ? $"{cleanFeature} unavailable" : $"Cannot load {cleanFeature.ToLowerInvariant()}";
    }
}
