using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;

namespace POS.Web.Services;

/// <summary>
/// Page requests carry no credentials: the session token is in the browser's session storage and the
/// router's AuthorizeRouteView checks it inside the interactive circuit. So the page request itself passes.
/// </summary>
public sealed class CircuitAuthorizationResultHandler : IAuthorizationMiddlewareResultHandler
{
    public Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy, PolicyAuthorizationResult authorizeResult)
        => next(context);
}
