// Stand-in for the POS cloud API, not the real server: SMS password recovery with its challenge and code rules.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace PosApi;

public sealed record RecoveryRequest(string? UserName);

public sealed record RecoveryReset(Guid ChallengeId, string? Code, string? Password);

/// <summary>
/// POST api/account-recovery/request answers every user name alike (a challenge id and the same message), and
/// "sends" a six-digit code only for a known user: the stand-in sends no SMS, it keeps each message at
/// GET api/stand-in/sms-outbox. POST api/account-recovery/reset takes the challenge once, with its code, and changes
/// the user's password for later sign-ins. GET api/account-recovery/availability is a seed document.
/// </summary>
public static class AccountRecoveryRoutes
{
    private const string OutboxPath = "api/stand-in/sms-outbox";
    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);
    private static readonly ConcurrentDictionary<Guid, (string UserName, string Code, DateTime ExpiresUtc)> Challenges = new();

    public static void MapAccountRecoveryRoutes(this WebApplication app)
    {
        app.MapPost("api/account-recovery/request", (RecoveryRequest? body, AuthSessions auth, DocumentStore documents) =>
        {
            var challengeId = Guid.NewGuid();
            if (auth.Find(body?.UserName) is { } user)
            {
                var code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                Challenges[challengeId] = (user.UserName, code, DateTime.UtcNow.Add(CodeLifetime));
                documents.Post(OutboxPath, new JsonObject
                {
                    ["userName"] = user.UserName,
                    ["templateCode"] = "PASSWORD_RESET_OTP",
                    ["createdAt"] = DateTime.UtcNow.ToString("O"),
                    ["text"] = $"{code} is your GaldaNo password reset code. It expires in 10 minutes. Do not share it."
                });
            }

            return Results.Json(new { challengeId, message = "If this account has a registered mobile number, a code will be sent shortly." });
        });

        app.MapPost("api/account-recovery/reset", (RecoveryReset? body, AuthSessions auth) =>
        {
            if (body is null
                || !Challenges.TryGetValue(body.ChallengeId, out var challenge)
                || challenge.ExpiresUtc < DateTime.UtcNow
                || !string.Equals(challenge.Code, body.Code?.Trim(), StringComparison.Ordinal))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Password not changed", "The verification code is not valid or has expired.");
            }

            if (string.IsNullOrWhiteSpace(body.Password))
            {
                return Api.Problem(StatusCodes.Status400BadRequest, "Password not changed", "Enter a new password.");
            }

            Challenges.TryRemove(body.ChallengeId, out _);
            auth.ChangePassword(challenge.UserName, body.Password);
            return Results.Json(new { changed = true });
        });
    }
}
