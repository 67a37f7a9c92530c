/*
 * Health check item that checks that a TCP connection to Host can be made. Port defaults to 443,
 * and FailureStatus defaults to Unhealthy, the enum's default value. BuildHealthCheck registers
 * one TCP check for that single host under Name and Tags and passes Timeout through as given.
 */
using Api.Infrastructure.HealthChecks.Models;

using HealthChecks.Network;

using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;

using System;

namespace Api.Infrastructure.HealthChecks.HealthChecks;

[DataSourceDiscriminator(Type)]
public class TcpHealthCheckItem : HealthCheckItem
{
    public const string Type = "TCP";

    public TcpHealthCheckItem()
    {
        Name = Type;
        Tags = new[] { "Network", "Infrastructure" };
    }

    public string Host { get; set; }

    public int Port { get; set; } = 443;

    public HealthStatus FailureStatus { get; set; }

    public TimeSpan? Timeout { get; set; }

    public override void BuildHealthCheck(IHealthChecksBuilder builder)
    {
        builder.AddTcpHealthCheck(
               o =>
               {
                   o.AddHost(Host, Port);
               },
               Name,
               FailureStatus,
               Tags,
               Timeout);
    }
}
