/*
 * Adds security response headers before the rest of the pipeline runs. It builds a
 * Content-Security-Policy from configured host lists on every request. It skips that policy for
 * any path containing "redoc" or "swagger". It then hands the request to the next middleware.
 */
using Microsoft.AspNetCore.Http;

namespace Caldato.Client.Cartable.App.Infrastructure.Security;

public sealed class SecurityHeadersMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IConfiguration _configuration;
    public SecurityHeadersMiddleware(RequestDelegate next , IConfiguration configuration)
    {
        _next = next;
        _configuration = configuration;
    }

    public Task Invoke(HttpContext context)
    {
        // Each header is added only when it is absent, so a value already present is kept, and Add
        // does not meet a duplicate key.
        if (!context.Response.Headers.ContainsKey("X-Content-Type-Options"))
            context.Response.Headers.Add("X-Content-Type-Options", "nosniff");

        if (!context.Response.Headers.ContainsKey("X-Frame-Options"))
            context.Response.Headers.Add("X-Frame-Options", "SAMEORIGIN");

        var space = " ";

        // A missing configuration section gives an empty list. The list's hosts are joined with
        // spaces, so ["a.com","b.com"] becomes "a.com b.com". Each directive keeps its fixed
        // sources even when no hosts are configured.
        var defaultAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:default").Get<string[]>()?.ToList()??new List<string>();
        string defaultConcatenatedHost = string.Join(space, defaultAllowedHosts);
        var defaultCSP = $"default-src 'self' {defaultConcatenatedHost};" +
                         $"base-uri 'self';";

        var imgAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:img").Get<string[]>()?.ToList()??new List<string>();
        string imgConcatenatedHost = string.Join(space, imgAllowedHosts);

        var styleAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:style").Get<string[]>()?.ToList()??new List<string>();
        string styleConcatenatedHost = string.Join(space, styleAllowedHosts);

        var fontAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:font").Get<string[]>()?.ToList()??new List<string>();
        string fontConcatenatedHost = string.Join(space, fontAllowedHosts);

        var scriptAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:script").Get<string[]>()?.ToList()??new List<string>();
        string scriptConcatenatedHost = string.Join(space, scriptAllowedHosts);

        var workerAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:worker").Get<string[]>()?.ToList()??new List<string>();
        string workerConcatenatedHost = string.Join(space, workerAllowedHosts);

        var ancestorAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:frame-ancestors").Get<string[]>()?.ToList()??new List<string>();
        string ancestorConcatenatedHost = string.Join(space, ancestorAllowedHosts);

        var connectAllowedHosts = _configuration.GetSection("ContentSecurityPolicy:AllowedDomains:connect").Get<string[]>()?.ToList()??new List<string>();
        string connectConcatenatedHost = string.Join(space, connectAllowedHosts);

        // With no configured script hosts, this directive reads "script-src 'self'  ;". The extra
        // spaces do not change the policy.
        defaultCSP += $"script-src 'self' {scriptConcatenatedHost} ;";
        defaultCSP += $"img-src 'self' {imgConcatenatedHost} data: https:;";
        defaultCSP += $"style-src 'self' {styleConcatenatedHost} 'unsafe-inline' ;";
        defaultCSP += $"font-src 'self' {fontConcatenatedHost};";
        // This directive has no 'self', so with an empty list it allows only blob: workers.
        defaultCSP += $"worker-src {workerConcatenatedHost} blob:;";
        defaultCSP += $"object-src 'none';";
        defaultCSP += $"frame-ancestors 'self' {ancestorConcatenatedHost} ;";
        defaultCSP += $"connect-src 'self' {connectConcatenatedHost} ;";
        defaultCSP += $"sandbox allow-downloads allow-forms allow-same-origin allow-scripts allow-popups;";

        // The check matches the text anywhere in the path and is case-sensitive. For example,
        // "/api/swagger/index.html" gets no policy, but "/Swagger" still gets one. A null path
        // also gets no policy.
        if (context.Request.Path.Value != null && !context.Request.Path.Value.Contains("redoc") && !context.Request.Path.Value.Contains("swagger"))
        {
            if (!context.Response.Headers.ContainsKey("Content-Security-Policy"))
                context.Response.Headers.Add("Content-Security-Policy", defaultCSP);

            // The same policy string is sent again under the older X- header name.
            if (!context.Response.Headers.ContainsKey("X-Content-Security-Policy"))
                context.Response.Headers.Add("X-Content-Security-Policy", defaultCSP);
        }

        var referrerPolicy = "no-referrer";

        // Referrer-Policy is added on every path, including the paths that skip the content
        // policy.
        if (!context.Response.Headers.ContainsKey("Referrer-Policy"))
            context.Response.Headers.Add("Referrer-Policy", referrerPolicy);

        // The headers are set before the call to the next middleware, while the response has not
        // started.
        return _next(context);
    }
}
