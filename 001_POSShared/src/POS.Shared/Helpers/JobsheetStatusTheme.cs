/*
 * Maps a jobsheet status string, after trimming, to a lowercase tone token; matching is
 * case-sensitive, and null or any unlisted status yields "neutral".
 */
namespace POS.Shared.Helpers;

public static class JobsheetStatusTheme
{
    public static string Tone(string? status) => status?.Trim() switch
    {
        "Received" => "received",
        "Diagnosing" => "diagnosing",
        "Awaiting Approval" => "awaiting-approval",
        "Repairing" => "repairing",
        "Ready for Delivery" => "ready",
        "Delivered" => "delivered",
        "Cancelled" => "cancelled",
        _ => "neutral"
    };
}
