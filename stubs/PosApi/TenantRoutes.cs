// Stand-in for the POS cloud API, not the real server: per-tenant documents, invoice numbers from the outlet series with the GST split, and the inventory tax mapping.
using System.Globalization;
using System.Text.Json.Nodes;

namespace PosApi;

/// <summary>
/// A business (client tenant) sees its own copy of a document when the seed holds one at api/tenant-{id}/...:
/// a signed-in user's api/X is then read and written at api/tenant-{id}/X (seed/api/tenant-2 holds the GST billing business).
/// </summary>
public static class TenantRoutes
{
    /// <summary>The path this request works on: the tenant's copy where its seed holds one, else <paramref name="path"/>.</summary>
    public static string Resolve(HttpRequest request, AuthSessions auth, DocumentStore documents, string path)
    {
        var tenant = AuthSessions.BearerToken(request) is { } token ? Api.IdText(auth.UserOf(token)?["clientTenantId"]) : null;
        if (tenant is null || !path.StartsWith("api/", StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        var segments = path[4..].Split('/');
        for (var count = segments.Length; count > 0; count--)
        {
            var candidate = $"api/tenant-{tenant}/" + string.Join('/', segments[..count]);
            if (documents.TryGet(candidate, out _))
            {
                return string.Join('/', [candidate, .. segments[count..]]);
            }
        }

        return path;
    }

    /// <summary>Puts a tax mapping on the business's catalogue product; null when the product is not in the catalogue.</summary>
    public static JsonNode? MapProductTax(HttpRequest request, AuthSessions auth, DocumentStore documents, POS.Shared.Dtos.InventoryTaxMappingDto mapping)
    {
        var path = Resolve(request, auth, documents, $"api/products/{mapping.ProductId}");
        if (!documents.TryGet(path, out var product) || product is not JsonObject mapped)
        {
            return null;
        }

        mapped["hsnCode"] = mapping.HsnCode;
        mapped["gstType"] = mapping.GstType;
        mapped["taxRate"] = mapping.TaxRate;
        mapped["cessRate"] = mapping.CessRate;
        return documents.Put(path, mapped);
    }

    /// <summary>A saved invoice takes the next number of its outlet's active invoice series, where the business has one, and the GST split of its tax.</summary>
    public static void NumberFromSeriesAndSplitTax(HttpRequest request, AuthSessions auth, DocumentStore documents, JsonObject invoice)
    {
        var seriesPath = Resolve(request, auth, documents, "api/owner-admin/settings/invoice-series");
        var outletId = Api.IdText(invoice["outletId"]);
        if (documents.TryGet(seriesPath, out var seriesList) && seriesList is JsonArray list
            && list.OfType<JsonObject>().FirstOrDefault(s => Api.IdMatches(s["outletId"], outletId) && s["isActive"]?.GetValue<bool>() == true) is { } series)
        {
            var next = series["nextInvoiceNumber"]?.GetValue<long>() ?? 1;
            var padding = series["invoicePadding"]?.GetValue<int>() ?? 4;
            invoice["invoiceNumber"] = InvoiceNumber(series, next, padding);
            series["nextInvoiceNumber"] = next + 1;
            series["invoicePreview"] = InvoiceNumber(series, next + 1, padding);
            documents.Put(seriesPath + "/" + Api.IdText(series["id"]), series.DeepClone());
        }

        var tax = Api.Number(invoice["tax"]);
        var interstate = IsInterstate(request, auth, documents, invoice, outletId);
        invoice["igstAmount"] = interstate ? tax : 0m;
        invoice["cgstAmount"] = interstate ? 0m : Math.Round(tax / 2, 2);
        invoice["sgstAmount"] = interstate ? 0m : tax - Math.Round(tax / 2, 2);
        invoice["gstSupplyType"] = interstate ? "Inter-State" : "Intra-State";
    }

    private static string InvoiceNumber(JsonNode series, long number, int padding) =>
        $"{series["invoicePrefix"]?.GetValue<string>()}{number.ToString(CultureInfo.InvariantCulture).PadLeft(padding, '0')}";

    /// <summary>Inter-state when the customer is SEZ or its place of supply is another state than the outlet's.</summary>
    private static bool IsInterstate(HttpRequest request, AuthSessions auth, DocumentStore documents, JsonObject invoice, string? outletId)
    {
        if (Api.IdText(invoice["customerId"]) is not { } customerId
            || !documents.TryGet(Resolve(request, auth, documents, $"api/customers/{customerId}"), out var customer) || customer is null)
        {
            return false;
        }

        documents.TryGet(Resolve(request, auth, documents, "api/owner-admin/outlets"), out var outlets);
        var state = (outlets as JsonArray)?.OfType<JsonObject>().FirstOrDefault(o => Api.IdMatches(o["id"], outletId))?["state"]?.GetValue<string>()?.Trim();
        var place = customer["placeOfSupply"]?.GetValue<string>()?.Trim();
        return string.Equals(customer["gstRegistrationType"]?.GetValue<string>(), "SEZ", StringComparison.OrdinalIgnoreCase)
            || (!string.IsNullOrEmpty(place) && !string.IsNullOrEmpty(state) && !place.Equals(state, StringComparison.OrdinalIgnoreCase));
    }
}
