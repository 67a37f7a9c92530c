/*
 * Starts small local servers and drives the app's HTTP client pieces against them: the retry,
 * timeout and circuit-breaker policies, the typed JSON helpers, and a bearer-token handler.
 * LocalServer.StartAsync returns the running app and its base address, which ends in a slash
 * because paths are appended straight onto it. The static Hits counter is shared by every test and
 * theory case. Each case therefore uses a fresh Guid in its paths to keep its own counts apart.
 */
using System.Collections.Concurrent;
using System.Net;
using Api.Infrastructure.HttpClient;
using Datadog.Trace.Agent;
using IdentityModel.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Polly.CircuitBreaker;
using Polly.Timeout;
using Serilog;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class HttpClientTests
{
    /// <summary>
    /// Per-id call counts, written by the server handlers and read by the assertions.
    /// </summary>
    private static readonly ConcurrentDictionary<string, int> Hits = new();

    /// <summary>
    /// Returns the count after this call, so the first call for an id yields 1.
    /// </summary>
    private static int Hit(string id) => Hits.AddOrUpdate(id, 1, (_, n) => n + 1);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Policies_retry_only_gets_time_out_break_the_circuit_and_trace(bool throughBuilder)
    {
        var (app, uri) = await LocalServer.StartAsync(a =>
        {
            // The first call for an id gets 503 and later calls get 200, so one retry turns a
            // failure into 200.
            a.MapMethods("/fail-once/{id}", new[] { "GET", "POST" }, (string id) => Hit(id) == 1 ? Results.StatusCode(503) : Results.Ok());
            a.MapGet("/down/{id}", (string id) =>
            {
                Hit(id);
                return Results.StatusCode(503);
            });
            // Takes 5 seconds, longer than the 1-second timeout used below, and honours
            // cancellation so the server stops waiting once the client gives up.
            a.MapGet("/slow", async (CancellationToken ct) => { await Task.Delay(5000, ct); return "late"; });
        });
        await using var _ = app;
        // Builds the client either through IHttpClientFactory with ConfigureAppPolicies or through
        // HttpClientFactory.Create, so each theory case checks the same policies on one path.
        System.Net.Http.HttpClient Client(HttpClientPolicyConfiguration p) => throughBuilder
            ? new ServiceCollection().AddHttpClient("x").ConfigureAppPolicies(p).Services.BuildServiceProvider()
                .GetRequiredService<IHttpClientFactory>().CreateClient("x")
            : HttpClientFactory.Create(p);
        var id = Guid.NewGuid().ToString("N");
        var traces = new ConcurrentBag<SpanLogEntry>();
        // Collects emitted spans for this test only; the handler is removed in finally so the
        // static event does not keep feeding this bag.
        ApmCaptureService.CaptureLogEntry += traces.Add;
        try
        {
            var client = Client(new() { RetryCount = 1, RetryDelayInMs = 10, AddDataDogTrace = true });
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{uri}fail-once/g{id}")).StatusCode);
            // POST is not retried, so the 503 stands and the server saw exactly one call.
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await client.PostAsync($"{uri}fail-once/p{id}", null)).StatusCode);
            Assert.Equal(1, Hits[$"p{id}"]);
            // With AddDataDogTrace on, the retried GET leaves a span named HttpClient whose
            // resource is the full URL.
            Assert.Contains(traces, t => t.OperationName == "HttpClient" && t.ResourceName == $"{uri}fail-once/g{id}");
            // The timeout policy cancels the slow call after 1 second and throws instead of
            // returning a response.
            await Assert.ThrowsAsync<TimeoutRejectedException>(() => Client(new() { TimeoutInSeconds = 1 }).GetAsync($"{uri}slow"));
        }
        finally
        {
            ApmCaptureService.CaptureLogEntry -= traces.Add;
        }

        // No retries, and the circuit opens after 2 failed attempts.
        var breaker = Client(new() { RetryCount = 0, CircuitBreakerEnabled = true, CircuitBreakerMaxAttemptBeforeBreak = 2 });
        for (var i = 0; i < 2; i++)
        {
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await breaker.GetAsync($"{uri}down/{id}")).StatusCode);
        }
        // The third call fails fast; ThrowsAnyAsync also accepts subtypes of
        // BrokenCircuitException.
        await Assert.ThrowsAnyAsync<BrokenCircuitException>(() => breaker.GetAsync($"{uri}down/{id}"));
        // Still 2 hits, proving the open circuit kept the third call from reaching the server.
        Assert.Equal(2, Hits[id]);
    }

    [Fact]
    public async Task Typed_helpers_read_unwrap_and_page_json_and_report_failures()
    {
        var (app, uri) = await LocalServer.StartAsync(a =>
        {
            a.MapGet("/items", (HttpResponse r) =>
            {
                // 35 records with 10 per page gives 4 pages; page 2 has both a previous and a next
                // page.
                r.Headers["X-Pagination"] = "{\"PageNumber\":2,\"PageSize\":10,\"TotalRecords\":35}";
                return new[] { 1, 2, 3 };
            });
            a.MapPost("/echo", (Dictionary<string, string> body) => new { version = "1.0", statusCode = 200, result = body });
            a.MapPut("/echo", (Dictionary<string, string> body) => body);
            a.MapGet("/bad", () => Results.Problem("no", statusCode: 400));
            a.MapMethods("/empty", new[] { "GET", "POST", "PUT" }, () => Results.StatusCode(500));
        });
        await using var _ = app;
        var client = new System.Net.Http.HttpClient { BaseAddress = new Uri(uri) };

        var page = await client.GetTypedDetailedAsync<int[]>("items");
        Assert.Equal(new[] { 1, 2, 3 }, page.Result);
        var info = page.GetResponsePaginationInfo();
        Assert.Equal((4, true, true), (info.TotalPages, info.HasPrevious, info.HasNext));
        // unwrap: true takes the result field out of the version/statusCode envelope; the PUT
        // route returns the body bare, so no unwrap is needed there.
        Assert.Equal("a", (await client.PostTypedAsync<Dictionary<string, string>>("echo", new { name = "a" }, unwrap: true))["name"]);
        Assert.Equal("b", (await client.PutTypedAsync<Dictionary<string, string>>("echo", new { name = "b" }))["name"]);

        // The detailed variant reports a 400 as a status with IsSucceed false, while the plain
        // variant throws HttpRequestException.
        var bad = await client.GetTypedDetailedAsync<Dictionary<string, object>>("bad");
        Assert.Equal((HttpStatusCode.BadRequest, false), (bad.StatusCode, bad.IsSucceed));
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetTypedAsync<Dictionary<string, object>>("bad"));

        // An error answer with no body still reports its status.
        foreach (var empty in new[] { client.GetTypedDetailedAsync<int[]>("empty"), client.PostTypedDetailedAsync<int[]>("empty", 1), client.PutTypedDetailedAsync<int[]>("empty", 1) })
        {
            var answer = await empty;
            Assert.Equal((HttpStatusCode.InternalServerError, false, null), (answer.StatusCode, answer.IsSucceed, answer.Result));
        }
    }

    /// <summary>
    /// A minimal handler that asks the local server's token endpoint for a client-credentials
    /// token.
    /// </summary>
    private class TokenHandler(string address) : BearerHttpClientHandlerBase(Log.Logger)
    {
        /// <summary>
        /// A new key per instance, so no handler picks up a token cached under another instance's
        /// key.
        /// </summary>
        protected override string TokenCacheKey { get; } = Guid.NewGuid().ToString();

        protected override TokenRequest GetTokenRequest() =>
            new ClientCredentialsTokenRequest { Address = address + "token", ClientId = "client", ClientSecret = "secret" };
    }

    [Fact]
    public async Task Bearer_handler_fetches_a_token_keeps_it_and_fetches_again_once_on_401()
    {
        var issued = 0;
        var (app, uri) = await LocalServer.StartAsync(a =>
        {
            // Every token request issues the next token: tok1, then tok2, and so on.
            a.MapPost("/token", () => new { access_token = $"tok{Interlocked.Increment(ref issued)}", token_type = "Bearer", expires_in = 60 });
            // Only tok2 is accepted, so the first request made with tok1 gets 401 and forces one
            // refetch.
            a.MapGet("/resource", (HttpRequest r) => r.Headers.Authorization == "Bearer tok2" ? Results.Ok() : Results.Unauthorized());
        });
        await using var _ = app;
        var client = new System.Net.Http.HttpClient(new TokenHandler(uri) { InnerHandler = new SocketsHttpHandler() });

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(uri + "resource")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(uri + "resource")).StatusCode);
        // Two tokens in total: the refetch after the 401 and then reuse of the cached tok2 on the
        // second request.
        Assert.Equal(2, issued);
    }
}
