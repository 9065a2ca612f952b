// Stand-in for the POS cloud API, not the real server: the counter's shifts, kept in api/shifts and totalled from the invoices billed under them.
using System.Globalization;
using System.Text.Json.Nodes;

namespace PosApi;

/// <summary>
/// Every shift, open or closed, is an element of api/shifts; one shift per outlet may be open. A sale is stamped with the
/// open shift of its outlet, and a shift's totals, expected cash and variance are worked out from those invoices when read.
/// </summary>
public static class ShiftRoutes
{
    private const string Shifts = "api/shifts";

    public static void MapShiftRoutes(this WebApplication app)
    {
        app.MapGet(Shifts + "/current", (int? outletId, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var user = User(request, auth);
            return Api.Json(OpenShift(request, auth, documents, outletId?.ToString(CultureInfo.InvariantCulture)) is { } shift
                ? Summary(request, auth, documents, shift)
                : new JsonObject
                {
                    ["outletId"] = outletId ?? 0,
                    ["outletName"] = OutletName(request, auth, documents, outletId?.ToString(CultureInfo.InvariantCulture)),
                    ["status"] = "Not Open",
                    ["canOpenCurrentUser"] = true,
                    ["canEditOpeningCash"] = IsOwnerOrManager(user)
                });
        });

        app.MapGet(Shifts + "/history", (int? outletId, int? take, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
            Api.Json(new JsonArray([.. All(request, auth, documents)
                .Where(shift => Is(shift["status"], "Closed") && (outletId is null || Api.IdMatches(shift["outletId"], outletId.Value.ToString(CultureInfo.InvariantCulture))))
                .OrderByDescending(shift => Api.IdText(shift["closedAt"]))
                .Take(take ?? 50)
                .Select(shift => (JsonNode)Summary(request, auth, documents, shift))])));

        app.MapGet(Shifts + "/{id:int}", (int id, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
            Find(request, auth, documents, id) is { } shift ? Api.Json(Summary(request, auth, documents, shift)) : Api.NotFound($"Shift {id} was not found."));

        app.MapPost(Shifts + "/open", async (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            var outletId = Api.IdText(body?["outletId"]) ?? "0";
            if (OpenShift(request, auth, documents, outletId) is { } open)
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Conflict", $"This outlet already has an open shift ({Api.IdText(open["shiftNumber"])}) under {Api.IdText(open["openedByName"])}.");
            }

            var user = User(request, auth);
            var path = TenantRoutes.Resolve(request, auth, documents, Shifts);
            var shift = documents.Post(path, new JsonObject
            {
                ["outletId"] = body?["outletId"]?.DeepClone() ?? 0,
                ["status"] = "Open",
                ["openedAt"] = DateTime.UtcNow.ToString("O"),
                ["openingCash"] = body?["openingCash"]?.DeepClone() ?? 0,
                ["notes"] = body?["notes"]?.DeepClone() ?? string.Empty,
                ["openedByUserId"] = user?["userId"]?.DeepClone(),
                ["openedByName"] = user?["displayName"]?.DeepClone() ?? "Cashier"
            })!.AsObject();
            shift["shiftNumber"] = $"SH-{Api.Number(shift["id"]):0000}";
            documents.Put($"{path}/{Api.IdText(shift["id"])}", shift.DeepClone());
            return Api.Json(Summary(request, auth, documents, shift));
        });

        app.MapPost(Shifts + "/close", async (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            if (Find(request, auth, documents, (int)Api.Number(body?["shiftId"])) is not { } shift)
            {
                return Api.NotFound($"Shift {Api.IdText(body?["shiftId"])} was not found.");
            }

            if (!Is(shift["status"], "Open"))
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Conflict", $"Shift {Api.IdText(shift["shiftNumber"])} is already closed.");
            }

            var user = User(request, auth);
            shift["status"] = "Closed";
            shift["closedAt"] = DateTime.UtcNow.ToString("O");
            shift["countedCash"] = Api.Number(body?["countedCash"]);
            shift["openParkedBills"] = OpenParkedBills(documents, shift);
            shift["closingNotes"] = body?["notes"]?.DeepClone() ?? string.Empty;
            shift["reconciliationLines"] = body?["reconciliationLines"]?.DeepClone() ?? new JsonArray();
            shift["closedByUserId"] = user?["userId"]?.DeepClone();
            shift["closedByName"] = user?["displayName"]?.DeepClone() ?? "Cashier";
            documents.Put($"{TenantRoutes.Resolve(request, auth, documents, Shifts)}/{Api.IdText(shift["id"])}", shift.DeepClone());
            return Api.Json(Summary(request, auth, documents, shift));
        });

        app.MapGet("api/invoices/shift/{id:int}", (int id, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
            Api.Json(new JsonArray([.. Invoices(request, auth, documents, id).Select(invoice => invoice.DeepClone())])));
    }

    /// <summary>Stamps a new invoice with the id of its outlet's open shift (none when no shift is open).</summary>
    public static void StampShift(HttpRequest request, AuthSessions auth, DocumentStore documents, JsonObject invoice) =>
        invoice["shiftId"] = OpenShift(request, auth, documents, Api.IdText(invoice["outletId"]))?["id"]?.DeepClone();

    /// <summary>The shift with its outlet, its sales by tender, expected cash and variance, its outlet's held bills still open, and what the signed-in user may do with it.</summary>
    private static JsonObject Summary(HttpRequest request, AuthSessions auth, DocumentStore documents, JsonObject shift)
    {
        var summary = (JsonObject)shift.DeepClone();
        var invoices = Invoices(request, auth, documents, (int)Api.Number(shift["id"]));
        var sales = invoices.Where(invoice => invoice["isSalesReturn"]?.GetValue<bool>() != true).ToList();
        var paid = sales.SelectMany(invoice => invoice["payments"] as JsonArray ?? []).OfType<JsonObject>().ToList();
        decimal Tender(int method, string name) => paid.Where(payment => Is(payment["method"], method.ToString(CultureInfo.InvariantCulture)) || Is(payment["method"], name)).Sum(payment => Api.Number(payment["amount"]));
        var cashRefunds = invoices.Except(sales).Where(invoice => Is(invoice["refundMethod"], "1") || Is(invoice["refundMethod"], "Cash")).Sum(invoice => Api.Number(invoice["refundAmount"]));
        var expected = Api.Number(shift["openingCash"]) + Tender(1, "Cash") - cashRefunds;
        var user = User(request, auth);
        var owned = user is not null && Api.IdMatches(shift["openedByUserId"], Api.IdText(user["userId"]));
        summary["outletName"] = OutletName(request, auth, documents, Api.IdText(shift["outletId"]));
        summary["totalSales"] = sales.Sum(invoice => Api.Number(invoice["grandTotal"]));
        summary["cashSales"] = Tender(1, "Cash");
        summary["cardSales"] = Tender(2, "Card");
        summary["upiSales"] = Tender(3, "Upi");
        summary["creditSales"] = sales.Sum(invoice => Math.Max(0m, Api.Number(invoice["grandTotal"]) - Api.Number(invoice["paidAmount"])));
        summary["invoiceCount"] = sales.Count;
        summary["openParkedBills"] = Is(shift["status"], "Closed") ? (int)Api.Number(shift["openParkedBills"]) : OpenParkedBills(documents, shift);
        summary["expectedCash"] = expected;
        summary["cashVariance"] = Is(shift["status"], "Closed") ? Api.Number(shift["countedCash"]) - expected : 0m;
        summary["isOwnedByCurrentUser"] = owned;
        summary["canCloseCurrentUser"] = owned || IsOwnerOrManager(user);
        summary["canEditOpeningCash"] = IsOwnerOrManager(user);
        return summary;
    }

    /// <summary>The shift outlet's held bills still open now.</summary>
    private static int OpenParkedBills(DocumentStore documents, JsonObject shift) =>
        (documents.Read<List<JsonObject>>("api/parked-bills") ?? []).Count(bill => Is(bill["status"], "Open") && Api.IdMatches(bill["outletId"], Api.IdText(shift["outletId"])));

    private static List<JsonObject> All(HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        documents.TryGet(TenantRoutes.Resolve(request, auth, documents, Shifts), out var stored) && stored is JsonArray list ? [.. list.OfType<JsonObject>()] : [];

    private static JsonObject? Find(HttpRequest request, AuthSessions auth, DocumentStore documents, int id) =>
        All(request, auth, documents).FirstOrDefault(shift => Api.IdMatches(shift["id"], id.ToString(CultureInfo.InvariantCulture)));

    private static JsonObject? OpenShift(HttpRequest request, AuthSessions auth, DocumentStore documents, string? outletId) =>
        All(request, auth, documents).FirstOrDefault(shift => Is(shift["status"], "Open") && Api.IdMatches(shift["outletId"], outletId));

    private static List<JsonObject> Invoices(HttpRequest request, AuthSessions auth, DocumentStore documents, int shiftId) =>
        documents.TryGet(TenantRoutes.Resolve(request, auth, documents, "api/invoices"), out var stored) && stored is JsonArray list
            ? [.. list.OfType<JsonObject>().Where(invoice => Api.IdMatches(invoice["shiftId"], shiftId.ToString(CultureInfo.InvariantCulture)))]
            : [];

    private static string OutletName(HttpRequest request, AuthSessions auth, DocumentStore documents, string? outletId) =>
        documents.TryGet(TenantRoutes.Resolve(request, auth, documents, "api/owner-admin/outlets"), out var outlets) && outlets is JsonArray list
            ? Api.IdText(list.OfType<JsonObject>().FirstOrDefault(outlet => Api.IdMatches(outlet["id"], outletId))?["name"]) ?? string.Empty
            : string.Empty;

    private static bool IsOwnerOrManager(JsonNode? user) =>
        Is(user?["roleCode"], "OWNER") || Is(user?["roleCode"], "MANAGER") || Is(user?["userType"], "Owner") || Is(user?["userType"], "SuperAdmin");

    private static bool Is(JsonNode? node, string text) => string.Equals(Api.IdText(node), text, StringComparison.OrdinalIgnoreCase);

    private static JsonNode? User(HttpRequest request, AuthSessions auth) => BillingRoutes.User(request, auth);
}
