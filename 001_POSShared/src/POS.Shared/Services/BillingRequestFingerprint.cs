/*
 * Builds a canonical JSON string so that two billing payloads with the same content compare equal
 * as text. The value is serialized with default options and parsed again. Write then rebuilds it
 * recursively, with object properties in ordinal name order and the ignored names removed at every
 * depth. Numbers are printed in a normalized form.
 */
using System.Text;
using System.Text.Json;

namespace POS.Shared.Services;

/// <summary>Canonical JSON comparison used to reject one idempotency key with different billing payloads.</summary>
public static class BillingRequestFingerprint
{
    public static string CanonicalJson(object value, params string[] ignoredProperties)
    {
        // Round-tripping through JsonDocument lets any object, whether DTO, anonymous type or
        // dictionary, be walked as plain JSON.
        using var document = JsonDocument.Parse(JsonSerializer.Serialize(value));
        var result = new StringBuilder();
        // Ignored names are matched ordinally against the serialized property names, so letter
        // case must match exactly.
        Write(document.RootElement, result, ignoredProperties.ToHashSet(StringComparer.Ordinal));
        return result.ToString();
    }

    private static void Write(JsonElement element, StringBuilder result, HashSet<string> ignored)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                result.Append('{');
                var firstProperty = true;
                // Sorting the properties makes member order irrelevant. Array order is kept,
                // because the order of line items is part of the payload.
                foreach (var property in element.EnumerateObject().Where(x => !ignored.Contains(x.Name)).OrderBy(x => x.Name, StringComparer.Ordinal))
                {
                    if (!firstProperty) result.Append(',');
                    firstProperty = false;
                    result.Append(JsonSerializer.Serialize(property.Name)).Append(':');
                    Write(property.Value, result, ignored);
                }
                result.Append('}');
                break;
            case JsonValueKind.Array:
                result.Append('[');
                var firstItem = true;
                foreach (var item in element.EnumerateArray())
                {
                    if (!firstItem) result.Append(',');
                    firstItem = false;
                    Write(item, result, ignored);
                }
                result.Append(']');
                break;
            case JsonValueKind.Number:
                // Numbers go through decimal, so 2.50 and 2.5 both print as "2.5". GetDecimal
                // throws for a number outside decimal's range.
                result.Append(element.GetDecimal().ToString("G29", System.Globalization.CultureInfo.InvariantCulture));
                break;
            default:
                // Strings, booleans and null keep their raw text. This is consistent because both
                // payloads come from the same serializer.
                result.Append(element.GetRawText());
                break;
        }
    }
}
