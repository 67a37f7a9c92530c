/*
 * Maps the app's health-check routes from AppHealthCheckOptions and writes every report as JSON.
 * MapAppHealthChecksEndpoints resolves the options from the route builder's service provider, maps
 * the full report, and then adds per-tag and per-item routes when the options turn them on. Every
 * route goes through Map, which sets the registration filter, the shared WriteReport writer and
 * anonymous access. AppHealthCheckOptions must be registered before this runs.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Api.Infrastructure.HealthChecks;

public static class AppHealthCheckEndpointsExtensions
{
    /// <summary>
    /// Maps the whole report at Path, then one endpoint a tag (Path/tags/{tag}) and one an item
    /// (Path/items/{name}) when the builder asked for them. Health endpoints need no sign-in.
    /// </summary>
    public static IEndpointRouteBuilder MapAppHealthChecksEndpoints(this IEndpointRouteBuilder endpoints)
    {
        // GetRequiredService throws when AppHealthCheckOptions is not registered, so mapping fails
        // at startup rather than serving an empty report.
        var options = endpoints.ServiceProvider.GetRequiredService<AppHealthCheckOptions>();

        // A predicate that always returns true runs every registered check, including ones that no
        // item in options.Items describes.
        Map(endpoints, options.Path, _ => true);

        if (options.EndpointPerTag)
        {
            // Routes ignore case, so tags that differ only in case share one endpoint.
            foreach (var tag in options.Items.SelectMany(x => x.Tags ?? []).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // The first spelling seen names the route, and the predicate matches either case.
                // With tags "Network" and "network", one route Path/tags/Network runs checks
                // carrying either tag.
                Map(endpoints, $"{options.Path}/tags/{tag}", r => r.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase));
            }
        }

        if (options.EndpointPerHealthCheckItem)
        {
            foreach (var item in options.Items)
            {
                // The route selects registrations by exact, case-sensitive name, so it only finds
                // checks whose registration uses item.Name unchanged.
                Map(endpoints, $"{options.Path}/items/{item.Name}", r => r.Name == item.Name);
            }
        }

        return endpoints;
    }

    private static void Map(IEndpointRouteBuilder endpoints, string path, System.Func<HealthCheckRegistration, bool> predicate)
    {
        // The HealthCheckOptions status-code mapping is left at its default, so Healthy and
        // Degraded answer 200 and Unhealthy answers 503. Only the body format is changed.
        endpoints.MapHealthChecks(path, new HealthCheckOptions { Predicate = predicate, ResponseWriter = WriteReport })
                 .AllowAnonymous();
    }

    private static Task WriteReport(HttpContext context, HealthReport report)
    {
        context.Response.ContentType = "application/json";
        // Statuses are enum names such as "Degraded". Durations use TimeSpan text such as
        // "00:00:00.0123456". An entry with no Description shows its exception message instead, or
        // null when there is neither.
        return context.Response.WriteAsync(JsonSerializer.Serialize(new
        {
            status = report.Status.ToString(),
            totalDuration = report.TotalDuration.ToString(),
            entries = report.Entries.ToDictionary(e => e.Key, e => new
            {
                status = e.Value.Status.ToString(),
                description = e.Value.Description ?? e.Value.Exception?.Message,
                duration = e.Value.Duration.ToString(),
                tags = e.Value.Tags
            })
        }));
    }
}
