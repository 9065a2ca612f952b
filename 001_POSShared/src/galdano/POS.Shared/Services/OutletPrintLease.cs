/*
 * Seals outlet print identities into tokens and opens them again, computes and checks nonce
 * proofs, decides whether an older lease may be kept, and validates cloud sync acknowledgements.
 * Issue serializes the identity to JSON and encrypts it with AES-GCM under the hex-decoded key,
 * binding a fixed label as associated data. Read reverses that with the same key and label, then
 * applies time and id rules.
 */
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using POS.Shared.Dtos;

namespace POS.Shared.Services;

public sealed class OutletPrintLease
{
    public OutletBrowserTargetDto Target { get; set; } = new();
    public string Token { get; set; } = "";
    public DateTime ExpiresUtc { get; set; }
    public string ProofKey { get; set; } = "";
    public string KeyId { get; set; } = "";

    public static string Issue(string tokenHash, OutletPrintIdentity identity)
    {
        var nonce = RandomNumberGenerator.GetBytes(12);
        var plain = JsonSerializer.SerializeToUtf8Bytes(identity);
        var cipher = new byte[plain.Length];
        var tag = new byte[16];
        // tokenHash must decode to 16, 24 or 32 bytes, the AES key sizes, or AesGcm throws.
        using var aes = new AesGcm(Convert.FromHexString(tokenHash), 16);
        aes.Encrypt(nonce, plain, cipher, tag, Encoding.UTF8.GetBytes("GaldaNo.Print.v1"));
        // Layout after the prefix: 12-byte nonce, 16-byte tag, then ciphertext; a 100-byte JSON
        // body gives 128 raw bytes before base64.
        return "ZPB1." + Convert.ToBase64String(nonce.Concat(tag).Concat(cipher).ToArray());
    }

    public static OutletPrintIdentity? Read(string tokenHash, string token, DateTime now)
    {
        if (string.IsNullOrEmpty(token) || !token.StartsWith("ZPB1.", StringComparison.Ordinal) || token.Length > 4096) return null;
        try
        {
            var raw = Convert.FromBase64String(token[5..]);
            // 28 bytes are nonce and tag, so at least one ciphertext byte is required.
            if (raw.Length < 29) return null;
            var plain = new byte[raw.Length - 28];
            using var aes = new AesGcm(Convert.FromHexString(tokenHash), 16);
            // The slices mirror Issue's layout; a wrong key, label or altered byte fails the tag
            // check with CryptographicException, which yields null.
            aes.Decrypt(raw.AsSpan()[..12], raw.AsSpan()[28..], raw.AsSpan()[12..28], plain, Encoding.UTF8.GetBytes("GaldaNo.Print.v1"));
            var value = JsonSerializer.Deserialize<OutletPrintIdentity>(plain);
            // Issue time may be up to two minutes ahead of now to allow for clock drift, and the
            // lifetime may not exceed seven days; an identity issued at 10:00 and expiring eight
            // days later is refused.
            return value is not null
                && value.ExpiresUtc > now
                && value.IssuedUtc <= now.AddMinutes(2)
                && value.ExpiresUtc > value.IssuedUtc
                && value.ExpiresUtc - value.IssuedUtc <= TimeSpan.FromDays(7)
                && value.TenantId > 0
                && value.OutletId > 0
                && value.UserId > 0
                    ? value
                    : null;
        }
        catch (Exception x) when (x is CryptographicException or FormatException or JsonException or ArgumentException)
        { return null; }
    }

    public static string Proof(string key, string nonce) => Convert.ToHexString(HMACSHA256.HashData(Convert.FromBase64String(key), Encoding.UTF8.GetBytes(nonce)));
    public static bool VerifyProof(string key, string nonce, string proof)
    {
        if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(proof)) return false;
        // A hex proof of the wrong length compares unequal, and malformed hex or base64 returns
        // false instead of throwing.
        try { return CryptographicOperations.FixedTimeEquals(Convert.FromHexString(Proof(key, nonce)), Convert.FromHexString(proof)); }
        catch (Exception x) when (x is FormatException or ArgumentException) { return false; }
    }
    /// <summary>
    /// The old lease is kept only for the same hub, tenant, outlet and key id, while it still has
    /// more than a day left and does not outlive the fresh one.
    /// </summary>
    public static bool CanRetainCredential(OutletPrintLease previous, OutletPrintLease fresh, DateTime now) =>
        previous.Target.HubId == fresh.Target.HubId && previous.Target.ClientTenantId == fresh.Target.ClientTenantId &&
        previous.Target.OutletId == fresh.Target.OutletId && previous.KeyId == fresh.KeyId &&
        previous.ExpiresUtc > now.AddDays(1) && previous.ExpiresUtc <= fresh.ExpiresUtc;
}

public sealed record OutletPrintLeaseRequest(
    int? OutletId,
    string BridgeName);

public sealed record OutletPrintIdentity(
    string HubId, int TenantId, int OutletId, int UserId,
    int? StaffUserId, string BridgeName,
    DateTime ExpiresUtc, string ProofKey)
{ public DateTime IssuedUtc { get; init; } = DateTime.UtcNow; }
public sealed record OutletPrintProofRequest(
    string Token, string Nonce);
public sealed record OutletPrintProofResponse(
    string Proof);

public sealed record OutletSyncAcknowledgement(Guid[] Completed, Guid[] Retry)
{
    public static OutletSyncAcknowledgement Validate(IReadOnlyList<OutletSyncOperationDto> sent, OutletSyncPushResultDto result)
    {
        // The version check runs first, so an older cloud throws before any pending work is marked
        // done.
        if (result.ProtocolVersion != 3) throw new InvalidOperationException("Update GaldaNo Cloud to synchronization protocol 3 before synchronizing this Hub. Pending work was retained.");
        var requested = sent.Select(item => item.OperationId).ToHashSet();
        var completed = result.AcceptedOperationIds.Concat(result.DuplicateOperationIds).ToArray();
        var rejected = result.RejectedOperations.Select(item => item.OperationId).ToArray();
        var answered = completed.Concat(rejected).Concat(result.DeferredOperationIds).ToArray();
        // Throws when sent ids repeat, when an answer names an unsent id, or when one id appears
        // in two answer lists.
        if (requested.Count != sent.Count || answered.Any(id => !requested.Contains(id)) || answered.Distinct().Count() != answered.Length)
            throw new InvalidOperationException("Cloud returned an invalid or contradictory upload acknowledgement.");
        var completedSet = completed.ToHashSet();
        // Completed operations must be a prefix in LocalSequence order; with sequences 1, 2 and 3
        // and only 1 and 3 completed, this throws.
        if (sent.OrderBy(item => item.LocalSequence).SkipWhile(item => completedSet.Contains(item.OperationId)).Any(item => completedSet.Contains(item.OperationId)))
            throw new InvalidOperationException("Cloud acknowledged operations out of order. Pending work was retained.");
        // Retry holds sent operations neither completed nor rejected, so deferred and unanswered
        // ones are both retried.
        return new OutletSyncAcknowledgement(completed, requested.Except(completed).Except(rejected).ToArray());
    }
}
