// Stand-in for the POS cloud API and outlet hub, not the real server: the in-memory JSON document store.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PosApi;

/// <summary>JSON documents kept by path (case-insensitive, no query string, no trailing slash).</summary>
public sealed class DocumentStore
{
    private readonly Dictionary<string, JsonNode?> _documents = new(StringComparer.OrdinalIgnoreCase);
    private readonly Lock _gate = new();

    public int Count
    {
        get { lock (_gate) { return _documents.Count; } }
    }

    /// <summary>Every file under <paramref name="apiDirectory"/> (seed/api) becomes the document of its path.</summary>
    public static DocumentStore Load(string apiDirectory)
    {
        var store = new DocumentStore();
        if (!Directory.Exists(apiDirectory))
        {
            return store;
        }

        foreach (var file in Directory.EnumerateFiles(apiDirectory, "*.json", SearchOption.AllDirectories))
        {
            var relative = Path.ChangeExtension(Path.GetRelativePath(apiDirectory, file), null).Replace(Path.DirectorySeparatorChar, '/');
            try
            {
                store._documents["api/" + relative] = JsonNode.Parse(File.ReadAllText(file), Api.NodeOptions, Api.SeedDocumentOptions);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"Seed file '{file}' is not valid JSON: {ex.Message}", ex);
            }
        }

        return store;
    }

    public static string Normalize(string path) => path.Trim().Trim('/');

    /// <summary>The document at <paramref name="path"/> read with the web's JSON names; default when nothing is stored there.</summary>
    public T? Read<T>(string path) =>
        TryGet(path, out var node) && node is not null ? node.Deserialize<T>(JsonSerializerOptions.Web) : default;

    public bool TryGet(string path, out JsonNode? document)
    {
        lock (_gate)
        {
            if (_documents.TryGetValue(path, out var stored))
            {
                document = stored?.DeepClone();
                return true;
            }

            document = Locate(path) is { } found ? found.List[found.Index]?.DeepClone() : null;
            return document is not null;
        }
    }

    public JsonNode? Post(string path, JsonNode? body)
    {
        lock (_gate)
        {
            _documents.TryGetValue(path, out var current);
            if (body is JsonObject item)
            {
                // c/{id}/<action> (nothing stored at it as a collection): merge the body into element id of c.
                var slash = path.LastIndexOf('/');
                if (current is not JsonArray && slash > 0 && Locate(path[..slash]) is { } found && found.List[found.Index] is JsonObject element)
                {
                    foreach (var (key, value) in item.ToList())
                    {
                        if (!key.Equals("id", StringComparison.OrdinalIgnoreCase))
                        {
                            element[key] = value?.DeepClone();
                        }
                    }

                    return element.DeepClone();
                }

                // A collection (an array, or nothing at a path not ending in a number): append with the next integer id.
                if (current is JsonArray || (current is null && !IsNumber(path[(slash + 1)..])))
                {
                    var list = current as JsonArray ?? [];
                    if (Api.IdText(item["id"]) is null or "" or "0")
                    {
                        item["id"] = NextId(list);
                    }

                    list.Add(item);
                    _documents[path] = list;
                    return item.DeepClone();
                }
            }

            _documents[path] = body;
            return body?.DeepClone();
        }
    }

    public JsonNode? Put(string path, JsonNode? body)
    {
        lock (_gate)
        {
            if (Locate(path) is { } found)
            {
                if (body is JsonObject item && found.List[found.Index] is JsonObject old)
                {
                    item["id"] = old["id"]?.DeepClone();
                }

                found.List[found.Index] = body;
            }
            else
            {
                _documents[path] = body;
            }

            return body?.DeepClone();
        }
    }

    public bool Delete(string path)
    {
        lock (_gate)
        {
            if (Locate(path) is { } found)
            {
                found.List.RemoveAt(found.Index);
                return true;
            }

            return _documents.Remove(path);
        }
    }

    /// <summary>For a path c/{id} whose c holds an array: that array and the index of the element with that id.</summary>
    private (JsonArray List, int Index)? Locate(string path)
    {
        var slash = path.LastIndexOf('/');
        if (slash <= 0 || !_documents.TryGetValue(path[..slash], out var parent) || parent is not JsonArray list)
        {
            return null;
        }

        var id = path[(slash + 1)..];
        for (var i = 0; i < list.Count; i++)
        {
            if (list[i] is JsonObject element && Api.IdMatches(element["id"], id))
            {
                return (list, i);
            }
        }

        return null;
    }

    private static long NextId(JsonArray list) =>
        list.OfType<JsonObject>()
            .Select(element => element["id"] is JsonValue value && value.GetValueKind() == JsonValueKind.Number
                && long.TryParse(value.ToJsonString(), out var id) ? id : 0)
            .DefaultIfEmpty(0)
            .Max() + 1;

    private static bool IsNumber(string text) => decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _);
}

/// <summary>Small JSON and HTTP helpers shared by the routes.</summary>
public static class Api
{
    /// <summary>Property names are looked up case-insensitively ("id" finds "Id").</summary>
    public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

    public static readonly JsonDocumentOptions SeedDocumentOptions = new() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

    private static readonly JsonSerializerOptions WriteOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static IResult Json(JsonNode? node, int statusCode = StatusCodes.Status200OK) =>
        Results.Content(node?.ToJsonString(WriteOptions) ?? "null", "application/json; charset=utf-8", statusCode: statusCode);

    public static IResult Problem(int status, string title, string detail) => Results.Problem(title: title, statusCode: status, detail: detail);

    public static IResult NotFound(string detail) => Problem(StatusCodes.Status404NotFound, "Not found", detail);

    /// <summary>Reads the body as JSON: (true, null) when empty, (false, null) when it is not JSON.</summary>
    public static async Task<(bool Valid, JsonNode? Body)> ReadBodyAsync(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync(request.HttpContext.RequestAborted);
        if (string.IsNullOrWhiteSpace(text))
        {
            return (true, null);
        }

        try
        {
            return (true, JsonNode.Parse(text, NodeOptions));
        }
        catch (JsonException)
        {
            return (false, null);
        }
    }

    /// <summary>The text of a scalar (a string's value, a number's digits); null for a missing value, null or non-scalar.</summary>
    public static string? IdText(JsonNode? node) => node is JsonValue value
        ? value.GetValueKind() switch
        {
            JsonValueKind.String => value.GetValue<string>(),
            JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => value.ToJsonString(),
            _ => null,
        }
        : null;

    /// <summary>A scalar as a number (a string's digits too); 0 when it is none.</summary>
    public static decimal Number(JsonNode? node) =>
        decimal.TryParse(IdText(node), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0m;

    /// <summary>A scalar as a date, kind as written; DateTime.MinValue when it is none.</summary>
    public static DateTime Date(JsonNode? node) =>
        DateTime.TryParse(IdText(node), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var value) ? value : DateTime.MinValue;

    /// <summary>Ids match as numbers or as strings (case-insensitive).</summary>
    public static bool IdMatches(JsonNode? node, string? id)
    {
        var text = IdText(node);
        if (text is null || id is null)
        {
            return false;
        }

        var culture = System.Globalization.CultureInfo.InvariantCulture;
        return text.Equals(id.Trim(), StringComparison.OrdinalIgnoreCase)
            || (decimal.TryParse(text, System.Globalization.NumberStyles.Number, culture, out var a)
                && decimal.TryParse(id, System.Globalization.NumberStyles.Number, culture, out var b) && a == b);
    }
}
