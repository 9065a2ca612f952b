// Stand-in for the POS cloud API, not the real server: the counter's rules (held bills, tables and KOTs, approvals, invoice numbering and line tax).
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace PosApi;

/// <summary>
/// Routes whose answer the generic document store cannot give: held bills get a Guid id and a status,
/// a manager PIN or an approval OTP is checked, and an invoice is numbered and totalled from its lines.
/// </summary>
public static class BillingRoutes
{
    private const string ParkedBills = "api/parked-bills";

    public static void MapBillingRoutes(this WebApplication app)
    {
        app.MapPost(ParkedBills, async (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            if (await ReadObjectAsync(request) is not { } bill)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The held bill must be a JSON object.");
            }

            bill["id"] = Guid.NewGuid().ToString();
            bill["status"] = "Open";
            bill["parkedAt"] = DateTime.UtcNow;
            bill["expiresAt"] = DateTime.UtcNow.AddHours(24);
            bill["heldByName"] = User(request, auth)?["displayName"]?.DeepClone() ?? string.Empty;
            return Api.Json(documents.Post(ParkedBills, bill));
        });

        app.MapPut(ParkedBills + "/{id:guid}", async (Guid id, HttpRequest request, DocumentStore documents) =>
        {
            if (!documents.TryGet($"{ParkedBills}/{id}", out var stored) || stored is not JsonObject bill)
            {
                return Api.NotFound($"Held bill {id} was not found.");
            }

            if (await ReadObjectAsync(request) is not { } changes)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The held bill must be a JSON object.");
            }

            foreach (var (key, value) in changes.ToList())
            {
                if (!key.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    bill[key] = value?.DeepClone();
                }
            }

            bill["parkedAt"] = DateTime.UtcNow;
            return Api.Json(documents.Put($"{ParkedBills}/{id}", bill));
        });

        app.MapPost(ParkedBills + "/{id:guid}/recall", (Guid id, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            if (!documents.TryGet($"{ParkedBills}/{id}", out var stored) || stored is not JsonObject bill)
            {
                return Api.NotFound($"Held bill {id} was not found.");
            }

            if (!string.Equals(Api.IdText(bill["status"]), "Open", StringComparison.OrdinalIgnoreCase))
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Conflict", "This held bill was already recalled.");
            }

            bill["status"] = "Recalled";
            bill["recalledAt"] = DateTime.UtcNow;
            bill["recalledByName"] = User(request, auth)?["displayName"]?.DeepClone() ?? string.Empty;
            return Api.Json(documents.Put($"{ParkedBills}/{id}", bill));
        });

        app.MapPut("api/table-orders/{code}", async (string code, int? outletId, HttpRequest request, DocumentStore documents) =>
        {
            if (await ReadObjectAsync(request) is not { } order)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The table order must be a JSON object.");
            }

            var path = $"api/table-orders/{code}";
            var previous = documents.TryGet(path, out var stored) ? stored : null;
            order["tableCode"] = code;
            order["outletId"] = outletId ?? 0;
            order["token"] = previous?["token"]?.DeepClone() ?? $"KOT-{RandomNumberGenerator.GetInt32(1000, 10000)}";
            order["startedAt"] = previous?["startedAt"]?.DeepClone() ?? DateTime.UtcNow;
            order["kotSentTotal"] = previous?["kotSentTotal"]?.DeepClone();
            documents.Put(path, order);
            var total = OrderTotal(order);
            SetTableStatus(documents, code, outletId, total <= 0 ? 0 : total <= Api.Number(order["kotSentTotal"]) ? 2 : 1, total);
            return Api.Json(order);
        });

        app.MapPost("api/table-orders/{code}/close", (string code, int? outletId, DocumentStore documents) =>
        {
            documents.Delete($"api/table-orders/{code}");
            SetTableStatus(documents, code, outletId, 0, 0m);
            return Results.NoContent();
        });

        app.MapPost("api/owner-admin/approval-rules/validate", async (HttpRequest request, DocumentStore documents) =>
        {
            var body = await ReadObjectAsync(request);
            var pin = Api.IdText(body?["pin"])?.Trim();
            var approver = Staff(documents).FirstOrDefault(staff =>
                !string.IsNullOrEmpty(pin) && string.Equals(Api.IdText(staff["approvalPin"]), pin, StringComparison.Ordinal)
                && staff["isActive"]?.GetValue<bool>() != false);
            // A rule may name its own approver and PIN (the inventory write-off does).
            var rule = documents.TryGet("api/owner-admin/approval-rules", out var rules) && rules is JsonArray ruleList
                ? ruleList.OfType<JsonObject>().FirstOrDefault(item => string.Equals(Api.IdText(item["actionCode"]), Api.IdText(body?["actionCode"]), StringComparison.OrdinalIgnoreCase))
                : null;
            if (rule?["approverPin"] is not null)
            {
                approver = !string.IsNullOrEmpty(pin) && Api.IdText(rule["approverPin"]) == pin ? new JsonObject { ["fullName"] = rule["approverName"]?.DeepClone() } : null;
            }

            return Api.Json(approver is null
                ? new JsonObject { ["isApproved"] = false, ["message"] = "The approval PIN is not valid." }
                : new JsonObject { ["isApproved"] = true, ["message"] = "Approved.", ["approvedByName"] = approver["fullName"]?.DeepClone() });
        });

        app.MapPost("api/owner-admin/approval-otp", async (HttpRequest request, DocumentStore documents) =>
        {
            var body = await ReadObjectAsync(request);
            var id = Guid.NewGuid();
            var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("000000", CultureInfo.InvariantCulture);
            var approverRole = documents.TryGet("api/owner-admin/approval-rules", out var rules) && rules is JsonArray list
                ? list.OfType<JsonObject>().FirstOrDefault(rule => string.Equals(Api.IdText(rule["actionCode"]), Api.IdText(body?["actionCode"]), StringComparison.OrdinalIgnoreCase))?["approverRoleName"]?.DeepClone()
                : null;
            // What the approver's phone would receive; listed at GET api/owner-admin/approval-otp-messages.
            documents.Post("api/owner-admin/approval-otp-messages", new JsonObject
            {
                ["id"] = id.ToString(),
                ["code"] = code,
                ["amount"] = body?["amount"]?.DeepClone(),
                ["actionCode"] = body?["actionCode"]?.DeepClone(),
                ["createdAt"] = DateTime.UtcNow.ToString("O")
            });
            return Api.Json(new JsonObject { ["id"] = id.ToString(), ["approverRoleName"] = approverRole ?? "Owner" });
        });

        app.MapPost("api/owner-admin/approval-otp/validate", async (HttpRequest request, DocumentStore documents) =>
        {
            var body = await ReadObjectAsync(request);
            var valid = Guid.TryParse(Api.IdText(body?["requestId"]), out var id)
                && documents.TryGet($"api/owner-admin/approval-otp-messages/{id}", out var otp)
                && string.Equals(Api.IdText(otp?["code"]), Api.IdText(body?["otpCode"])?.Trim(), StringComparison.Ordinal);
            if (valid)
            {
                documents.Delete($"api/owner-admin/approval-otp-messages/{id}");
            }

            return Api.Json(valid
                ? new JsonObject { ["isApproved"] = true, ["message"] = "Credit approved." }
                : new JsonObject { ["isApproved"] = false, ["message"] = "The approval OTP is not valid." });
        });

        app.MapPost("api/invoices", async (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            if (await ReadObjectAsync(request) is not { } invoice)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The invoice must be a JSON object.");
            }

            if (invoice["items"] is not JsonArray { Count: > 0 } items)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "An invoice needs at least one item.");
            }

            var products = documents.TryGet(TenantRoutes.Resolve(request, auth, documents, "api/products"), out var catalogue) && catalogue is JsonArray productList
                ? productList.OfType<JsonObject>().ToList()
                : [];
            var subTotal = 0m;
            foreach (var item in items.OfType<JsonObject>())
            {
                var product = products.FirstOrDefault(candidate => Api.IdMatches(candidate["id"], Api.IdText(item["productId"])));
                var variant = (product?["variants"] as JsonArray)?.OfType<JsonObject>()
                    .FirstOrDefault(candidate => Api.IdMatches(candidate["id"], Api.IdText(item["productVariantId"])));
                var lineSubTotal = Api.Number(item["quantity"]) * Api.Number(item["unitPrice"]) - Api.Number(item["discount"]);
                item["productName"] = product?["name"]?.DeepClone() ?? $"Item {Api.IdText(item["productId"])}";
                item["variantName"] = variant?["name"]?.DeepClone() ?? string.Empty;
                item["hsnCode"] = product?["hsnCode"]?.DeepClone() ?? string.Empty;
                item["taxRate"] = product?["taxRate"]?.DeepClone() ?? 0;
                item["taxableAmount"] = lineSubTotal;
                item["lineTotal"] = lineSubTotal;
                subTotal += lineSubTotal;
            }

            TaxLines(request, auth, documents, invoice);
            ShiftRoutes.StampShift(request, auth, documents, invoice);

            var existing = documents.TryGet(TenantRoutes.Resolve(request, auth, documents, "api/invoices"), out var stored) && stored is JsonArray list ? list.Count : 0;
            var grandTotal = Math.Max(0m, subTotal - Api.Number(invoice["discount"]) - Api.Number(invoice["bargainDiscount"]) + Api.Number(invoice["tax"]));
            grandTotal = GstRoundOff(invoice, grandTotal);
            var paid = Api.Number(invoice["amountPaid"]);
            var customerId = Api.IdText(invoice["customerId"]);
            var customer = customerId is null || !documents.TryGet(TenantRoutes.Resolve(request, auth, documents, $"api/customers/{customerId}"), out var found) ? null : found;
            invoice["invoiceNumber"] = $"INV-{existing + 1:000000}";
            invoice["customerName"] = customer?["name"]?.DeepClone() ?? "Walk-in Customer";
            invoice["subTotal"] = subTotal;
            invoice["grandTotal"] = grandTotal;
            invoice["paidAmount"] = paid;
            invoice["paymentStatus"] = paid >= grandTotal ? 3 : paid > 0 ? 2 : 1;
            TenantRoutes.NumberFromSeriesAndSplitTax(request, auth, documents, invoice);
            return Api.Json(InventoryRoutes.MoveSoldStock(documents, documents.Post(TenantRoutes.Resolve(request, auth, documents, "api/invoices"), invoice)));
        });
    }

    /// <summary>Each line's GST on its taxable amount (none when the business is not GST registered), the invoice's item count and tax.</summary>
    private static void TaxLines(HttpRequest request, AuthSessions auth, DocumentStore documents, JsonObject invoice)
    {
        var gst = documents.TryGet(TenantRoutes.Resolve(request, auth, documents, "api/owner-admin/settings/tax-profile"), out var profile)
            && profile?["isGstRegistered"]?.GetValue<bool>() == true;
        var lines = invoice["items"]!.AsArray().OfType<JsonObject>().ToList();
        // The GST page takes its bill discount off before tax (GstBillingPage Tax); the counter taxes the lines as they are.
        var preBill = lines.Sum(line => Api.Number(line["taxableAmount"]));
        var share = IsGstBilling(invoice) && preBill > 0 ? Math.Max(0m, preBill - Api.Number(invoice["discount"])) / preBill : 1m;
        foreach (var line in lines)
        {
            if (!gst)
            {
                line["taxRate"] = 0;
            }

            line["taxAmount"] = Math.Round(Api.Number(line["taxableAmount"]) * Api.Number(line["taxRate"]) / 100 * share, 2);
            line["lineTotal"] = Api.Number(line["taxableAmount"]) + Api.Number(line["taxAmount"]);
        }

        invoice["itemCount"] = (int)lines.Sum(line => Api.Number(line["quantity"]));
        invoice["tax"] = share == 1m
            ? lines.Sum(line => Api.Number(line["taxAmount"]))
            : Math.Round(lines.Sum(line => Api.Number(line["taxableAmount"]) * Api.Number(line["taxRate"]) / 100) * share, 2);
    }

    private static bool IsGstBilling(JsonObject invoice) => string.Equals(Api.IdText(invoice["serviceMode"]), "GST Billing", StringComparison.OrdinalIgnoreCase);

    /// <summary>A bill of the GST billing page (service mode "GST Billing") is rounded to the rupee as the page shows it; other bills stay as they are.</summary>
    private static decimal GstRoundOff(JsonObject invoice, decimal grandTotal)
    {
        if (!IsGstBilling(invoice))
        {
            return grandTotal;
        }

        var rounded = Math.Round(grandTotal, 0, MidpointRounding.AwayFromZero);
        invoice["roundOff"] = rounded - grandTotal;
        return rounded;
    }

    private static async Task<JsonObject?> ReadObjectAsync(HttpRequest request) => (await Api.ReadBodyAsync(request)).Body as JsonObject;

    internal static JsonNode? User(HttpRequest request, AuthSessions auth) =>
        AuthSessions.BearerToken(request) is { } token ? auth.UserOf(token) : null;

    private static IEnumerable<JsonObject> Staff(DocumentStore documents) =>
        documents.TryGet("api/owner-admin/staff-users", out var staff) && staff is JsonArray list ? list.OfType<JsonObject>() : [];

    /// <summary>
    /// A KOT dispatched for a table marks it RunningKot (2), the status the counter's KOT filter counts, until
    /// the order grows past what the kitchen was sent (then Running again).
    /// </summary>
    public static void KotSent(DocumentStore documents, JsonObject job)
    {
        if (string.Equals(Api.IdText(job["printType"]), "KOT", StringComparison.OrdinalIgnoreCase)
            && Api.IdText(job["tableCode"]) is { Length: > 0 } code && documents.TryGet($"api/table-orders/{code}", out var order) && order is JsonObject sent)
        {
            sent["kotSentTotal"] = OrderTotal(sent);
            documents.Put($"api/table-orders/{code}", sent);
            SetTableStatus(documents, code, (int)Api.Number(job["outletId"]), 2, OrderTotal(sent));
        }
    }

    private static decimal OrderTotal(JsonNode? order) =>
        (order?["items"] as JsonArray)?.OfType<JsonObject>().Sum(item => Api.Number(item["quantity"]) * Api.Number(item["unitPrice"])) ?? 0m;

    private static void SetTableStatus(DocumentStore documents, string code, int? outletId, int status, decimal total)
    {
        if (!documents.TryGet("api/table-orders/tables", out var stored) || stored is not JsonArray tables)
        {
            return;
        }

        foreach (var table in tables.OfType<JsonObject>().Where(table =>
                     string.Equals(Api.IdText(table["code"]), code, StringComparison.OrdinalIgnoreCase)
                     && (outletId is null or 0 || Api.IdMatches(table["outletId"], outletId.Value.ToString(CultureInfo.InvariantCulture)))))
        {
            table["status"] = status;
            table["total"] = total;
        }

        documents.Put("api/table-orders/tables", tables);
    }
}
