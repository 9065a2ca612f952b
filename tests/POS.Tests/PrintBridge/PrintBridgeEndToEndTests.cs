using System.Net;
using System.Net.Http.Json;
using POS.Shared.Dtos;
using BridgeWorker = PrintBridge;

namespace POS.Tests.PrintBridge;

/// <summary>The bridge's own worker and connection manager against the stand-in, printing in DryRun to a temporary spool.</summary>
public sealed class PrintBridgeEndToEndTests(StandInServer standIn) : IClassFixture<StandInServer>, IDisposable
{
    /// <summary>
    /// Each test instance creates its own temporary directory, so the spool files of different
    /// tests never meet.
    /// </summary>
    private readonly string _spool = Directory.CreateTempSubdirectory("bridge-test-").FullName;
    private readonly HttpClient _api = new() { BaseAddress = standIn.BaseUri };

    /// <summary>
    /// An empty spool argument makes Path.Combine return the root spool directory.
    /// AutoConnectOutletHub is off so the bridge uses the direct API path unless a test turns it
    /// on.
    /// </summary>
    private BridgeSettings Settings(int outletId, string name = "bridge-a", string spool = "") => new()
    {
        ApiBaseUrl = standIn.BaseUri.ToString(), UserName = "owner", Password = "Owner@123", BridgeName = name,
        OutletId = outletId, PollSeconds = 2, AutoConnectOutletHub = false, SpoolFolder = Path.Combine(_spool, spool)
    };

    private async Task<PrintJobDto> DispatchAsync(int outletId, string target = "", string queue = "")
    {
        // The queue prefix selects the endpoint: empty for the main API, or "outlet-hub/" for the
        // hub's queue.
        using var response = await _api.PostAsJsonAsync(queue + "api/print-jobs/dispatch", new
        {
            outletId, printType = "Receipt", referenceNumber = $"INV-{outletId}", dispatchTarget = target,
            textContent = $"Bill for outlet {outletId}", htmlContent = $"<p>Bill for outlet {outletId}</p>"
        });
        return (await response.Content.ReadFromJsonAsync<PrintJobDto>())!;
    }

    private async Task<PrintJobDto> WaitForFinalAsync(int id, string queue = "")
    {
        // Polling stops after 300 attempts 100 ms apart, about 30 seconds, and then throws
        // TimeoutException.
        for (var attempt = 0; attempt < 300; attempt++)
        {
            // take=1000 keeps the job within the returned page. Single throws if the job is
            // missing.
            var job = (await _api.GetFromJsonAsync<List<PrintJobDto>>(queue + "api/print-jobs?take=1000"))!.Single(j => j.Id == id);
            if (job.Status is "Printed" or "Failed")
            {
                return job;
            }

            await Task.Delay(100);
        }

        throw new TimeoutException($"Job {id} was not finished.");
    }

    // The bridge confirms its ledger just after the stand-in records the status: wait for both before stopping it.
    private async Task<PrintJobDto> WaitForConfirmedAsync(int id, BridgeSettings settings)
    {
        var job = await WaitForFinalAsync(id);
        // Up to 100 further polls, about 10 seconds, wait for the ledger to report nothing
        // unconfirmed. A new ledger is read on each pass. If time runs out, the job is returned
        // anyway.
        for (var attempt = 0; attempt < 100 && new PrintJobLocalLedger(settings).GetUnconfirmedSummary().Count > 0; attempt++)
        {
            await Task.Delay(100);
        }

        return job;
    }

    private static async Task<PrintJobDto> RunUntilFinalAsync(Func<Task<PrintJobDto>> wait, params BridgeWorker[] bridges)
    {
        using var cancellation = new CancellationTokenSource();
        // All bridges start on one token, so a single cancel stops them together.
        var runs = bridges.Select(bridge => bridge.RunAsync(cancellation.Token)).ToList();
        try
        {
            return await wait();
        }
        finally
        {
            // Cancelling and awaiting in finally stops every bridge even when the wait throws,
            // before Dispose deletes the spool. Task.WhenAll rethrows any run's fault.
            await cancellation.CancelAsync();
            await Task.WhenAll(runs);
        }
    }

    [Fact]
    public async Task Dispatched_job_is_claimed_spooled_ledgered_and_reported_printed()
    {
        var settings = Settings(11);
        var job = await DispatchAsync(11);
        using var bridge = new BridgeWorker(settings);

        var done = await RunUntilFinalAsync(() => WaitForConfirmedAsync(job.Id, settings), bridge);

        Assert.Equal(("Printed", "bridge-a"), (done.Status, done.ClaimedBy));
        // The spool file name is "{job id}-{print type}" with .txt for the text content and .html
        // for the HTML content.
        Assert.Equal("Bill for outlet 11", File.ReadAllText(Path.Combine(settings.SpoolFolder, $"{job.Id}-Receipt.txt")));
        Assert.Equal("<p>Bill for outlet 11</p>", File.ReadAllText(Path.Combine(settings.SpoolFolder, $"{job.Id}-Receipt.html")));
        var ledger = new PrintJobLocalLedger(settings);
        // The empty target matches the empty dispatchTarget the job was sent with.
        Assert.True(ledger.IsPrinted(done, ""));
        Assert.Equal(0, ledger.GetUnconfirmedSummary().Count);
    }

    [Fact]
    public async Task Second_bridge_cannot_claim_a_claimed_job()
    {
        var job = await DispatchAsync(12);
        using var first = new BridgeWorker(Settings(12, "bridge-a", "a"));
        using var second = new BridgeWorker(Settings(12, "bridge-b", "b"));

        var done = await RunUntilFinalAsync(() => WaitForFinalAsync(job.Id), first, second);

        // Exactly one of the two bridges' spool folders holds the file, so only one printed the
        // job.
        var spooled = new[] { "a", "b" }.Count(folder => File.Exists(Path.Combine(_spool, folder, $"{job.Id}-Receipt.txt")));
        Assert.Equal(1, spooled);
        // Once the job is claimed, any further claim is answered with 409 Conflict.
        using var claim = await _api.PostAsJsonAsync($"api/print-jobs/{job.Id}/claim", new PrintJobClaimRequestDto { BridgeName = "bridge-c" });
        Assert.Equal(HttpStatusCode.Conflict, claim.StatusCode);
        Assert.Equal("Printed", done.Status);
    }

    [Fact]
    public async Task Job_whose_target_is_not_allowed_is_reported_failed()
    {
        var settings = Settings(13);
        // Only "Counter" is allowed while the job targets "Kitchen".
        settings.AllowedTargets = ["Counter"];
        var job = await DispatchAsync(13, target: "Kitchen");
        using var bridge = new BridgeWorker(settings);

        var done = await RunUntilFinalAsync(() => WaitForFinalAsync(job.Id), bridge);

        Assert.Equal("Failed", done.Status);
        // A refused job leaves no spool file.
        Assert.False(File.Exists(Path.Combine(settings.SpoolFolder, $"{job.Id}-Receipt.txt")));
        // The stored job is read as raw JSON to get its errorMessage.
        var stored = await _api.GetFromJsonAsync<System.Text.Json.Nodes.JsonObject>($"api/print-jobs/{job.Id}");
        Assert.Contains("not allowed", stored!["errorMessage"]!.ToString());
    }

    [Fact]
    public async Task Job_the_ledger_already_holds_is_not_printed_again()
    {
        var settings = Settings(14);
        // The stored job is fetched again so the ledger entry is made from the server's copy.
        var job = (await _api.GetFromJsonAsync<PrintJobDto>($"api/print-jobs/{(await DispatchAsync(14)).Id}"))!;
        // Marking the job printed before the bridge starts must make the bridge report it Printed
        // without spooling it again.
        new PrintJobLocalLedger(settings).MarkPrinted(job, "");
        using var bridge = new BridgeWorker(settings);

        var done = await RunUntilFinalAsync(() => WaitForConfirmedAsync(job.Id, settings), bridge);

        Assert.Equal("Printed", done.Status);
        Assert.False(File.Exists(Path.Combine(settings.SpoolFolder, $"{job.Id}-Receipt.txt")));
        Assert.Equal(0, new PrintJobLocalLedger(settings).GetUnconfirmedSummary().Count);
    }

    [Fact]
    public async Task Outlet_hub_path_prints_a_job_from_the_hub_queue()
    {
        var settings = Settings(1);
        settings.AutoConnectOutletHub = true;
        var job = await DispatchAsync(1, queue: "outlet-hub/");
        var log = new List<string>();
        // The log callback locks because the connection manager may call it while the test thread
        // reads the list. The other three callbacks are ignored.
        using var connections = new PrintBridgeConnections(settings, line => { lock (log) { log.Add(line); } }, _ => { }, _ => { }, _ => { });
        using var cancellation = new CancellationTokenSource();
        var run = connections.RunAsync(cancellation.Token);

        // The job is polled on the hub's queue, where it was dispatched.
        var done = await WaitForFinalAsync(job.Id, "outlet-hub/");
        await cancellation.CancelAsync();
        await run;

        Assert.Equal("Printed", done.Status);
        // The log must show the manager connected to outlet 1's hub, named Main Outlet.
        Assert.Contains(log, line => line.StartsWith("Connected to Main Outlet", StringComparison.Ordinal));
        // Hub-path jobs spool somewhere under "outlet-queues", so the search is recursive and must
        // find exactly one file.
        var spooled = Directory.GetFiles(Path.Combine(_spool, "outlet-queues"), $"{job.Id}-Receipt.txt", SearchOption.AllDirectories);
        Assert.Equal("Bill for outlet 1", File.ReadAllText(Assert.Single(spooled)));
    }

    public void Dispose()
    {
        _api.Dispose();
        Directory.Delete(_spool, recursive: true);
    }
}
