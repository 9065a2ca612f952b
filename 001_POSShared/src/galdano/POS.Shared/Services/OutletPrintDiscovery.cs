/*
 * Checks that an address really serves the outlet hub holding a print lease. It normalizes the
 * address and skips expired leases, then posts the lease token with a fresh nonce to the hub's
 * print-proof endpoint. It returns true only when the HMAC answer matches the lease's proof key.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Security.Cryptography;

namespace POS.Shared.Services;

public static class OutletPrintDiscovery
{
    public static async Task<bool> VerifyAsync(HttpClient client, OutletPrintLease lease, string address, CancellationToken ct)
    {
        var normalized = OutletBrowserAddress.Normalize(address);
        if (normalized is null || lease.ExpiresUtc <= DateTime.UtcNow) return false;
        // 32 random bytes give a 64-character hex nonce, so an answer to an earlier challenge
        // cannot match this one.
        var nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        try
        {
            using var response = await client.PostAsJsonAsync(normalized + "api/outlet-hub/print-proof", new OutletPrintProofRequest(lease.Token, nonce), ct);
            if (!response.IsSuccessStatusCode) return false;
            var answer = await response.Content.ReadFromJsonAsync<OutletPrintProofResponse>(ct);
            return answer is not null && OutletPrintLease.VerifyProof(lease.ProofKey, nonce, answer.Proof);
        }
        catch (Exception x) when (x is HttpRequestException or JsonException or TaskCanceledException) { return false; }
    }
}
