// Stand-in for the POS cloud API and outlet hub, not the real server.
// Plain and in memory: sign-in from seed/users.json, a generic JSON document store for api/... paths
// (seeded from seed/api/**.json) and the print-job queue with its claim rules.
using PosApi;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
{
    // No --urls and no ASPNETCORE_URLS: the port the POS code calls the development POS API.
    builder.WebHost.UseUrls("http://127.0.0.1:5157");
}

var seedDirectory = Environment.GetEnvironmentVariable("POSAPI_SEED_DIR") is { Length: > 0 } overridden
    ? overridden
    : Path.Combine(AppContext.BaseDirectory, "seed");

var sessions = AuthSessions.Load(Path.Combine(seedDirectory, "users.json"));
var store = DocumentStore.Load(Path.Combine(seedDirectory, "api"));
builder.Services.AddSingleton(sessions);
builder.Services.AddSingleton(store);
builder.Services.AddSingleton<PrintJobQueue>();
builder.Services.AddSingleton<CustomOrderBook>();
builder.Services.AddSingleton<CustomerLinkDesk>();

var app = builder.Build();
app.Logger.LogInformation("POS API stand-in (not the real server): seed {Seed}, {Users} user(s), {Documents} document(s).",
    seedDirectory, sessions.UserCount, store.Count);

// A Bearer token the stand-in did not issue (or has forgotten) gets 401; a request without one is served.
app.Use(async (context, next) =>
{
    var token = AuthSessions.BearerToken(context.Request);
    var isLogin = context.Request.Path.Value?.Trim('/').Equals("api/auth/login", StringComparison.OrdinalIgnoreCase) == true;
    if (token is not null && !isLogin && !sessions.IsIssued(token) && !OutletHubPrintRoutes.IsLeaseToken(context.Request, token))
    {
        await Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "The session token is unknown or signed out.").ExecuteAsync(context);
        return;
    }

    await next(context);
});

app.MapGet("/", () => "POS API stand-in (not the real server). Routes live under /api.");

app.MapPost("api/auth/login", (LoginRequest? request, AuthSessions auth) =>
    auth.SignIn(request?.UserName, request?.Password) is { } session
        ? Results.Json(new { isSuccess = true, message = "Signed in.", sessionToken = session.Token, user = session.User })
        : Results.Json(new { isSuccess = false, message = "Invalid user name or password." }, statusCode: StatusCodes.Status401Unauthorized));

app.MapGet("api/auth/me", (HttpRequest request, AuthSessions auth) =>
    AuthSessions.BearerToken(request) is { } token && auth.UserOf(token) is { } user
        ? Api.Json(user)
        : Api.Problem(StatusCodes.Status401Unauthorized, "Unauthorized", "Sign in first."));

app.MapPost("api/auth/logout", (HttpRequest request, AuthSessions auth) =>
{
    if (AuthSessions.BearerToken(request) is { } token)
    {
        auth.SignOut(token);
    }

    return Results.NoContent();
});

app.MapPrintJobRoutes();
app.MapOutletHubPrintRoutes();
app.MapBillingRoutes();
app.MapShiftRoutes();
app.MapAccountRecoveryRoutes();
app.MapSmsProviderRoutes();
app.MapCustomOrderRoutes();
app.MapCustomerLinkRoutes();
app.MapFinanceRoutes();
app.MapFinanceReportRoutes();
app.MapInventoryRoutes();
app.MapCouponRoutes();
app.MapPlatformRoutes();
app.MapPaymentProviderRoutes();

// Every other api/... path: the generic document store.
app.MapMethods("api/{**path}", ["GET", "POST", "PUT", "DELETE"], async (HttpContext context, DocumentStore documents, AuthSessions auth) =>
{
    var path = TenantRoutes.Resolve(context.Request, auth, documents, DocumentStore.Normalize(context.Request.Path.Value ?? string.Empty));
    var method = context.Request.Method;
    if (HttpMethods.IsGet(method))
    {
        return documents.TryGet(path, out var document) ? Api.Json(document) : Api.NotFound($"Nothing is stored at '{path}'.");
    }

    if (HttpMethods.IsDelete(method))
    {
        return documents.Delete(path) ? Results.NoContent() : Api.NotFound($"Nothing is stored at '{path}'.");
    }

    var (valid, body) = await Api.ReadBodyAsync(context.Request);
    if (!valid)
    {
        return Api.Problem(StatusCodes.Status400BadRequest, "Bad request", "The body is not valid JSON.");
    }

    return Api.Json(HttpMethods.IsPost(method) ? documents.Post(path, body) : documents.Put(path, body));
});

app.Run();
