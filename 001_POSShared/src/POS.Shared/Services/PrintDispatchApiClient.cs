/*
 * Wraps the print-job endpoints of the POS API: dispatching jobs, listing pending and recent jobs,
 * claiming a job and updating its status, recording print-bridge heartbeats and stops, and
 * reading, saving and purging by retention settings. Every method runs inside
 * ApiClientHelper.ExecuteAsync under a label and gets a fresh authorized client from the factory
 * and auth service on each call. Query strings are built by hand from optional filters. Write
 * calls pass the response to EnsureSuccessOrThrowFriendlyAsync before reading its JSON body, and
 * list reads substitute an empty list for a null body.
 */
using System.Net.Http.Json;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public class PrintDispatchApiClient(IHttpClientFactory httpClientFactory, IClientAuthService authService)
{
    /// <summary>
    /// The server's result is returned as deserialized, so a null body reaches the caller as null
    /// inside the result.
    /// </summary>
    public Task<ApiResult<PrintJobResultDto>> DispatchAsync(PrintJobRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.PostAsJsonAsync("api/print-jobs/dispatch", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintJobResultDto>(cancellationToken);
    }, "Print dispatch");

    public Task<ApiResult<List<PrintJobDto>>> GetPendingAsync(int? outletId = null, int take = 25, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // take is always sent and outletId, when given, is put in front: outletId 3 with the
        // default take gives "outletId=3&take=25", and no outlet gives "take=25".
        var query = $"take={take}";
        if (outletId.HasValue)
        {
            query = $"outletId={outletId.Value}&{query}";
        }

        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // A null body becomes an empty list, so callers can iterate the result without a null
        // check.
        return await client.GetFromJsonAsync<List<PrintJobDto>>($"api/print-jobs/pending?{query}", cancellationToken)
            ?? [];
    }, "Pending print jobs");

    /// <summary>
    /// The claim request is posted to the job's own path, and the job as returned by the server
    /// comes back.
    /// </summary>
    public Task<ApiResult<PrintJobDto>> ClaimAsync(int id, PrintJobClaimRequestDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        using var response = await client.PostAsJsonAsync($"api/print-jobs/{id}/claim", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintJobDto>(cancellationToken);
    }, "Print job claim");

    public Task<ApiResult<List<PrintJobDto>>> GetRecentAsync(int? outletId = null, string status = "", int take = 100, CancellationToken cancellationToken = default)
        => ApiClientHelper.ExecuteAsync(async () =>
        {
            // take always comes first, then the optional filters in order. For outletId 2 and
            // status " Failed " the query is "take=100&outletId=2&status=Failed". A blank or
            // whitespace status adds nothing, and a status is trimmed and escaped before it is
            // sent.
            var query = new List<string> { $"take={take}" };
            if (outletId.HasValue)
            {
                query.Add($"outletId={outletId.Value}");
            }

            if (!string.IsNullOrWhiteSpace(status))
            {
                query.Add($"status={Uri.EscapeDataString(status.Trim())}");
            }

            var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
            return await client.GetFromJsonAsync<List<PrintJobDto>>($"api/print-jobs?{string.Join('&', query)}", cancellationToken)
                ?? [];
        }, "Print jobs");

    public Task<ApiResult<PrintJobDto>> UpdateStatusAsync(int id, PrintJobStatusUpdateDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Same shape as the claim call: the update body goes to the job's status path and the
        // updated job is returned.
        using var response = await client.PostAsJsonAsync($"api/print-jobs/{id}/status", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintJobDto>(cancellationToken);
    }, "Print job status");

    public Task<ApiResult<List<PrintBridgeStatusDto>>> GetBridgeStatusesAsync(int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // Without an outlet no query string is appended at all, so the request goes to the bare
        // bridges path.
        var query = outletId.HasValue ? $"?outletId={outletId.Value}" : string.Empty;
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        return await client.GetFromJsonAsync<List<PrintBridgeStatusDto>>($"api/print-jobs/bridges{query}", cancellationToken)
            ?? [];
    }, "Print bridge status");

    public Task<ApiResult<PrintBridgeStatusDto>> SaveBridgeHeartbeatAsync(PrintBridgeHeartbeatDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // The heartbeat is posted as JSON, and the bridge status the server sends back is
        // returned.
        using var response = await client.PostAsJsonAsync("api/print-jobs/bridges/heartbeat", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintBridgeStatusDto>(cancellationToken);
    }, "Print bridge heartbeat");

    public Task<ApiResult<PrintBridgeStatusDto>> StopBridgeAsync(string bridgeName, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // The bridge name is escaped because it sits inside the path, so "Front Desk" becomes
        // "Front%20Desk". The POST carries no body.
        using var response = await client.PostAsync($"api/print-jobs/bridges/{Uri.EscapeDataString(bridgeName)}/stop", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintBridgeStatusDto>(cancellationToken);
    }, "Print bridge stop");

    public Task<ApiResult<PrintJobRetentionSettingsDto>> GetRetentionSettingsAsync(int? outletId = null, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var query = outletId.HasValue ? $"?outletId={outletId.Value}" : string.Empty;
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Unlike the list reads there is no fallback here, so a null body is returned as null.
        return await client.GetFromJsonAsync<PrintJobRetentionSettingsDto>($"api/print-jobs/retention-settings{query}", cancellationToken);
    }, "Print retention settings");

    public Task<ApiResult<PrintJobRetentionSettingsDto>> SaveRetentionSettingsAsync(PrintJobRetentionSettingsDto request, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Settings are posted whole, and the server's stored copy is read back from the response.
        using var response = await client.PostAsJsonAsync("api/print-jobs/retention-settings", request, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintJobRetentionSettingsDto>(cancellationToken);
    }, "Print retention settings");

    public Task<ApiResult<PrintJobPurgeResultDto>> PurgeAsync(int? outletId = null, int printedRetentionHours = 24, int failedRetentionDays = 7, int maxRows = 5000, CancellationToken cancellationToken = default) => ApiClientHelper.ExecuteAsync(async () =>
    {
        // All three limits are always sent, with the defaults of 24 hours, 7 days and 5000 rows
        // when not given. outletId goes last, so outletId 4 with the defaults gives
        // "printedRetentionHours=24&failedRetentionDays=7&maxRows=5000&outletId=4".
        var query = new List<string>
        {
            $"printedRetentionHours={printedRetentionHours}",
            $"failedRetentionDays={failedRetentionDays}",
            $"maxRows={maxRows}"
        };
        if (outletId.HasValue)
        {
            query.Add($"outletId={outletId.Value}");
        }

        var client = await ApiClientHelper.CreateAuthorizedClientAsync(httpClientFactory, authService);
        // Every purge parameter travels in the query string, so the POST has no body.
        using var response = await client.PostAsync($"api/print-jobs/purge?{string.Join('&', query)}", null, cancellationToken);
        await ApiClientHelper.EnsureSuccessOrThrowFriendlyAsync(response);
        return await response.Content.ReadFromJsonAsync<PrintJobPurgeResultDto>(cancellationToken);
    }, "Print queue cleanup");
}
