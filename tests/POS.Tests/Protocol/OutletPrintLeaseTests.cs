/*
 * Unit-tests OutletPrintLease token issuing, reading and proof, the rule for keeping a lease's
 * credential, and OutletPrintDiscovery.VerifyAsync against an in-process hub. HubHash and ProofKey
 * are random once per run. Identity and Lease issue tokens for HubHash that carry ProofKey, so
 * Read with the same hash recovers the identity with its proof key. The Hub handler answers a
 * proof from the key inside the posted token, so discovery succeeds only when the lease's own
 * ProofKey matches that key.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using POS.Shared.Dtos;
using POS.Shared.Services;

namespace POS.Tests.Protocol;

/// <summary>The print lease's refusals and the hub discovery proof (issue, read and proof on the good path run in PrintBridgeEndToEndTests).</summary>
public sealed class OutletPrintLeaseTests
{
    private static readonly string HubHash = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    private static readonly string ProofKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The identity is for hub "hub-1", tenant 1, outlet 2 and bridge "counter". userId can be
    /// overridden to test an incomplete identity.
    /// </summary>
    private static OutletPrintIdentity Identity(DateTime expires, int userId = 3) =>
        new("hub-1", 1, 2, userId, null, "counter", expires, ProofKey) { IssuedUtc = DateTime.UtcNow };

    /// <summary>
    /// The token always embeds ProofKey while the lease's own ProofKey is a parameter, which lets a
    /// test make the two disagree.
    /// </summary>
    private static OutletPrintLease Lease(DateTime expires, string proofKey) => new()
    {
        Token = OutletPrintLease.Issue(HubHash, Identity(expires)), ExpiresUtc = expires, ProofKey = proofKey, KeyId = "k1",
        Target = new OutletBrowserTargetDto { ClientTenantId = 1, OutletId = 2, HubId = "hub-1" }
    };

    [Fact]
    public void Read_refuses_expired_foreign_malformed_overlong_and_incomplete_tokens()
    {
        var now = DateTime.UtcNow;
        var token = OutletPrintLease.Issue(HubHash, Identity(now.AddDays(1)));
        // If Read returns null the pattern yields the default tuple and the assertion fails.
        Assert.Equal(("hub-1", 2, "counter"), OutletPrintLease.Read(HubHash, token, now) is { } read ? (read.HubId, read.OutletId, read.BridgeName) : default);

        // Two days on, the token's one-day expiry has passed.
        Assert.Null(OutletPrintLease.Read(HubHash, token, now.AddDays(2)));
        Assert.Null(OutletPrintLease.Read(Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), token, now));
        // Replacing the first five characters with a different prefix makes the token unreadable.
        Assert.Null(OutletPrintLease.Read(HubHash, "ZPB2." + token[5..], now));
        Assert.Null(OutletPrintLease.Read(HubHash, "ZPB1.not-base64!", now));
        // A token expiring eight days ahead is refused even though it has not expired.
        Assert.Null(OutletPrintLease.Read(HubHash, OutletPrintLease.Issue(HubHash, Identity(now.AddDays(8))), now));
        // A user id of 0 makes the identity incomplete.
        Assert.Null(OutletPrintLease.Read(HubHash, OutletPrintLease.Issue(HubHash, Identity(now.AddDays(1), userId: 0)), now));
    }

    [Fact]
    public void Proof_verifies_only_for_the_same_key_and_nonce()
    {
        var proof = OutletPrintLease.Proof(ProofKey, "n1");

        Assert.True(OutletPrintLease.VerifyProof(ProofKey, "n1", proof));
        Assert.False(OutletPrintLease.VerifyProof(ProofKey, "n2", proof));
        // A proof that is not the computed value fails.
        Assert.False(OutletPrintLease.VerifyProof(ProofKey, "n1", "zz"));
        // An empty key never verifies a proof made with the real key.
        Assert.False(OutletPrintLease.VerifyProof("", "n1", proof));
    }

    [Fact]
    public void Credential_is_kept_only_for_the_same_target_and_key_with_a_day_left()
    {
        var now = DateTime.UtcNow;
        var previous = Lease(now.AddDays(3), ProofKey);

        // The previous lease has three days left and the same target and key, so its credential is
        // kept.
        Assert.True(OutletPrintLease.CanRetainCredential(previous, Lease(now.AddDays(6), ProofKey), now));
        // Only 20 hours are left, less than a day, so the credential is not kept.
        Assert.False(OutletPrintLease.CanRetainCredential(Lease(now.AddHours(20), ProofKey), Lease(now.AddDays(6), ProofKey), now));
        var moved = Lease(now.AddDays(6), ProofKey);
        // A different outlet means a different target, so the credential is not kept.
        moved.Target.OutletId = 9;
        Assert.False(OutletPrintLease.CanRetainCredential(previous, moved, now));
    }

    /// <summary>An outlet hub that answers the print proof for leases of <see cref="HubHash"/>; any other address is unreachable.</summary>
    private sealed class Hub : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Any host but hub.local fails the way an unreachable network would.
            if (request.RequestUri!.Host != "hub.local")
            {
                throw new HttpRequestException("No route to host.");
            }

            // The proof endpoint sits under the base path "/pos".
            Assert.Equal("/pos/api/outlet-hub/print-proof", request.RequestUri.AbsolutePath);
            var body = await request.Content!.ReadFromJsonAsync<OutletPrintProofRequest>(cancellationToken);
            // A readable token gets a 200 with a proof from the key inside it; anything else gets
            // a 401.
            return OutletPrintLease.Read(HubHash, body!.Token, DateTime.UtcNow) is { } identity
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(new OutletPrintProofResponse(OutletPrintLease.Proof(identity.ProofKey, body.Nonce))) }
                : new HttpResponseMessage(HttpStatusCode.Unauthorized);
        }
    }

    [Fact]
    public async Task Discovery_trusts_only_a_hub_that_proves_the_lease_key()
    {
        using var client = new HttpClient(new Hub());
        var lease = Lease(DateTime.UtcNow.AddDays(2), ProofKey);

        Assert.True(await OutletPrintDiscovery.VerifyAsync(client, lease, "http://hub.local/pos", CancellationToken.None));
        // The lease's key differs from the key in its token, so the hub's proof does not verify.
        Assert.False(await OutletPrintDiscovery.VerifyAsync(client, Lease(DateTime.UtcNow.AddDays(2), Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))), "http://hub.local/pos", CancellationToken.None));
        // The malformed token is answered with a 401.
        Assert.False(await OutletPrintDiscovery.VerifyAsync(client, new OutletPrintLease { Token = "ZPB1.x", ExpiresUtc = DateTime.UtcNow.AddDays(1), ProofKey = ProofKey }, "http://hub.local/pos", CancellationToken.None));
        // A lease that expired a minute ago is not trusted.
        Assert.False(await OutletPrintDiscovery.VerifyAsync(client, Lease(DateTime.UtcNow.AddMinutes(-1), ProofKey), "http://hub.local/pos", CancellationToken.None));
        // An ftp base address is refused.
        Assert.False(await OutletPrintDiscovery.VerifyAsync(client, lease, "ftp://hub.local/pos", CancellationToken.None));
        // The handler throws for other.local, and VerifyAsync reports false instead of propagating
        // the exception.
        Assert.False(await OutletPrintDiscovery.VerifyAsync(client, lease, "http://other.local/", CancellationToken.None));
    }
}
