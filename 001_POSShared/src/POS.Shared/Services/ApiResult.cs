/*
 * Result wrapper that screens check instead of catching exceptions. Success carries Data,
 * Unavailable marks an API that was unreachable or timed out, and Failure leaves both flags false.
 * Both error factories put ErrorTitle in front of ErrorMessage unless the title is blank or
 * repeats the message.
 */
namespace POS.Shared.Services;

public sealed class ApiResult<T>
{
    public bool IsSuccess { get; init; }

    public bool IsUnavailable { get; init; }

    public string? ErrorTitle { get; init; }

    public string? ErrorMessage { get; init; }

    public T? Data { get; init; }

    public static ApiResult<T> Success(T data) => new()
    {
        IsSuccess = true,
        Data = data
    };

    public static ApiResult<T> Unavailable(string message, string? title = null) => new()
    {
        IsUnavailable = true,
        ErrorTitle = title,
        ErrorMessage = FormatMessage(title, message)
    };

    public static ApiResult<T> Failure(string message, string? title = null) => new()
    {
        ErrorTitle = title,
        ErrorMessage = FormatMessage(title, message)
    };

    private static string FormatMessage(string? title, string message)
    {
        // Example: title "Cannot load categories" and message "Timeout" give "Cannot load
        // categories: Timeout". A null title, or a title equal to the message ignoring case,
        // leaves the message alone.
        return !string.IsNullOrWhiteSpace(title) && !string.Equals(title, message, StringComparison.OrdinalIgnoreCase)
            ? $"{title}: {message}"
            : message;
    }
}
