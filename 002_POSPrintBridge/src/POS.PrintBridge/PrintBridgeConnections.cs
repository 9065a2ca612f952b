/*
 * Runs two print workers side by side: one against the cloud API, and a second against an outlet's
 * hub on the local network whenever exactly one unexpired outlet lease applies. RunAsync loops
 * every 15 seconds. On each pass it may refresh leases from the cloud through FetchLeases,
 * carrying over still-valid credentials and saving the list to a per-user cache so it survives
 * restarts. For the chosen lease it verifies the stored hub address, falls back to UDP broadcast
 * discovery, and restarts the hub worker only when the hub, address or token changes. Status from
 * every source is merged under one lock into a single status line.
 */
using POS.Shared.Dtos;
using POS.Shared.Services;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

internal sealed class PrintBridgeConnections : IDisposable
{
    private BridgeSettings settings;
    private Action<string> log;
    private Action<string> status;
    private Action<List<string>> printers;
    private Action<List<OutletBrowserTargetDto>> outlets;
    /// <summary>
    /// Uses a 15 second timeout. Its default Authorization header holds the session token and also
    /// serves as the signed-in flag in FetchLeases.
    /// </summary>
    private readonly HttpClient cloud;
    /// <summary>
    /// Used only to verify hub candidates, so a dead address costs at most 3 seconds.
    /// </summary>
    private readonly HttpClient probe;
    /// <summary>
    /// Holds the latest status per connection label; ReportStatus joins all entries into the status
    /// line.
    /// </summary>
    private readonly Dictionary<string, string> states = new();
    /// <summary>
    /// Holds the last status each worker reported itself, so the loop can restore the outlet
    /// worker's own status after overwriting the "Outlet" entry with its own messages.
    /// </summary>
    private readonly Dictionary<string, string> workerStates = new();
    /// <summary>
    /// Guards both dictionaries and serialises calls to the status callback. The lock is reentrant,
    /// so code already holding it may call ReportStatus.
    /// </summary>
    private readonly object stateLock = new();

    public PrintBridgeConnections(BridgeSettings settings, Action<string> log, Action<string> status,
        Action<List<string>> printers, Action<List<OutletBrowserTargetDto>> outlets,
        HttpMessageHandler? cloudTransport = null)
    {
        this.settings = settings;
        this.log = log;
        this.status = status;
        this.printers = printers;
        this.outlets = outlets;
        // An injected handler replaces the default one; the default refuses redirects.
        cloud = new HttpClient(cloudTransport ?? new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromSeconds(15)
        };
        probe = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            Timeout = TimeSpan.FromSeconds(3)
        };
    }

    /// <summary>
    /// Records one entry and rebuilds the whole line, for example "Cloud: &lt;value&gt; · Outlet:
    /// Choose outlet".
    /// </summary>
    private void ReportStatus(string connection, string value)
    {
        lock (stateLock)
        {
            states[connection] = value;
            status(string.Join(" · ", states.Select(x => x.Key + ": " + x.Value)));
        }
    }

    /// <summary>
    /// The file name is the hex SHA-256 of the API URL, user name, outlet id, bridge name and OS
    /// user joined with '|', so changing any of them points to a different cache file.
    /// </summary>
    private string CachePath => Path.Combine(BridgeStorage.DataDirectory,
        "connections-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join('|',
            settings.ApiBaseUrl, settings.UserName, settings.OutletId, settings.BridgeName,
            Environment.UserName)))) + ".bin");

    /// <summary>
    /// Prefixes log lines with the label and routes status into both dictionaries. The handlers are
    /// never removed and live as long as the worker.
    /// </summary>
    private PrintBridge Worker(BridgeSettings config, string label)
    {
        PrintBridge worker = new PrintBridge(config);
        worker.Logged += (_, message) => log(label + ": " + message);
        worker.StatusChanged += (_, value) =>
        {
            lock (stateLock)
            {
                workerStates[label] = value;
                ReportStatus(label, value);
            }
        };
        worker.PrintersChanged += (_, values) => printers(values);
        return worker;
    }

    private BridgeSettings CopySettings()
    {
        // A JSON round trip gives a deep copy, so edits to a worker's settings never reach the
        // shared settings. Every copy has AutoConnectOutletHub cleared, and the outlet connection
        // is driven from this loop.
        BridgeSettings copy = JsonSerializer.Deserialize<BridgeSettings>(JsonSerializer.Serialize(settings))!;
        copy.AutoConnectOutletHub = false;
        return copy;
    }

    public async Task RunAsync(CancellationToken ct)
    {
        PrintBridge? hubWorker = null;
        CancellationTokenSource? hubCancellation = null;
        Task? hubTask = null;
        string activeKey = "";

        // Cancels and awaits the hub worker, ignores cancellation, logs other faults, and disposes
        // it. Clearing activeKey makes the next verified lease always start a fresh worker. It
        // does nothing harmful when no worker exists.
        async Task StopHubAsync()
        {
            if (hubCancellation != null)
            {
                await hubCancellation.CancelAsync();
            }
            if (hubTask != null)
            {
                try
                {
                    await hubTask;
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    log("Outlet worker stopped: " + ex.Message);
                }
            }
            hubWorker?.Dispose();
            hubCancellation?.Dispose();
            hubTask = null;
            hubWorker = null;
            hubCancellation = null;
            activeKey = "";
        }

        using CancellationTokenSource cloudCancellation = CancellationTokenSource.CreateLinkedTokenSource(ct);
        using PrintBridge cloudWorker = Worker(CopySettings(), "Cloud");
        // The cloud worker starts before any lease fetch. A fault is rethrown at the check inside
        // the loop.
        Task cloudTask = cloudWorker.RunAsync(cloudCancellation.Token);
        // Cached leases let an outlet connection resume before the cloud is reachable.
        List<OutletPrintLease> leases = ReadCache();
        // MinValue forces a fetch on the first pass.
        DateTime nextRefresh = DateTime.MinValue;
        try
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    if (cloudTask.IsFaulted)
                    {
                        // Awaiting the faulted task rethrows its exception, which leaves the loop
                        // and passes through the finally block.
                        await cloudTask;
                    }

                    if (DateTime.UtcNow >= nextRefresh)
                    {
                        // Set to one minute first, so a failed fetch is retried after a minute. A
                        // successful fetch pushes it to 15 minutes.
                        nextRefresh = DateTime.UtcNow.AddMinutes(1);
                        try
                        {
                            List<OutletPrintLease> fetched = await FetchLeases(ct);
                            foreach (OutletPrintLease fresh in fetched)
                            {
                                // Matches on hub, tenant and outlet. SingleOrDefault throws
                                // InvalidOperationException if the cached list has duplicates, and
                                // the catch below handles that like a failed fetch.
                                OutletPrintLease? previous = leases.SingleOrDefault(old =>
                                    old.Target.HubId == fresh.Target.HubId
                                    && old.Target.ClientTenantId == fresh.Target.ClientTenantId
                                    && old.Target.OutletId == fresh.Target.OutletId);
                                if (previous is not null
                                    && OutletPrintLease.CanRetainCredential(previous, fresh, DateTime.UtcNow))
                                {
                                    // Keeping the old token, proof key and expiry leaves the
                                    // worker key unchanged, so the running hub worker is not
                                    // restarted.
                                    fresh.Token = previous.Token;
                                    fresh.ProofKey = previous.ProofKey;
                                    fresh.ExpiresUtc = previous.ExpiresUtc;
                                }
                            }
                            // Replaces the whole list. Leases the cloud no longer returns are
                            // dropped, and an empty result from a refused login clears them all.
                            leases = fetched;
                            SaveCache(leases);
                            nextRefresh = DateTime.UtcNow.AddMinutes(15);
                        }
                        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
                            or JsonException or InvalidOperationException)
                        {
                            // The cached leases keep their previous values, so an existing outlet
                            // connection continues until their expiry.
                            log("Outlet discovery is waiting for Cloud; previously authorized access remains available until its expiry. "
                                + ex.Message);
                        }
                    }

                    // Zero matches reports "No authorized Hub" and two or more reports "Choose
                    // outlet". Both cases stop any hub worker.
                    List<OutletPrintLease> active = leases.Where(x => x.ExpiresUtc > DateTime.UtcNow
                        && (!settings.OutletId.HasValue || x.Target.OutletId == settings.OutletId)).ToList();
                    if (active.Count != 1)
                    {
                        await StopHubAsync();
                        ReportStatus("Outlet", active.Count > 1 ? "Choose outlet" : "No authorized Hub");
                    }
                    else
                    {
                        OutletPrintLease lease = active[0];
                        // The stored address is tried first; null or empty values are skipped.
                        List<string> candidates = [lease.Target.BrowserBaseUrl];
                        string? address = null;
                        foreach (string candidate in candidates.Where(x => !string.IsNullOrEmpty(x)))
                        {
                            if (await OutletPrintDiscovery.VerifyAsync(probe, lease, candidate, ct))
                            {
                                address = OutletBrowserAddress.Normalize(candidate);
                                break;
                            }
                        }

                        if (address == null)
                        {
                            // Broadcast discovery runs only when the stored address fails
                            // verification.
                            foreach (string candidate in await DiscoverAddresses(lease.Target.HubId, ct))
                            {
                                if (await OutletPrintDiscovery.VerifyAsync(probe, lease, candidate, ct))
                                {
                                    address = OutletBrowserAddress.Normalize(candidate);
                                    break;
                                }
                            }
                        }

                        if (address != null)
                        {
                            // A renewed token changes the key even when hub and address stay the
                            // same, which restarts the worker with the new credential.
                            string key = lease.Target.HubId + "|" + address + "|" + lease.Token;
                            if (key != activeKey)
                            {
                                await StopHubAsync();
                                BridgeSettings config = CopySettings();
                                config.ApiBaseUrl = address;
                                config.OutletId = lease.Target.OutletId;
                                config.HubPrintToken = lease.Token;
                                config.HubPrintExpiresUtc = lease.ExpiresUtc;
                                config.QueueIdentity =
                                    $"hub:{lease.Target.ClientTenantId}:{lease.Target.OutletId}:{lease.Target.HubId}";
                                // Each tenant/outlet/hub identity gets its own hashed spool folder
                                // under "outlet-queues", kept apart from the cloud worker's spool.
                                config.SpoolFolder = Path.Combine(BridgeStorage.ResolveMutableFolder(settings.SpoolFolder),
                                    "outlet-queues",
                                    Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(config.QueueIdentity))));
                                // The hub worker carries the lease token instead of the cloud
                                // password.
                                config.Password = "";
                                hubCancellation = CancellationTokenSource.CreateLinkedTokenSource(ct);
                                hubWorker = Worker(config, "Outlet");
                                hubTask = hubWorker.RunAsync(hubCancellation.Token);
                                activeKey = key;
                                log("Connected to " + lease.Target.OutletName + ". Cloud and outlet queues remain separate.");
                            }
                            else
                            {
                                lock (stateLock)
                                {
                                    // An earlier pass may have set "Outlet" to "Waiting for Hub"
                                    // while the worker kept running. This restores the worker's
                                    // own status, or "Connecting" if it has reported none yet.
                                    ReportStatus("Outlet", workerStates.GetValueOrDefault("Outlet", "Connecting"));
                                }
                            }

                            // Stores a discovered address on the lease and in the cache, so the
                            // next pass verifies it directly without broadcasting.
                            if (lease.Target.BrowserBaseUrl != address)
                            {
                                lease.Target.BrowserBaseUrl = address;
                                SaveCache(leases);
                            }
                        }
                        else
                        {
                            ReportStatus("Outlet", "Waiting for Hub");
                            // Caps the wait before the next lease fetch at 45 seconds while the
                            // hub is unreachable.
                            if (nextRefresh > DateTime.UtcNow.AddSeconds(45))
                            {
                                nextRefresh = DateTime.UtcNow.AddSeconds(45);
                            }
                            log("Registered outlet Hub is unreachable or could not prove its identity; outlet jobs remain queued.");
                        }

                        // A faulted hub worker is torn down here. Because activeKey is cleared,
                        // the next pass starts a new worker.
                        if (hubTask?.IsFaulted ?? false)
                        {
                            log("Outlet connection stopped; retrying.");
                            await StopHubAsync();
                        }
                    }

                    // On cancellation this throws OperationCanceledException, which the filtered
                    // catch below swallows.
                    await Task.Delay(TimeSpan.FromSeconds(15), ct);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
        }
        finally
        {
            // Shutdown order: cancel the cloud worker, stop the hub worker, then await the cloud
            // task. A cloud fault other than cancellation propagates from here.
            await cloudCancellation.CancelAsync();
            await StopHubAsync();
            try
            {
                await cloudTask;
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Signs in only when no Authorization header is set. A 401 or 403 login, or an unsuccessful
    /// result, returns an empty list. It then publishes browser targets through the outlets
    /// callback; a failed targets request is ignored. Finally it requests the leases.
    /// </summary>
    internal async Task<List<OutletPrintLease>> FetchLeases(CancellationToken ct)
    {
        if (cloud.DefaultRequestHeaders.Authorization == null)
        {
            using HttpResponseMessage login = await cloud.PostAsJsonAsync(
                settings.ApiBaseUrl.TrimEnd('/') + "/api/auth/login",
                new LoginRequestDto { UserName = settings.UserName, Password = settings.Password }, ct);
            if (login.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                return new List<OutletPrintLease>();
            }
            // Other failing login statuses throw HttpRequestException, which RunAsync's catch
            // treats as a temporary outage.
            login.EnsureSuccessStatusCode();
            LoginResultDto? result = await login.Content.ReadFromJsonAsync<LoginResultDto>(ct);
            if (result?.IsSuccess != true || string.IsNullOrEmpty(result.SessionToken))
            {
                log("Cloud sign-in requires attention before renewing outlet access.");
                return new List<OutletPrintLease>();
            }
            cloud.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.SessionToken);
        }

        using (HttpResponseMessage targets = await cloud.GetAsync(
            settings.ApiBaseUrl.TrimEnd('/') + "/api/outlet-hubs/browser-targets", ct))
        {
            if (targets.IsSuccessStatusCode)
            {
                outlets(await targets.Content.ReadFromJsonAsync<List<OutletBrowserTargetDto>>(ct)
                    ?? new List<OutletBrowserTargetDto>());
            }
        }

        using HttpResponseMessage response = await cloud.PostAsJsonAsync(
            settings.ApiBaseUrl.TrimEnd('/') + "/api/outlet-hubs/print-leases",
            new OutletPrintLeaseRequest(settings.OutletId, settings.BridgeName), ct);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Clearing the header makes the next refresh, about a minute later, sign in again.
            cloud.DefaultRequestHeaders.Authorization = null;
            throw new InvalidOperationException("Cloud session expired; renewing access.");
        }
        if (response.StatusCode == HttpStatusCode.Forbidden)
        {
            // Forbidden yields no leases, so RunAsync replaces its list with an empty one.
            return new List<OutletPrintLease>();
        }
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            throw new InvalidOperationException(
                "Update the Cloud API and Outlet Hub to enable automatic Print Bridge connections.");
        }
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<List<OutletPrintLease>>(ct) ?? new List<OutletPrintLease>();
    }

    private List<OutletPrintLease> ReadCache() => PrintBridgeConnectionCache.Load(CachePath);

    /// <summary>
    /// Save failures are logged and not thrown, so the leases stay usable in memory.
    /// </summary>
    private void SaveCache(List<OutletPrintLease> leases)
    {
        try
        {
            PrintBridgeConnectionCache.Save(CachePath, leases);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or PlatformNotSupportedException)
        {
            log("Outlet access is active in memory but could not be saved for restart: " + ex.Message);
        }
    }

    /// <summary>
    /// One 2 second window, linked to the caller's token, covers both sending and receiving.
    /// </summary>
    private static async Task<List<string>> DiscoverAddresses(string hubId, CancellationToken ct)
    {
        List<string> results = new List<string>();
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeout.CancelAfter(TimeSpan.FromSeconds(2));
        try
        {
            using UdpClient udp = new UdpClient(AddressFamily.InterNetwork) { EnableBroadcast = true };
            byte[] data = Encoding.UTF8.GetBytes("GALDANO_DISCOVER_V1");
            // The targets are the limited broadcast address plus the directed broadcast address of
            // each active Ethernet or Wi-Fi IPv4 subnet.
            HashSet<IPAddress> targets = new HashSet<IPAddress> { IPAddress.Broadcast };
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces().Where(x =>
                x.OperationalStatus == OperationalStatus.Up
                && x.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211))
            {
                foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses.Where(x =>
                    x.Address.AddressFamily == AddressFamily.InterNetwork && x.IPv4Mask != null))
                {
                    byte[] address = unicast.Address.GetAddressBytes();
                    byte[] mask = unicast.IPv4Mask.GetAddressBytes();
                    targets.Add(new IPAddress(address.Select((value, index) => (byte)(value | ~mask[index])).ToArray()));
                }
            }

            foreach (IPAddress target in targets)
            {
                try
                {
                    // A send that fails for one target is skipped so the remaining targets still
                    // get the request.
                    await udp.SendAsync(data, new IPEndPoint(target, 43820), timeout.Token);
                }
                catch (SocketException)
                {
                }
            }

            // Collects at most 16 accepted replies. The timeout surfaces as
            // OperationCanceledException, is caught below, and whatever was gathered is returned.
            while (!timeout.IsCancellationRequested && results.Count < 16)
            {
                UdpReceiveResult received = await udp.ReceiveAsync(timeout.Token);
                OutletHubDiscoveryDto? hub = JsonSerializer.Deserialize<OutletHubDiscoveryDto>(received.Buffer,
                    new JsonSerializerOptions(JsonSerializerDefaults.Web));
                // Accepts only replies for this hub id that report the Primary role, are paired
                // and are ready. A reply that is not valid JSON throws JsonException and ends
                // receiving for this round.
                if (hub?.HubId == hubId && hub.HubRole == "Primary" && hub.IsPaired && hub.IsOperationalDataReady)
                {
                    string? address = OutletBrowserAddress.Normalize(hub.LocalApiBaseUrl);
                    if (address != null)
                    {
                        results.Add(address);
                    }
                }
            }
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException or JsonException
            or NetworkInformationException)
        {
        }
        // Several replies from the same hub collapse into one address.
        return results.Distinct().ToList();
    }

    /// <summary>
    /// Releases only the HTTP clients; the workers are owned and disposed by RunAsync.
    /// </summary>
    public void Dispose()
    {
        cloud.Dispose();
        probe.Dispose();
    }
}
