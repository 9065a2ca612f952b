/*
 * Renders the main POS layout for a signed-in owner and checks the user's name and the navigation
 * links. The context is assembled by hand rather than through ShellContext. It gets the web shell
 * profile plus an IClientAuthService that is signed in on a separate provider and registered as a
 * singleton, so the layout reads that user.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Components.Layout;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests.Shell;

public sealed class PosMainLayoutTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Shows_the_signed_in_user_and_a_link_per_page()
    {
        await using var context = standIn.CreateBunitContext();
        context.Services.AddSingleton<IAppShellProfile, WebAppShellProfile>();
        using var auth = standIn.CreateServices();
        var signedIn = await standIn.SignedInAsync(auth);
        context.Services.AddSingleton(signedIn);

        var layout = context.Render<PosMainLayout>(parameters => parameters
            .Add(p => p.Body, (RenderFragment)(builder => builder.AddContent(0, "page body"))));

        layout.WaitForAssertion(() => Assert.Contains("Outlet Owner", layout.Markup));
        Assert.Contains("page body", layout.Markup);
        // The links follow the workspace's modules, which load after the user.
        layout.WaitForAssertion(() =>
        {
            foreach (var href in new[] { "/dashboard", "/integrations/sms", "/notifications/sms/usage" })
            {
                // Find throws when no element matches, so the retry continues until all three
                // links exist.
                Assert.NotNull(layout.Find($"a[href='{href}']"));
            }
        });
    }
}
