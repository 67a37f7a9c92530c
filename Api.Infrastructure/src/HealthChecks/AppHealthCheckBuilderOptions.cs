/*
 * Carries the health check options and service collection that health check builder code shares
 * internally.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.HealthChecks;

public class AppHealthCheckBuilderOptions
{
    internal AppHealthCheckOptions Options { get; set; } = null!;
    internal IServiceCollection Services { get; set; } = null!;
}
