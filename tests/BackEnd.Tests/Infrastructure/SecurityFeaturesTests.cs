/*
 * Hosts SecuredProbeController in an in-memory server built from SecurityOptions and checks each
 * security feature against real requests. The features covered are headers, CORS, host filtering,
 * rate limits, IP and country filters, antiforgery, HTML sanitising and permissions. StartAsync
 * builds the same pipeline for every test: the app's security middleware first, then a mock
 * authentication scheme whose user carries the given permissions as claims. Each test enables only
 * the options it checks.
 */
using System.Net;
using System.Net.Http.Json;
using Api.Infrastructure.Security.Auth.Core;
using Api.Infrastructure.Security.Auth.Permissions;
using Api.Infrastructure.Security.Auth.Providers.Mock;
using Api.Infrastructure.Security.Features;
using Api.Infrastructure.Security.Features.Options;
using AspNetCoreRateLimit;
using Ganss.Xss;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

/// <summary>
/// Gives each feature an endpoint: a plain ping, a token issuer, a sanitising echo, and two routes
/// guarded by permissions.
/// </summary>
[Route("secured")]
public class SecuredProbeController : ControllerBase
{
    [HttpGet("ping")]
    public string Ping() => "pong";

    /// <summary>
    /// Also stores the antiforgery cookie that must accompany this token on later requests.
    /// </summary>
    [HttpGet("token")]
    public string Token([FromServices] IAntiforgery antiforgery) => antiforgery.GetAndStoreTokens(HttpContext).RequestToken;

    [HttpPost("html")]
    public string Html([FromBody] string html, [FromServices] IHtmlSanitizer sanitizer) => sanitizer.Sanitize(html);

    [HttpGet("orders"), RequiresPermission("orders.read")]
    public string Orders() => "orders";

    /// <summary>
    /// Listing two permissions requires the user to hold both.
    /// </summary>
    [HttpGet("orders/all"), RequiresPermission("orders.read", "orders.delete")]
    public string AllOrders() => "all";
}

public class SecurityFeaturesTests
{
    /// <summary>
    /// Each permission becomes a claim of PermissionClaimType on the mock user, which is where
    /// RequiresPermission looks for it.
    /// </summary>
    private static async Task<WebApplication> StartAsync(SecurityOptions options, params string[] permissions)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Logging.ClearProviders();
        builder.Services.AddAppSecurityFeatures(options);
        builder.Services.AddControllers().AddApplicationPart(typeof(SecuredProbeController).Assembly);
        builder.Services.AddHttpContextAccessor().AddPermissions();
        new MockAuthenticationProvider { Claims = permissions.Select(p => new UserClaim { Type = ClaimsPermissionStore.PermissionClaimType, Value = p }) }
            .Build(builder.Services.AddAuthentication("Mock"));
        var app = builder.Build();
        // Registered before authentication, so the security checks see each request first.
        app.UseAppSecurityFeatures();
        app.UseAuthentication();
        app.MapControllers();
        await app.StartAsync();
        return app;
    }

    [Fact]
    public async Task Csp_and_security_headers_cors_and_host_filtering_apply()
    {
        await using var app = await StartAsync(new SecurityOptions
        {
            ContentSecurityPolicy = new() { IsEnabled = true, Script = new() { AllowedDomains = ["cdn.test"] } },
            HttpHeaders = new() { IsEnabled = true },
            Cors = new() { IsEnabled = true, Policies = new() { ["web"] = new() { AllowedOrigins = ["http://app.test"], AllowAnyMethod = true, AllowAnyHeader = true } } },
            HostFiltering = new() { IsEnabled = true, AllowedHosts = ["localhost"] },
        });
        var client = app.GetTestClient();
        Task<HttpResponseMessage> Get(string url, string origin) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url) { Headers = { { "Origin", origin } } });

        var response = await Get("/secured/ping", "http://app.test");
        // The policy starts with default-src 'self', and script-src holds 'self' plus the allowed
        // domain.
        Assert.Matches(@"^default-src\s+'self'.*script-src\s+'self' cdn\.test\s*;", response.Headers.GetValues("Content-Security-Policy").Single());
        Assert.Equal(("nosniff", "SAMEORIGIN", "no-referrer"), (response.Headers.GetValues("X-Content-Type-Options").Single(),
            response.Headers.GetValues("X-Frame-Options").Single(), response.Headers.GetValues("Referrer-Policy").Single()));
        Assert.Equal("http://app.test", response.Headers.GetValues("Access-Control-Allow-Origin").Single());

        // Swagger pages get no Content-Security-Policy header.
        Assert.False((await Get("/swagger/index.html", "http://app.test")).Headers.Contains("Content-Security-Policy"));
        // An origin missing from the policy gets no Access-Control-Allow-Origin header.
        Assert.False((await Get("/secured/ping", "http://other.test")).Headers.Contains("Access-Control-Allow-Origin"));
        // Host other.test is not in AllowedHosts, so host filtering answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Get("http://other.test/secured/ping", "http://app.test")).StatusCode);
    }

    [Fact]
    public async Task Rate_limit_and_ip_and_country_allow_lists_refuse_requests()
    {
        await using var app = await StartAsync(new SecurityOptions
        {
            IpRateLimiting = new() { IsEnabled = true, GeneralRules = [new RateLimitRule { Endpoint = "*", Period = "1m", Limit = 2 }] },
            IpFiltering = new() { IsEnabled = true, AllowedIps = ["10.1.2.3", "203.0.113.5"], AllowedCountries = ["ZZ"] },
        });
        // Sends through the test server directly so that each request can set its own remote IP
        // address.
        async Task<int> Status(string ip) => (await app.GetTestServer().SendAsync(c =>
        {
            c.Request.Path = "/secured/ping";
            c.Connection.RemoteIpAddress = IPAddress.Parse(ip);
        })).Response.StatusCode;

        // The third request from the same IP within the minute is refused with 429.
        Assert.Equal(new[] { 200, 200, 429 }, new[] { await Status("10.1.2.3"), await Status("10.1.2.3"), await Status("10.1.2.3") });
        // An IP missing from AllowedIps gets 403.
        Assert.Equal(403, await Status("10.4.4.4"));
        // A dual-stack server sees an IPv4 client IPv4-mapped.
        Assert.Equal(200, await Status("::ffff:10.1.2.3"));
        Assert.Equal(403, await Status("203.0.113.5"));
    }

    [Fact]
    public async Task Unsafe_calls_need_the_antiforgery_token_and_html_is_sanitized()
    {
        // The token travels in the X-Csrf header, and b is the only tag the sanitiser keeps.
        await using var app = await StartAsync(new SecurityOptions
        {
            AntiForgery = new() { IsEnabled = true, HeaderName = "X-Csrf" },
            Sanitization = new() { AllowedTags = ["b"] },
        }, "orders.read");
        var client = app.GetTestClient();
        var tokenResponse = await client.GetAsync("/secured/token");
        var token = await tokenResponse.Content.ReadAsStringAsync();
        // Keeps only the name=value part of each Set-Cookie so it can be sent back as a Cookie
        // header.
        var cookies = tokenResponse.Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]);
        HttpRequestMessage Post(params string[] token)
        {
            var message = new HttpRequestMessage(HttpMethod.Post, "/secured/html") { Content = JsonContent.Create("<b>hi</b><i>there</i><script>alert(1)</script>") };
            message.Headers.Add("Cookie", cookies);
            message.Headers.Add("X-Csrf", token);
            return message;
        }

        // A POST without the token is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(Post())).StatusCode);
        var sanitized = await client.SendAsync(Post(token));
        // The i element and the script are dropped along with their text, leaving only the b
        // element.
        Assert.Equal("<b>hi</b>", await sanitized.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RequiresPermission_needs_every_listed_permission_claim()
    {
        // Default options, so only the permission check affects these calls.
        await using var app = await StartAsync(new SecurityOptions(), "orders.read");
        var client = app.GetTestClient();

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/secured/orders")).StatusCode);
        // Holding orders.read alone is not enough for a route that also needs orders.delete.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/secured/orders/all")).StatusCode);
    }
}
