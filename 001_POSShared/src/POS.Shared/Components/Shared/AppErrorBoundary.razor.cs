/*
 * Code-behind for an error boundary component that reduces a caught exception to a short summary.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace POS.Shared.Components.Shared;

public partial class AppErrorBoundary
{
    private static string BuildSummary(Exception ex)
    {
        var message = ex.GetBaseException().Message?.Trim();
        if (string.IsNullOrWhiteSpace(message))
            return "Reload the workspace and try again.";

        // A 200-character message becomes its first 180 characters plus "...", 183 in all.
        return message.Length <= 180 ? message : message[..180] + "...";
    }
}
