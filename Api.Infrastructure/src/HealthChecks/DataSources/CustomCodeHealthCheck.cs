/*
 * Adapts a delegate to IHealthCheck. The constructor stores the service provider and the check
 * function. CheckHealthAsync passes that provider, the health check context and the cancellation
 * token straight to the delegate and returns its task unchanged, so both the result and any
 * exception come from the delegate.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

using System;
using System.Buffers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Api.Infrastructure.HealthChecks.DataSources;

public class CustomCodeHealthCheck : IHealthCheck
{
    private readonly Func<IServiceProvider, HealthCheckContext, CancellationToken, Task<HealthCheckResult>> _check;

    public IServiceProvider ServiceProvider { get; }

    public CustomCodeHealthCheck(
        IServiceProvider serviceProvider,
        Func<IServiceProvider, HealthCheckContext, CancellationToken, Task<HealthCheckResult>> check)
    {
        _check = check;
        ServiceProvider = serviceProvider;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        return _check(ServiceProvider, context, cancellationToken);
    }
}
