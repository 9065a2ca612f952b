/*
 * Plays the browser's JavaScript runtime for the library's clients. Plain storage calls go to a
 * MemoryStorageJsRuntime, and importing the billing recovery module returns a Module that reads,
 * saves and removes JSON text in the Saved dictionary. Every import shares that one dictionary, so
 * a request saved through one client is read by another, and a test can inspect Saved directly.
 */
using System.Text.Json;
using Microsoft.JSInterop;

namespace POS.Tests.Services;

/// <summary>The browser for the library's clients: session storage as in <see cref="MemoryStorageJsRuntime"/>,
/// and the module ./_content/POS.Shared/billing-recovery.js keeping what save, read and remove get, as JSON like the browser.</summary>
public sealed class RecoveryJsRuntime : IJSRuntime
{
    private readonly MemoryStorageJsRuntime _storage = new();

    public Dictionary<string, string> Saved { get; } = new();

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        if (identifier != "import")
        {
            return _storage.InvokeAsync<TValue>(identifier, cancellationToken, args);
        }

        // Any other module path fails the test.
        Assert.Equal("./_content/POS.Shared/billing-recovery.js", args![0]);
        return ValueTask.FromResult((TValue)(object)new Module(Saved));
    }

    private sealed class Module(Dictionary<string, string> saved) : IJSObjectReference
    {
        /// <summary>
        /// Web defaults write camel-case names and read without regard to case, so the stored id is
        /// the lower-case "id" that remove looks up.
        /// </summary>
        private static readonly JsonSerializerOptions Browser = new(JsonSerializerDefaults.Web);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => InvokeAsync<TValue>(identifier, CancellationToken.None, args);

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
        {
            var key = (string)args![0]!;
            object? result = null;
            switch (identifier)
            {
                case "read":
                    // A missing key reads as null, which the caller receives as its type's
                    // default.
                    result = saved.TryGetValue(key, out var text) ? JsonSerializer.Deserialize<TValue>(text, Browser) : null;
                    break;
                case "save":
                    // Save replaces whatever was stored under the key.
                    saved[key] = JsonSerializer.Serialize(args[1], Browser);
                    break;
                case "remove":
                    // Like the module: with an id, only the request of that id is removed.
                    if (args.Length < 2 || !saved.TryGetValue(key, out var current)
                        || JsonDocument.Parse(current).RootElement.GetProperty("id").GetGuid() == (Guid)args[1]!)
                    {
                        saved.Remove(key);
                    }
                    break;
                default:
                    // An unknown function name throws, so a client that calls anything but read,
                    // save or remove fails.
                    throw new JSException($"billing-recovery.js has no function {identifier}.");
            }

            return ValueTask.FromResult((TValue)result!);
        }

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
