/*
 * Registers a ping health check against the single host named by Host, with the item's name, tags,
 * failure status and overall timeout.
 */
using Api.Infrastructure.HealthChecks.Models;

using HealthChecks.Network;

using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;

using System;

namespace Api.Infrastructure.HealthChecks.HealthChecks;

[DataSourceDiscriminator(Type)]
public class PingHealthCheckItem : HealthCheckItem
{
    public const string Type = "Ping";

    public PingHealthCheckItem()
    {
        // These defaults hold only until configuration or the caller overwrites Name or Tags.
        Name = Type;
        Tags = new[] { "Network", "Infrastructure" };
    }

    public string Host { get; set; }

    /// <summary>
    /// The per-ping wait, in milliseconds, is handed to AddHost. Timeout below is a separate,
    /// optional limit passed to the registration itself.
    /// </summary>
    public int TimeoutMilliseconds { get; set; } = 1000;

    public HealthStatus FailureStatus { get; set; }

    public TimeSpan? Timeout { get; set; }

    public override void BuildHealthCheck(IHealthChecksBuilder builder)
    {
        builder.AddPingHealthCheck(
               o =>
               {
                   // Host and TimeoutMilliseconds are read when this setup delegate runs, not when
                   // BuildHealthCheck is called.
                   o.AddHost(Host, TimeoutMilliseconds);
               },
               Name,
               FailureStatus,
               Tags,
               Timeout);
    }
}
