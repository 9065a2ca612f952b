// Stand-in for the POS cloud API, not the real server: the dashboard, the owner's SMS usage and the maintenance status, worked out from what it holds.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;

namespace PosApi;

/// <summary>
/// GET api/dashboard: the signed-in business's sales invoices of today (UTC), its catalogue products and its stock items at or
/// below their reorder level. GET api/sms/owner-usage: the saved plan and coverage (api/sms/owner-usage/settings), the provider
/// (api/sms/provider enabled with a key) and this month's messages the stand-in kept for the business, in segments at the
/// plan's segment price. PUT api/platform/maintenance saves the schedule; its status follows the schedule and the clock.
/// </summary>
public static class PlatformRoutes
{
    private const string Schedule = "api/platform/maintenance";

    public static void MapPlatformRoutes(this WebApplication app)
    {
        app.MapGet("api/dashboard", (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            var today = Items(documents, TenantRoutes.Resolve(request, auth, documents, "api/invoices"))
                .Where(i => Api.IdText(i["isSalesReturn"]) != "true" && Date(i["invoiceDate"]).Date == DateTime.UtcNow.Date).ToList();
            var stock = documents.Read<InventoryOverviewDto>(TenantRoutes.Resolve(request, auth, documents, "api/inventory"))?.Products ?? [];
            return Results.Json(new DashboardSummaryDto
            {
                TotalSalesToday = today.Sum(i => (decimal?)i["grandTotal"] ?? 0),
                InvoiceCountToday = today.Count,
                ProductCount = Items(documents, TenantRoutes.Resolve(request, auth, documents, "api/products")).Count(),
                LowStockCount = stock.Count(item => item.StockQuantity <= item.ReorderLevel)
            });
        });

        app.MapGet("api/sms/owner-usage", (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            string Resolve(string path) => TenantRoutes.Resolve(request, auth, documents, path);
            documents.TryGet(Resolve("api/sms/owner-usage/settings"), out var settings);
            documents.TryGet("api/sms/provider", out var provider);
            var usage = settings?.Deserialize<SmsOwnerUsageDto>(JsonSerializerOptions.Web) ?? new();
            usage.ProviderAvailable = Api.IdText(provider?["enabled"]) == "true" && Api.IdText(provider?["hasApiKey"]) == "true";
            var tenant = AuthSessions.BearerToken(request) is { } token ? Api.IdText(auth.UserOf(token)?["clientTenantId"]) : null;
            var month = DateTime.UtcNow;
            var kept = Items(documents, "api/stand-in/sms-outbox")
                .Where(m => Api.IdMatches(auth.Find(Api.IdText(m["userName"]))?.User?["clientTenantId"], tenant))
                .Select(m => new Kept(Date(m["createdAt"]), "Password reset code", Api.IdText(m["userName"]), Api.IdText(m["text"])))
                .Concat(Items(documents, Resolve("api/sms/local-inbox")).Select(m => new Kept(Date(m["at"]), "Customer link code", Api.IdText(m["to"]), Api.IdText(m["message"]))))
                .Concat(Items(documents, Resolve("api/owner-admin/approval-otp-messages")).Select(m => new Kept(Date(m["createdAt"]), "Credit sale approval code", "Approver", null)))
                .Where(m => m.At.Year == month.Year && m.At.Month == month.Month)
                .OrderByDescending(m => m.At).ToList();
            usage.UsedSegments = kept.Sum(m => Segments(m.Text));
            usage.ReservedCost = usage.UsedSegments * ((decimal?)settings?["segmentPrice"] ?? 0);
            usage.Messages = kept.Take(50).Select(m => new SmsOwnerMessageDto
            {
                CreatedAt = m.At, Notification = m.Notification, Recipient = m.Recipient ?? "", Status = usage.ProviderAvailable ? "Accepted" : "Failed"
            }).ToList();
            return Results.Json(usage);
        });

        app.MapPut(Schedule, (PlatformMaintenanceStatusDto schedule, DocumentStore documents) =>
        {
            schedule.UpdatedAtUtc = DateTime.UtcNow;
            documents.Put(Schedule, JsonSerializer.SerializeToNode(schedule, JsonSerializerOptions.Web));
            return Results.Json(Status(documents));
        });

        app.MapGet(Schedule + "/status", (DocumentStore documents) => Results.Json(Status(documents)));
    }

    private sealed record Kept(DateTime At, string Notification, string? Recipient, string? Text);

    /// <summary>Upcoming (shown from the notice window on, or at once when asked), active until its end, or none.</summary>
    private static PlatformMaintenanceStatusDto Status(DocumentStore documents)
    {
        var status = documents.Read<PlatformMaintenanceStatusDto>(Schedule) ?? new();
        var (now, start, end) = (DateTime.UtcNow, status.StartsAtUtc ?? DateTime.MaxValue, status.EndsAtUtc ?? DateTime.MinValue);
        var live = status.IsEnabled && end > now && end > start;
        status.WarningStartsAtUtc = status.StartsAtUtc?.AddMinutes(-status.AdvanceNoticeMinutes);
        status.IsScheduled = live && now < start;
        status.IsActive = live && now >= start;
        status.IsWarningActive = status.IsScheduled && (status.NotifyImmediately || now >= status.WarningStartsAtUtc);
        status.ShouldNotify = status.IsActive || status.IsWarningActive;
        status.SecondsUntilStart = status.IsScheduled ? (long)(start - now).TotalSeconds : 0;
        status.SecondsUntilEnd = live ? (long)(end - now).TotalSeconds : 0;
        return status;
    }

    /// <summary>GSM text takes 160 characters in one segment, 153 a segment when longer; other text 70 and 67.</summary>
    private static int Segments(string? text)
    {
        var (single, part) = (text ?? "").Any(c => c > 127) ? (70, 67) : (160, 153);
        return text is null || text.Length <= single ? 1 : (text.Length + part - 1) / part;
    }

    internal static IEnumerable<JsonObject> Items(DocumentStore documents, string path) =>
        documents.TryGet(path, out var stored) && stored is JsonArray list ? list.OfType<JsonObject>() : [];

    /// <summary>A stored time in UTC; a message kept without one counts as now.</summary>
    private static DateTime Date(JsonNode? node) =>
        DateTime.TryParse(Api.IdText(node), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : DateTime.UtcNow;
}
