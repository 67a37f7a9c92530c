/*
 * Adds three security response headers (nosniff content typing, same-origin framing, no referrer)
 * to each request, then passes the request on.
 */
using Microsoft.AspNetCore.Http;

namespace Api.Infrastructure.Security.Features.Core;

public sealed class HttpHeadersMiddleware(RequestDelegate next)
{
    public Task Invoke(HttpContext context)
    {
        // The header is checked before it is added because Add throws on an existing key. A value
        // set earlier in the pipeline therefore wins.
        if (!context.Response.Headers
            .ContainsKey("X-Content-Type-Options"))
        {
            context.Response.Headers.Add("X-Content-Type-Options",
                "nosniff");
        }

        if (!context.Response.Headers
            .ContainsKey("X-Frame-Options"))
        {
            context.Response.Headers.Add("X-Frame-Options",
                "SAMEORIGIN");
        }

        const string policy = "no-referrer";

        if (!context.Response.Headers
            .ContainsKey("Referrer-Policy"))
        {
            context.Response.Headers.Add("Referrer-Policy", policy);
        }

        // The headers are set before the next delegate runs, so later components can still replace
        // them.
        return next.Invoke(context);
    }
}
