/*
 * Checks how the program is wired at start-up, through a signed-in fixture. It covers health
 * endpoints by tag and by item, the Swagger document and UI, the client diagnostics endpoint and
 * its log output, sensitive-data logging on two EF contexts, the response envelope, and refusal of
 * anonymous callers. The diagnostics test builds a second host with a file sink swapped in and
 * reads back what that host logged. That is why the class runs in a collection with parallel runs
 * disabled.
 */
using System.Net;
using System.Text;
using App.Notification.Store.Ef;
using Caldato.Client.Cartable.App.App.Services.Event;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.App;

/// <summary>
/// Runs alone: the program's Microsoft.Extensions.Logging loggers write to the static Serilog
/// logger, which belongs to the program built last.
/// </summary>
[CollectionDefinition(nameof(StaticLogger), DisableParallelization = true)]
public class StaticLogger
{
}

[Collection(nameof(StaticLogger))]
public class StartTests : IClassFixture<StartTests.SignedIn>
{
    public class SignedIn : AppFactory
    {
        /// <summary>
        /// The clientId claim names the client row recreated below.
        /// </summary>
        public SignedIn() : base(("clientId", "start-tests"), ("name", "start-tests"))
        {
            // The client id is fixed rather than unique, so any row left by an earlier run is
            // removed before it is added again.
            TestData.Execute("DELETE FROM clients WHERE client_id = 'start-tests'").GetAwaiter().GetResult();
            TestData.AddClient("start-tests", "secret").GetAwaiter().GetResult();
        }
    }

    private readonly SignedIn _factory;
    private readonly HttpClient _client;

    public StartTests(SignedIn factory)
    {
        _factory = factory;
        _client = factory.CreateClient();
    }

    [Fact]
    public async Task Health_answers_as_a_whole_per_tag_and_per_item()
    {
        var all = await _client.GetAsync("/healthz");
        // The whole report includes the Self item, which the tag and item views below must leave
        // out.
        Assert.Contains("\"Self\"", await all.Content.ReadAsStringAsync());

        // "network" (the ping item) and "Network" (the settings' TCP items) are one tag.
        var tag = await _client.GetAsync("/healthz/tags/network");
        Assert.Equal(HttpStatusCode.OK, tag.StatusCode);
        var tagged = await tag.Content.ReadAsStringAsync();
        Assert.Contains("\"InternetConnectivity\"", tagged);
        Assert.Contains("\"Redis\"", tagged);
        Assert.DoesNotContain("\"Self\"", tagged);

        var item = await _client.GetAsync("/healthz/items/InternetConnectivity");
        Assert.Equal(HttpStatusCode.OK, item.StatusCode);
        Assert.DoesNotContain("\"Self\"", await item.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Swagger_document_and_ui_are_served()
    {
        var doc = await _client.GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains("/api/v1/reasons", doc);
        Assert.Contains("OAuth2", doc);

        var ui = await _client.GetAsync("/swagger/index.html");
        Assert.Equal(HttpStatusCode.OK, ui.StatusCode);
    }

    [Fact]
    public async Task Client_diagnostics_log_json_lines_and_refuse_other_text()
    {
        var logFile = Path.Combine(Path.GetTempPath(), $"start-tests-{Guid.NewGuid():N}.log");
        // Points the second Serilog WriteTo entry at a temporary file with compact JSON
        // formatting, so each event is one JSON line the test can search.
        using var app = _factory.WithWebHostBuilder(b => b.UseSetting("Serilog:WriteTo:1:Name", "File")
                                                         .UseSetting("Serilog:WriteTo:1:Args:path", logFile)
                                                         .UseSetting("Serilog:WriteTo:1:Args:formatter", "Serilog.Formatting.Compact.CompactJsonFormatter, Serilog.Formatting.Compact"));
        // The start lists environment variables when no profiler is configured: names, not values.
        Environment.SetEnvironmentVariable("START_TESTS_SECRET", "start-tests-secret-value");
        // The host starts on this first CreateClient, after the variable is set, so the start-up
        // listing includes it.
        var client = app.CreateClient();

        // Two newline-separated JSON objects; each is expected as its own log event under Trace.
        var ok = await client.PostAsync("/diagnostics/client", new StringContent("{\"event\":\"start-tests-check\",\"n\":1}\n{\"b\":2}", Encoding.UTF8, "application/json"));
        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        // Opened with FileShare.ReadWrite so the read works while the program's sink may still
        // hold the file open for writing.
        using (var log = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            var text = await log.ReadToEndAsync();
            Assert.Contains("\"Trace\":{\"event\":\"start-tests-check\",\"n\":1}", text);
            Assert.Contains("\"Trace\":{\"b\":2}", text);
            Assert.Contains("START_TESTS_SECRET", text);
            Assert.DoesNotContain("start-tests-secret-value", text);
        }

        var bad = await client.PostAsync("/diagnostics/client", new StringContent("not json", Encoding.UTF8, "text/plain"));
        // Plain text that is not JSON must be refused, with any non-success status.
        Assert.False(bad.IsSuccessStatusCode);
    }

    [Fact]
    public void Event_and_announcement_stores_log_no_parameter_values()
    {
        using var scope = _factory.Services.CreateScope();
        foreach (var db in new DbContext[] { scope.ServiceProvider.GetRequiredService<AppEventDbContext>(), scope.ServiceProvider.GetRequiredService<AnnouncementDbContext>() })
        {
            // Reads the core options extension of each context's built options; sensitive data
            // logging would put parameter values into the logs.
            Assert.False(db.GetService<IDbContextOptions>().FindExtension<CoreOptionsExtension>().IsSensitiveDataLoggingEnabled);
        }
    }

    [Fact]
    public async Task Reasons_are_wrapped_and_access_denied_is_plain()
    {
        var reasons = await _client.GetStringAsync("/api/v1/reasons");
        // Controller answers are wrapped in an envelope that carries the status code.
        Assert.Contains("\"statusCode\":200", reasons);
        Assert.Contains("SALA", reasons);

        var denied = await _client.GetStringAsync("/api/v1/Home/AccessDenied");
        // The access-denied action answers a bare string with no envelope.
        Assert.Equal("عدم دسترسی", denied);
    }

    [Fact]
    public async Task Calls_without_sign_in_are_refused()
    {
        // A factory built without claims has no signed-in caller.
        using var anonymous = new AppFactory();
        // Redirects are off, so a redirect to sign in would show as itself rather than as the page
        // it leads to.
        var client = anonymous.CreateClient(new() { AllowAutoRedirect = false });

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/reasons")).StatusCode);
        // The access-denied route answers even anonymous callers.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/Home/AccessDenied")).StatusCode);
    }
}
