// Stand-in of the payment provider, not the real one: UPI payment orders for a document, paid only when someone confirms them.
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Helpers;

namespace PosApi;

/// <summary>
/// POST api/payment-providers/orders opens a pending order for a document's amount (or gives back the pending one it has for
/// them) with the UPI payload the library's UpiPaymentQr builds from the business's receipt template; GET lists the orders
/// by outlet and status; POST api/payment-providers/orders/confirm marks one paid. Nothing else ever marks an order paid.
/// </summary>
public static class PaymentProviderRoutes
{
    private const string Orders = "api/payment-providers/orders";

    public static void MapPaymentProviderRoutes(this WebApplication app)
    {
        app.MapPost(Orders, (PaymentOrderCreateDto order, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var template = documents.Read<ReceiptTemplateSettingsDto>(TenantRoutes.Resolve(request, auth, documents, "api/owner-admin/settings/receipt-template")) ?? new();
            if (!UpiPaymentQr.IsValidUpiId(template.PaymentQrUpiId) || order.Amount <= 0)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The receipt template has no valid UPI ID, or the amount is not above zero.");
            }

            if (PlatformRoutes.Items(documents, Orders).FirstOrDefault(o => Api.IdText(o["status"]) == "Pending" && Api.IdText(o["documentType"]) == order.DocumentType
                && Api.IdMatches(o["documentId"], order.DocumentId.ToString()) && (decimal?)o["amount"] == order.Amount) is { } pending)
            {
                return Api.Json(pending);
            }

            var created = JsonSerializer.SerializeToNode(order, JsonSerializerOptions.Web)!.AsObject();
            created["clientTenantId"] = AuthSessions.BearerToken(request) is { } token ? auth.UserOf(token)?["clientTenantId"]?.DeepClone() : null;
            created["status"] = "Pending";
            created["createdAt"] = DateTime.UtcNow.ToString("O");
            created["upiUri"] = UpiPaymentQr.BuildUri(template.PaymentQrUpiId, template.PaymentQrPayeeName, order.Amount, order.DocumentNumber,
                UpiPaymentQr.ExpandNote(template.PaymentQrNote, order.DocumentNumber));
            return Api.Json(documents.Post(Orders, created));
        });

        app.MapGet(Orders, (int? clientTenantId, int? outletId, string? status, int? page, int? pageSize, DocumentStore documents) =>
        {
            var found = PlatformRoutes.Items(documents, Orders).Where(o => (clientTenantId is null || Api.IdMatches(o["clientTenantId"], clientTenantId.ToString()))
                && (outletId is null || Api.IdMatches(o["outletId"], outletId.ToString()))
                && (string.IsNullOrWhiteSpace(status) || string.Equals(Api.IdText(o["status"]), status, StringComparison.OrdinalIgnoreCase))).Reverse().ToList();
            var (number, size) = (Math.Max(1, page ?? 1), Math.Max(1, pageSize ?? 20));
            return Api.Json(new JsonObject
            {
                ["items"] = new JsonArray([.. found.Skip((number - 1) * size).Take(size).Select(o => o.DeepClone())]),
                ["totalCount"] = found.Count, ["pageNumber"] = number, ["pageSize"] = size
            });
        });

        app.MapPost(Orders + "/confirm", async (HttpRequest request, DocumentStore documents) =>
        {
            var body = (await Api.ReadBodyAsync(request)).Body;
            var id = Api.IdText(body?["orderId"] ?? body?["id"]);
            if (!documents.TryGet($"{Orders}/{id}", out var order) || order is not JsonObject pending)
            {
                return Api.NotFound($"There is no payment order '{id}'.");
            }

            if (Api.IdText(pending["status"]) != "Pending")
            {
                return Api.Problem(StatusCodes.Status409Conflict, "Conflict", $"The payment order is {Api.IdText(pending["status"])}, not pending.");
            }

            pending["status"] = "Paid";
            pending["paidAt"] = DateTime.UtcNow.ToString("O");
            return Api.Json(documents.Put($"{Orders}/{id}", pending));
        });
    }
}
