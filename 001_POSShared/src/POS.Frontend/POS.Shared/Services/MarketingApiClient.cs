/*
 * Holds the form fields for a demo or contact request and the success flag and message returned
 * for it; no sending logic lives here.
 */
namespace POS.Shared.Services;

public sealed class DemoContactRequest
{
    public string BusinessName { get; set; } = string.Empty;
    public string OwnerName { get; set; } = string.Empty;
    public string BusinessType { get; set; } = string.Empty;
    /// <summary>
    /// This is the only field with a non-empty default.
    /// </summary>
    public string Country { get; set; } = "India (+91)";
    public string MobileNumber { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Website { get; set; } = string.Empty;
}

public sealed record DemoContactResult(bool Succeeded, string Message);
