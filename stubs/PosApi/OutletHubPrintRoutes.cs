// Stand-in for the POS cloud API and outlet hub, not the real server: outlet print leases and the outlet hub's print routes.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace PosApi;

/// <summary>
/// The cloud issues print leases (the library's OutletPrintLease.Issue) for one outlet hub that this same server
/// plays under /outlet-hub/: its print proof and its own print-job queue, kept apart from the cloud's, whose
/// bridge routes take the lease token ("ZPB1.") as the Bearer token.
/// </summary>
public static class OutletHubPrintRoutes
{
    private const string HubId = "stand-in-hub";
    private const string HubPath = "/outlet-hub/";
    private static readonly string HubTokenHash = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    private static readonly string KeyId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
    private static readonly PrintJobQueue HubQueue = new();

    /// <summary>A lease token sent to the hub's routes; the hub checks it, not the session check.</summary>
    public static bool IsLeaseToken(HttpRequest request, string token) =>
        request.Path.StartsWithSegments(HubPath.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) && token.StartsWith("ZPB1.", StringComparison.Ordinal);

    public static void MapOutletHubPrintRoutes(this WebApplication app)
    {
        app.MapGet("api/outlet-hubs/browser-targets", (HttpRequest request, AuthSessions auth, DocumentStore documents) =>
            SignedInUser(request, auth) is { } user
                ? Results.Json(Targets(request, user, documents, null))
                : Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Sign in first."));

        app.MapPost("api/outlet-hubs/print-leases", (OutletPrintLeaseRequest? body, HttpRequest request, AuthSessions auth, DocumentStore documents) =>
        {
            if (SignedInUser(request, auth) is not { } user)
            {
                return Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Sign in first.");
            }

            var expires = DateTime.UtcNow.AddDays(6);
            return Results.Json(Targets(request, user, documents, body?.OutletId).Select(target =>
            {
                var proofKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                var identity = new OutletPrintIdentity(HubId, target.ClientTenantId, target.OutletId, user.UserId,
                    user.StaffUserId, body?.BridgeName ?? string.Empty, expires, proofKey);
                return new OutletPrintLease
                {
                    Target = target,
                    Token = OutletPrintLease.Issue(HubTokenHash, identity),
                    ExpiresUtc = expires,
                    ProofKey = proofKey,
                    KeyId = KeyId
                };
            }).ToList());
        });

        var hub = app.MapGroup(HubPath);
        hub.MapPost("api/outlet-hub/print-proof", (OutletPrintProofRequest body) =>
            OutletPrintLease.Read(HubTokenHash, body.Token, DateTime.UtcNow) is { } identity
                ? Results.Json(new OutletPrintProofResponse(OutletPrintLease.Proof(identity.ProofKey, body.Nonce)))
                : Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "The print lease is not valid for this hub."));

        var jobs = hub.MapGroup("api/print-jobs");

        // The outlet's tills queue jobs here and read them back; the bridge routes below need a lease.
        jobs.MapPost("dispatch", async (HttpRequest request) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            if (body is not JsonObject job)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The print job must be a JSON object.");
            }

            var queued = HubQueue.Dispatch(job);
            queued["printJobId"] = queued["id"]?.DeepClone();
            queued["isAccepted"] = true;
            return Api.Json(queued);
        });

        jobs.MapGet("", (string? status, string? outletId, int? take) => Api.Json(HubQueue.List(status, outletId, take ?? 100)));

        jobs.MapGet("pending", (int? take, HttpRequest request) => Lease(request) is { } lease
            ? Api.Json(HubQueue.ListPending(lease.OutletId.ToString(), take ?? 20))
            : LeaseRefused());

        jobs.MapPost("{id:int}/claim", (int id, HttpRequest request) =>
        {
            if (Lease(request) is not { } lease)
            {
                return LeaseRefused();
            }

            if (!InOutlet(id, lease))
            {
                return Api.NotFound($"Print job {id} was not found.");
            }

            return HubQueue.Claim(id, lease.BridgeName) switch
            {
                (ClaimOutcome.Claimed, { } job) => Api.Json(job),
                (ClaimOutcome.AlreadyClaimed, _) => Api.Problem(StatusCodes.Status409Conflict, "Conflict", "Print job already claimed."),
                _ => Api.NotFound($"Print job {id} was not found."),
            };
        });

        jobs.MapPost("{id:int}/status", async (int id, HttpRequest request) =>
        {
            if (Lease(request) is not { } lease)
            {
                return LeaseRefused();
            }

            var (_, body) = await Api.ReadBodyAsync(request);
            if (Api.IdText(body?["status"]) is not { Length: > 0 } status)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "A status (Printed or Failed) is required.");
            }

            return InOutlet(id, lease) && HubQueue.UpdateStatus(id, status.Trim(), Api.IdText(body?["message"])) is { } job
                ? Api.Json(job)
                : Api.NotFound($"Print job {id} was not found.");
        });

        jobs.MapPost("bridges/heartbeat", async (HttpRequest request) =>
        {
            if (Lease(request) is not { } lease)
            {
                return LeaseRefused();
            }

            var (_, body) = await Api.ReadBodyAsync(request);
            return body is JsonObject heartbeat && Api.IdText(heartbeat["bridgeName"]) is { Length: > 0 } bridgeName
                ? Api.Json(HubQueue.Heartbeat(heartbeat, bridgeName))
                : Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "A heartbeat needs a bridgeName.");
        });

        jobs.MapGet("bridges", (string? outletId) => Api.Json(HubQueue.ListBridges(outletId)));
    }

    /// <summary>The user's outlets, each served by the hub under this server's own address (as the caller reached it).</summary>
    private static List<OutletBrowserTargetDto> Targets(HttpRequest request, AuthUserDto user, DocumentStore documents, int? outletId)
    {
        documents.TryGet("api/owner-admin/outlets", out var outlets);
        return user.OutletIds.Where(id => outletId is null || id == outletId).Select(id => new OutletBrowserTargetDto
        {
            ClientTenantId = user.ClientTenantId ?? 0,
            OutletId = id,
            HubId = HubId,
            OutletName = (outlets as JsonArray)?.FirstOrDefault(o => Api.IdMatches(o?["id"], id.ToString()))?["name"]?.ToString() ?? $"Outlet {id}",
            BrowserBaseUrl = $"{request.Scheme}://{request.Host}{request.PathBase}{HubPath}"
        }).ToList();
    }

    private static AuthUserDto? SignedInUser(HttpRequest request, AuthSessions auth) =>
        AuthSessions.BearerToken(request) is { } token && auth.UserOf(token) is { } user
            ? user.Deserialize<AuthUserDto>(JsonSerializerOptions.Web)
            : null;

    private static OutletPrintIdentity? Lease(HttpRequest request) =>
        AuthSessions.BearerToken(request) is { } token ? OutletPrintLease.Read(HubTokenHash, token, DateTime.UtcNow) : null;

    private static bool InOutlet(int id, OutletPrintIdentity lease) =>
        HubQueue.Find(id) is { } job && Api.IdMatches(job["outletId"], lease.OutletId.ToString());

    private static IResult LeaseRefused() =>
        Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "A valid outlet print lease is required.");
}
