// Stand-in for the POS cloud API, not the real server: the SMS provider connection with its write-only API key.
using System.Text.Json.Nodes;

namespace PosApi;

/// <summary>
/// PUT api/sms/provider keeps the connection in the document store (GET is the generic store) but never gives the key
/// back: a key sent is kept aside and "hasApiKey" set; a blank key keeps the saved one; choosing another provider
/// without a key forgets it.
/// </summary>
public static class SmsProviderRoutes
{
    private const string ProviderPath = "api/sms/provider";
    private static string _savedKey = string.Empty;

    public static void MapSmsProviderRoutes(this WebApplication app)
    {
        app.MapPut(ProviderPath, async (HttpRequest request, DocumentStore documents) =>
        {
            var (valid, body) = await Api.ReadBodyAsync(request);
            if (!valid || body is not JsonObject provider)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The body is not a provider connection.");
            }

            var key = provider["apiKey"]?.GetValue<string>() ?? string.Empty;
            documents.TryGet(ProviderPath, out var saved);
            var sameProvider = string.Equals(saved?["provider"]?.GetValue<string>(), provider["provider"]?.GetValue<string>(), StringComparison.OrdinalIgnoreCase);
            _savedKey = key.Length > 0 ? key : sameProvider ? _savedKey : string.Empty;
            provider["apiKey"] = string.Empty;
            provider["hasApiKey"] = _savedKey.Length > 0;
            return Api.Json(documents.Put(ProviderPath, provider));
        });
    }
}
