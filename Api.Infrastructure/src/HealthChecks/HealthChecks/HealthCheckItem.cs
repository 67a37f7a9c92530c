using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.HealthChecks.HealthChecks;

/// <summary>
/// One health check, from settings or code, that registers itself on the health checks builder.
/// </summary>
public abstract class HealthCheckItem
{
    public string Name { get; set; }

    public string Group { get; set; }

    public string[] Tags { get; set; } = [];

    public abstract void BuildHealthCheck(IHealthChecksBuilder builder);
}
