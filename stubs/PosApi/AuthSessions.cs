// Stand-in for the POS cloud API and outlet hub, not the real server: users from seed/users.json and issued session tokens.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PosApi;

public sealed record LoginRequest(string? UserName, string? Password);

public sealed record SeedUser(string UserName, string Password, JsonNode? User);

public sealed class AuthSessions(IReadOnlyList<SeedUser> users)
{
    private readonly ConcurrentDictionary<string, JsonNode?> _sessions = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, string> _changedPasswords = new(StringComparer.OrdinalIgnoreCase);

    public int UserCount => users.Count;

    public static AuthSessions Load(string usersFile)
    {
        if (!File.Exists(usersFile))
        {
            return new AuthSessions([]);
        }

        var users = JsonSerializer.Deserialize<List<SeedUser>>(File.ReadAllText(usersFile), JsonSerializerOptions.Web);
        return new AuthSessions(users ?? []);
    }

    public (string Token, JsonNode? User)? SignIn(string? userName, string? password)
    {
        var user = users.FirstOrDefault(u =>
            string.Equals(u.UserName, userName?.Trim(), StringComparison.OrdinalIgnoreCase)
            && string.Equals(_changedPasswords.GetValueOrDefault(u.UserName, u.Password), password, StringComparison.Ordinal));
        if (user is null)
        {
            return null;
        }

        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        _sessions[token] = user.User;
        return (token, user.User);
    }

    /// <summary>The seed user whose user name matches (the stand-in's users have no e-mail or mobile of their own).</summary>
    public SeedUser? Find(string? userName) =>
        users.FirstOrDefault(u => string.Equals(u.UserName, userName?.Trim(), StringComparison.OrdinalIgnoreCase));

    public void ChangePassword(string userName, string password) => _changedPasswords[userName] = password;

    public bool IsIssued(string token) => _sessions.ContainsKey(token);

    public JsonNode? UserOf(string token) => _sessions.TryGetValue(token, out var user) ? user : null;

    public void SignOut(string token) => _sessions.TryRemove(token, out _);

    /// <summary>The token of an "Authorization: Bearer X" header, or null when the request carries none.</summary>
    public static string? BearerToken(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString().Trim();
        var space = header.IndexOf(' ');
        var scheme = space < 0 ? header : header[..space];
        return scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase)
            ? (space < 0 ? string.Empty : header[(space + 1)..].Trim())
            : null;
    }
}
