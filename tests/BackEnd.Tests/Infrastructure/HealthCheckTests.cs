/*
 * Builds an in-memory host whose health checks come from the "Healthz" configuration section, then
 * reads the per-item and per-tag endpoints. The section defines two TCP items: one points at the
 * Redis port and one at port 1. The registration chain adds tag and item endpoints and the
 * settings source, and ends with Build. The app must add routing before it maps the endpoints, and
 * it must be started before the test client is used.
 */
using System.Net;
using Api.Infrastructure.Core;
using Api.Infrastructure.HealthChecks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class HealthCheckTests
{
    [Fact]
    public async Task Settings_items_report_per_item_and_per_tag()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Healthz:Redis:Type"] = "TCP",
            ["Healthz:Redis:Host"] = "127.0.0.1",
            ["Healthz:Redis:Port"] = "6379",
            ["Healthz:Closed:Type"] = "TCP",
            ["Healthz:Closed:Host"] = "127.0.0.1",
            ["Healthz:Closed:Port"] = "1",
        });
        builder.Services.AddAppHealthCheck()
               .CreateHealthEndpointPerTag()
               .CreateHealthEndpointPerHealthCheckItem()
               .AddAppSettingsDataSource(builder.Configuration.GetSection("Healthz"))
               .Build();
        await using var app = builder.Build();
        app.UseRouting();
        app.UseEndpoints(e => e.MapAppHealthChecksEndpoints());
        await app.StartAsync();
        var client = app.GetTestClient();

        var redis = await client.GetAsync("/healthz/items/Redis");
        Assert.Equal(HttpStatusCode.OK, redis.StatusCode);
        Assert.Contains("\"Healthy\"", await redis.Content.ReadAsStringAsync());

        var closed = await client.GetAsync("/healthz/items/Closed");
        // Nothing listens on port 1, so the check fails and the endpoint answers 503.
        Assert.Equal(HttpStatusCode.ServiceUnavailable, closed.StatusCode);

        // The tag report includes every item under Network, healthy or not, so both names appear.
        var tag = await (await client.GetAsync("/healthz/tags/Network")).Content.ReadAsStringAsync();
        Assert.Contains("Redis", tag);
        Assert.Contains("Closed", tag);
    }
}
