/*
 * Configures and runs the web host: server-interactive Razor components with MudBlazor, and the
 * shared POS services aimed at the configured API. Sign-in is session based: ClientAuthService
 * holds the token and PosAuthenticationStateProvider turns it into claims. Razor routes are also
 * mapped from the assembly that defines IClientAuthService.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;
using POS.Shared.Services;
using POS.Web.Components;
using POS.Web.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();
// When PosApi:BaseUrl is missing, a built-in default address is used, so startup does not fail.
builder.Services.AddPosShared(new Uri(builder.Configuration["PosApi:BaseUrl"] ?? "http://127.0.0.1:5157/"));
builder.Services.AddScoped<IClientAuthService, ClientAuthService>();
builder.Services.AddScoped<AuthenticationStateProvider, PosAuthenticationStateProvider>();
builder.Services.AddSingleton<IAppShellProfile, WebAppShellProfile>();
// The session lives in the browser and is checked inside the interactive circuit, so page requests pass here.
builder.Services.AddSingleton<IAuthorizationMiddlewareResultHandler, CircuitAuthorizationResultHandler>();

var app = builder.Build();

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error", createScopeForErrors: true);
}

app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(IClientAuthService).Assembly);

app.Run();
