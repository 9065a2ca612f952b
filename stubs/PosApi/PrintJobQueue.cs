// Stand-in for the POS cloud API and outlet hub, not the real server: the print-job queue and bridge heartbeats.
using System.Text.Json.Nodes;

namespace PosApi;

public enum ClaimOutcome { Claimed, AlreadyClaimed, NotFound }

/// <summary>
/// Print jobs and Print Bridge heartbeats, in memory. Every method returns copies, so callers may
/// serialize or change them freely. Other route files (the outlet hub's print leases) can use it too.
/// </summary>
public sealed class PrintJobQueue
{
    public const string Pending = "Pending";
    public const string Claimed = "Claimed";
    public const string Printed = "Printed";
    public const string Failed = "Failed";

    private readonly Lock _gate = new();
    private readonly List<JsonObject> _jobs = [];
    private readonly List<JsonObject> _bridges = [];
    private int _nextJobId = 1;
    private int _nextBridgeId = 1;

    private static string Now => DateTime.UtcNow.ToString("O");

    /// <summary>Queues the job as received, with a new id, status Pending and createdAt; a repeated idempotencyKey gets the job already queued under it.</summary>
    public JsonObject Dispatch(JsonObject job)
    {
        lock (_gate)
        {
            if (Api.IdText(job["idempotencyKey"]) is { Length: > 0 } key
                && _jobs.Find(queued => Api.IdText(queued["idempotencyKey"]) == key) is { } repeated)
            {
                return Copy(repeated);
            }

            job["id"] = _nextJobId++;
            job["status"] = Pending;
            job["createdAt"] = Now;
            _jobs.Add(job);
            return Copy(job);
        }
    }

    public JsonObject? Find(int id)
    {
        lock (_gate)
        {
            return _jobs.Find(job => Api.IdMatches(job["id"], id.ToString())) is { } job ? Copy(job) : null;
        }
    }

    /// <summary>Pending jobs, oldest first.</summary>
    public JsonArray ListPending(string? outletId, int take) =>
        Select(job => HasStatus(job, Pending) && InOutlet(job, outletId), newestFirst: false, take);

    /// <summary>All jobs (filtered by status and outlet), newest first.</summary>
    public JsonArray List(string? status, string? outletId, int take) =>
        Select(job => (string.IsNullOrWhiteSpace(status) || HasStatus(job, status.Trim())) && InOutlet(job, outletId), newestFirst: true, take);

    /// <summary>A Pending job becomes Claimed by the bridge; any other status means another bridge has it.</summary>
    public (ClaimOutcome Outcome, JsonObject? Job) Claim(int id, string? bridgeName)
    {
        lock (_gate)
        {
            var job = _jobs.Find(j => Api.IdMatches(j["id"], id.ToString()));
            if (job is null)
            {
                return (ClaimOutcome.NotFound, null);
            }

            if (!HasStatus(job, Pending))
            {
                return (ClaimOutcome.AlreadyClaimed, Copy(job));
            }

            job["status"] = Claimed;
            job["claimedBy"] = bridgeName ?? string.Empty;
            job["claimedAt"] = Now;
            return (ClaimOutcome.Claimed, Copy(job));
        }
    }

    /// <summary>Sets the status (Printed stamps printedAt once, Failed keeps the error); null when the job is unknown.</summary>
    public JsonObject? UpdateStatus(int id, string status, string? errorMessage)
    {
        lock (_gate)
        {
            var job = _jobs.Find(j => Api.IdMatches(j["id"], id.ToString()));
            if (job is null)
            {
                return null;
            }

            var wasPrinted = HasStatus(job, Printed);
            job["status"] = status;
            job["updatedAt"] = Now;
            if (status.Equals(Printed, StringComparison.OrdinalIgnoreCase) && !wasPrinted)
            {
                job["printedAt"] = Now;
            }
            else if (status.Equals(Failed, StringComparison.OrdinalIgnoreCase))
            {
                job["errorMessage"] = errorMessage ?? string.Empty;
            }

            return Copy(job);
        }
    }

    /// <summary>Upserts a bridge heartbeat by bridgeName, keeping every field received.</summary>
    public JsonObject Heartbeat(JsonObject heartbeat, string bridgeName)
    {
        lock (_gate)
        {
            var bridge = FindBridge(bridgeName);
            if (bridge is null)
            {
                bridge = new JsonObject(Api.NodeOptions) { ["id"] = _nextBridgeId++, ["startedAt"] = Now };
                _bridges.Add(bridge);
            }

            foreach (var (key, value) in heartbeat.ToList())
            {
                if (!key.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    bridge[key] = value?.DeepClone();
                }
            }

            bridge["lastSeenAt"] = Now;
            bridge["stoppedAt"] = null;
            return WithAge(Copy(bridge));
        }
    }

    public JsonArray ListBridges(string? outletId)
    {
        lock (_gate)
        {
            return [.. _bridges.Where(b => InOutlet(b, outletId)).Select(b => (JsonNode)WithAge(Copy(b)))];
        }
    }

    /// <summary>Whether a bridge of the outlet was heard from within the heartbeat window and has not stopped.</summary>
    public bool IsBridgeOnline(string? outletId) =>
        ListBridges(outletId).Any(bridge => bridge?["isOnline"]?.GetValue<bool>() == true);

    /// <summary>Removes the outlet's Printed jobs older than <paramref name="printed"/> and Failed ones older than <paramref name="failed"/>, at most <paramref name="maxRows"/>; answers how many.</summary>
    public int Purge(string? outletId, TimeSpan printed, TimeSpan failed, int maxRows)
    {
        lock (_gate)
        {
            var now = DateTime.UtcNow;
            bool Old(JsonObject job, TimeSpan age) => DateTime.TryParse(Api.IdText(job["updatedAt"] ?? job["createdAt"]), null, System.Globalization.DateTimeStyles.RoundtripKind, out var at) && now - at >= age;
            var purged = _jobs.Where(job => InOutlet(job, outletId) && ((HasStatus(job, Printed) && Old(job, printed)) || (HasStatus(job, Failed) && Old(job, failed))))
                .Take(Math.Max(0, maxRows)).ToList();
            _jobs.RemoveAll(purged.Contains);
            return purged.Count;
        }
    }

    /// <summary>Marks a bridge stopped; null when the stand-in never heard from it.</summary>
    public JsonObject? StopBridge(string bridgeName)
    {
        lock (_gate)
        {
            if (FindBridge(bridgeName) is not { } bridge)
            {
                return null;
            }

            bridge["status"] = "Stopped";
            bridge["stoppedAt"] = Now;
            return WithAge(Copy(bridge));
        }
    }

    private JsonArray Select(Func<JsonObject, bool> filter, bool newestFirst, int take)
    {
        lock (_gate)
        {
            var jobs = _jobs.Where(filter);
            if (newestFirst)
            {
                jobs = jobs.Reverse();
            }

            return [.. jobs.Take(Math.Max(0, take)).Select(job => (JsonNode)Copy(job))];
        }
    }

    private JsonObject? FindBridge(string bridgeName) =>
        _bridges.Find(b => string.Equals(Api.IdText(b["bridgeName"]), bridgeName, StringComparison.OrdinalIgnoreCase));

    /// <summary>Adds lastSeenAgeSeconds and isOnline (heard from in the last minute and not stopped).</summary>
    private static JsonObject WithAge(JsonObject bridge)
    {
        var age = DateTime.TryParse(Api.IdText(bridge["lastSeenAt"]), null, System.Globalization.DateTimeStyles.RoundtripKind, out var seen)
            ? (int)(DateTime.UtcNow - seen).TotalSeconds
            : int.MaxValue;
        bridge["lastSeenAgeSeconds"] = age;
        bridge["isOnline"] = age <= 60 && bridge["stoppedAt"] is null;
        return bridge;
    }

    private static bool HasStatus(JsonObject job, string status) =>
        string.Equals(Api.IdText(job["status"]), status, StringComparison.OrdinalIgnoreCase);

    private static bool InOutlet(JsonObject item, string? outletId) =>
        string.IsNullOrWhiteSpace(outletId) || Api.IdMatches(item["outletId"], outletId);

    private static JsonObject Copy(JsonObject item) => (JsonObject)item.DeepClone();
}

/// <summary>The api/print-jobs routes; they take precedence over the generic document store.</summary>
public static class PrintJobRoutes
{
    public static void MapPrintJobRoutes(this WebApplication app)
    {
        var group = app.MapGroup("api/print-jobs");

        group.MapPost("dispatch", async (HttpRequest request, PrintJobQueue queue, DocumentStore documents) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            if (body is not JsonObject job)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The print job must be a JSON object.");
            }

            // The job as queued, plus the fields the dispatch result (PrintJobResultDto) reads.
            var queued = queue.Dispatch(job);
            var online = queue.IsBridgeOnline(Api.IdText(queued["outletId"]));
            BillingRoutes.KotSent(documents, queued);
            queued["printJobId"] = queued["id"]?.DeepClone();
            queued["isAccepted"] = true;
            queued["isBridgeOnline"] = online;
            queued["queuedAt"] = queued["createdAt"]?.DeepClone();
            queued["message"] = online
                ? $"Print job {queued["id"]} queued for the Print Bridge."
                : $"Print job {queued["id"]} queued, but the Print Bridge is offline: it prints when a bridge of this outlet connects.";
            return Api.Json(queued);
        });

        // Retention settings per outlet (all outlets when none is named), the defaults until saved.
        group.MapGet("retention-settings", (int? outletId, DocumentStore documents) =>
            Api.Json(documents.TryGet($"api/print-jobs/retention-settings/{outletId ?? 0}", out var saved) ? saved : new JsonObject
            {
                ["outletId"] = outletId, ["printedRetentionHours"] = 24, ["failedRetentionDays"] = 7, ["maxRows"] = 5000, ["autoCleanupEnabled"] = true
            }));

        group.MapPost("retention-settings", async (HttpRequest request, DocumentStore documents) =>
        {
            if ((await Api.ReadBodyAsync(request)).Body is not JsonObject settings)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The retention settings must be a JSON object.");
            }

            settings["updatedAt"] = DateTime.UtcNow;
            return Api.Json(documents.Put($"api/print-jobs/retention-settings/{Api.IdText(settings["outletId"]) ?? "0"}", settings));
        });

        group.MapPost("purge", (string? outletId, int? printedRetentionHours, int? failedRetentionDays, int? maxRows, PrintJobQueue queue) =>
            Api.Json(new JsonObject
            {
                ["deleted"] = queue.Purge(outletId, TimeSpan.FromHours(printedRetentionHours ?? 24), TimeSpan.FromDays(failedRetentionDays ?? 7), maxRows ?? 5000)
            }));

        group.MapGet("pending", (string? outletId, int? take, PrintJobQueue queue) =>
            Api.Json(queue.ListPending(outletId, take ?? 20)));

        group.MapGet("", (string? status, string? outletId, int? take, PrintJobQueue queue) =>
            Api.Json(queue.List(status, outletId, take ?? 100)));

        group.MapGet("{id:int}", (int id, PrintJobQueue queue) =>
            queue.Find(id) is { } job ? Api.Json(job) : Api.NotFound($"Print job {id} was not found."));

        group.MapPost("{id:int}/claim", async (int id, HttpRequest request, PrintJobQueue queue) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            var bridgeName = Api.IdText(body?["bridgeName"]) is { Length: > 0 } fromBody ? fromBody : request.Query["bridgeName"].ToString();
            return queue.Claim(id, bridgeName) switch
            {
                (ClaimOutcome.Claimed, { } job) => Api.Json(job),
                (ClaimOutcome.AlreadyClaimed, _) => Api.Problem(StatusCodes.Status409Conflict, "Conflict", "Print job already claimed."),
                _ => Api.NotFound($"Print job {id} was not found."),
            };
        });

        group.MapPost("{id:int}/status", async (int id, HttpRequest request, PrintJobQueue queue) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            if (Api.IdText(body?["status"]) is not { Length: > 0 } status)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "A status (Printed or Failed) is required.");
            }

            var error = Api.IdText(body?["errorMessage"]) ?? Api.IdText(body?["message"]);
            return queue.UpdateStatus(id, status.Trim(), error) is { } job ? Api.Json(job) : Api.NotFound($"Print job {id} was not found.");
        });

        group.MapPost("bridges/heartbeat", async (HttpRequest request, PrintJobQueue queue) =>
        {
            var (_, body) = await Api.ReadBodyAsync(request);
            if (body is not JsonObject heartbeat || Api.IdText(heartbeat["bridgeName"]) is not { Length: > 0 } bridgeName)
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "A heartbeat needs a bridgeName.");
            }

            return Api.Json(queue.Heartbeat(heartbeat, bridgeName));
        });

        group.MapGet("bridges", (string? outletId, PrintJobQueue queue) => Api.Json(queue.ListBridges(outletId)));

        group.MapPost("bridges/{bridgeName}/stop", (string bridgeName, PrintJobQueue queue) =>
            queue.StopBridge(bridgeName) is { } bridge ? Api.Json(bridge) : Api.NotFound($"Print bridge '{bridgeName}' was not found."));
    }
}
