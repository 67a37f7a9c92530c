/*
 * Health check item that checks for a running operating system process. The constructor sets
 * default values for Name and Tags before any settings are applied. BuildHealthCheck registers a
 * process check that reports healthy when any listed process has exactly the name ProcessName;
 * otherwise it reports FailureStatus, whose default value is Unhealthy.
 */
using Api.Infrastructure.HealthChecks.Models;

using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Linq;

namespace Api.Infrastructure.HealthChecks.HealthChecks;

[DataSourceDiscriminator(Type)]
public class SystemProcessHealthCheckItem : HealthCheckItem
{
    public const string Type = "SystemProcess";

    public SystemProcessHealthCheckItem()
    {
        Name = Type;
        Tags = new[] { "System", "Infrastructure", "Service" };
    }

    public string ProcessName { get; set; }

    public HealthStatus FailureStatus { get; set; }

    public TimeSpan? Timeout { get; set; }

    public override void BuildHealthCheck(IHealthChecksBuilder builder)
    {
        builder.AddProcessHealthCheck(
                ProcessName, 
                processes => processes.Any(x => x.ProcessName == ProcessName),
                Name, 
                FailureStatus, 
                Tags, 
                Timeout);
    }
}
