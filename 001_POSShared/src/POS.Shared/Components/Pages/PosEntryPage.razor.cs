/*
 * Serves as the signed-in landing route for the point-of-sale area. It shows a small loading card,
 * then redirects to the POS screen that suits the current user and business. OnInitializedAsync
 * fetches the workspace experience and the current user, then checks whether that user may open
 * POS. It then picks a destination from the business profile code, the host app code and the
 * experience's capability flags. BuildRenderTree only draws the placeholder card, which stays on
 * screen while those awaits are pending. Both navigation calls replace the current history entry,
 * so the page does not stay in the back stack.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using POS.Shared.Components.Layout;
using POS.Shared.Services;
using MudBlazor;

namespace POS.Shared.Components.Pages;

[Authorize]
[Layout(typeof(PosMainLayout))]
[Route("/pos")]
public class PosEntryPage : ComponentBase
{
    /// <summary>
    /// The header, title and hint fragments are raw HTML passed to AddMarkupContent, which does not
    /// encode them, so they must stay well-formed markup.
    /// </summary>
    private const string EntryShellHeaderMarkup =
        "<div class=\"pos-entry-orbit\"><span></span><span></span><span></span></div>\n    <img src=\"branding/galdano-icon.svg\" alt=\"GaldaNo\">\n    ";

    private const string EntryShellTitleMarkup = "<strong>Preparing your counter</strong>\n    ";

    private const string EntryShellHintMarkup = "<small>Loading the right POS experience for this business…</small>\n    ";

    /// <summary>
    /// This is written as a plain style element after the card on every render, so its rules are
    /// global rather than component-scoped and apply only through the pos-entry-shell class.
    /// </summary>
    private const string EntryShellStyles = """
        <style>
            .pos-entry-shell { width:min(420px,calc(100% - 32px)); margin:12vh auto; padding:42px; text-align:center; border:1px solid rgba(24,143,125,.16); border-radius:28px; background:radial-gradient(circle at 50% 0,rgba(24,161,160,.14),transparent 42%),#fff; box-shadow:0 28px 70px rgba(15,118,110,.14); }
            .pos-entry-shell img { width:64px; height:64px; }
            .pos-entry-shell strong,.pos-entry-shell small { display:block; }
            .pos-entry-shell strong { margin-top:18px; color:#111827; font-size:22px; }
            .pos-entry-shell small { margin:7px 0 22px; color:#64748b; }
        </style>
        """;

    [Inject]
    private IAppShellProfile AppShellProfile { get; set; } = default!;

    [Inject]
    private IClientAuthService AuthService { get; set; } = default!;

    [Inject]
    private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private WorkspaceApiClient WorkspaceApiClient { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor's diffing matches render frames by these sequence literals, so keep each one
        // constant and unique when frames are added or reordered.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pos-entry-shell");
        builder.AddMarkupContent(2, EntryShellHeaderMarkup);
        builder.AddMarkupContent(3, EntryShellTitleMarkup);
        builder.AddMarkupContent(4, EntryShellHintMarkup);
        builder.OpenComponent<MudProgressLinear>(5);
        // The bar is indeterminate because the page has no progress figure to report while the
        // redirect is being resolved.
        builder.AddComponentParameter(6, "Indeterminate", true);
        builder.AddComponentParameter(7, "Color", Color.Primary);
        builder.AddComponentParameter(8, "Rounded", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n\n");
        builder.AddMarkupContent(10, EntryShellStyles);
    }

    protected override async Task OnInitializedAsync()
    {
        // Both calls are awaited before the permission check, so a user who will be denied still
        // waits for the workspace request first.
        var experienceResult = await WorkspaceApiClient.GetExperienceAsync();
        var currentUser = await AuthService.GetCurrentUserAsync();
        // Any one of these grants access: the SuperAdmin user type, the OWNER role, the wildcard
        // permission, or pos.open. All of them are compared case-insensitively, and a null user is
        // denied.
        var canOpenPos = currentUser is not null &&
            (currentUser.UserType.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) ||
             currentUser.RoleCode.Equals("OWNER", StringComparison.OrdinalIgnoreCase) ||
             currentUser.PermissionCodes.Contains("*", StringComparer.OrdinalIgnoreCase) ||
             currentUser.PermissionCodes.Contains("pos.open", StringComparer.OrdinalIgnoreCase));
        // When the response carries no data, the routing below reads the property values of a
        // freshly constructed DTO instead of failing on null.
        var experience = experienceResult.Data ?? new POS.Shared.Dtos.WorkspaceExperienceDto();

        if (!canOpenPos)
        {
            Navigation.NavigateTo("/dashboard", forceLoad: false, replace: true);
            return;
        }
        var isTabletPosApp = string.Equals(AppShellProfile.AppCode, "TABLET_POS", StringComparison.OrdinalIgnoreCase);
        // For example, GST_BILLING goes to /gst-billing whatever the other flags are. A TABLET_POS
        // app without retail rights goes to /mobile-pos-unavailable. On other apps, Food
        // preference with CanUseFoodPos goes to /billing, and Food without CanUseFoodPos but with
        // retail rights goes to /retail-pos. With neither right, the user goes to /dashboard.
        var destination = string.Equals(experience.BusinessProfileCode, "GST_BILLING", StringComparison.OrdinalIgnoreCase)
            ? "/gst-billing"
            : isTabletPosApp
                ? experience.CanUseRetailPos
                    ? "/retail-pos"
                    : "/mobile-pos-unavailable"
                : string.Equals(experience.PreferredPosExperience, "Food", StringComparison.OrdinalIgnoreCase) && experience.CanUseFoodPos
                    ? "/billing"
                    : experience.CanUseRetailPos
                        ? "/retail-pos"
                        : "/dashboard";
        // With replace set to true, pressing back from the destination skips this loading page
        // instead of re-running the redirect.
        Navigation.NavigateTo(destination, forceLoad: false, replace: true);
    }
}
