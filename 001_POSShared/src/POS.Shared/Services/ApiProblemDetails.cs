/*
 * Problem-details body that EnsureSuccessOrThrowFriendlyAsync reads from error responses, with
 * field errors keyed by JSON path.
 */
namespace POS.Shared.Services;

internal sealed class ApiProblemDetails
{
    public string? Title { get; set; }

    public string? Detail { get; set; }

    public int? Status { get; set; }

    public Dictionary<string, string[]>? Errors { get; set; }
}
