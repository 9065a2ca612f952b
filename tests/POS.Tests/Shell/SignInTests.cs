using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using POS.Shared.Dtos;
using POS.Shared.Services;
using POS.Web.Services;

namespace POS.Tests.Shell;

public sealed class SignInTests(StandInServer standIn) : IClassFixture<StandInServer>
{
    [Fact]
    public async Task Seed_user_signs_in_and_gets_role_and_permission_claims()
    {
        using var services = standIn.CreateServices();
        var auth = await standIn.SignedInAsync(services);

        var user = await auth.GetCurrentUserAsync();
        Assert.Equal("owner", user.UserName);
        Assert.True(auth.SessionStatus.IsAuthenticated);

        var state = await new PosAuthenticationStateProvider(auth).GetAuthenticationStateAsync();
        Assert.True(state.User.IsInRole("OWNER"));
        // The owner carries a wildcard permission claim.
        Assert.Contains(state.User.Claims, claim => claim.Type == "permission" && claim.Value == "*");

        // The token was kept in session storage: a new circuit (a page reload) restores the same user.
        var reloaded = new ClientAuthService(services.GetRequiredService<AuthApiClient>(),
            services.GetRequiredService<Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage.ProtectedSessionStorage>());
        Assert.Equal("owner", (await reloaded.GetCurrentUserAsync()).UserName);

        await auth.LogoutAsync();
        // After logout the stored token reads back as an empty string, and a new state provider
        // sees an unauthenticated user.
        Assert.Equal(string.Empty, await auth.GetSessionTokenAsync());
        Assert.False((await new PosAuthenticationStateProvider(auth).GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);
    }

    [Fact]
    public async Task Wrong_password_is_refused_with_the_message()
    {
        using var services = standIn.CreateServices();
        var auth = services.GetRequiredService<IClientAuthService>();

        var result = await auth.LoginAsync(new LoginRequestDto { UserName = "owner", Password = "wrong" });

        Assert.False(result.IsSuccess);
        Assert.Equal("Invalid user name or password.", result.Message);
        // A refused login stores nothing.
        Assert.Equal(string.Empty, await auth.GetSessionTokenAsync());
    }
}
