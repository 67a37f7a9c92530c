/*
 * Turns a check written in code into a health-check registration. BuildHealthCheck adds a
 * registration whose factory wraps Delegate in a CustomCodeHealthCheck, together with the service
 * provider the factory is given.
 */
using Api.Infrastructure.HealthChecks.DataSources;

using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Api.Infrastructure.HealthChecks.HealthChecks;

/// <summary>
/// A check defined in code; the delegate runs through CustomCodeHealthCheck.
/// </summary>
public class CustomCodeDelegateHealthCheckItem : HealthCheckItem
{
    public Func<IServiceProvider, HealthCheckContext, CancellationToken, Task<HealthCheckResult>> Delegate { get; set; }

    public HealthStatus FailureStatus { get; set; }

    public override void BuildHealthCheck(IHealthChecksBuilder builder)
    {
        // The factory lambda reads Delegate from this item each time it runs, so it uses the
        // property's value at check time. FailureStatus becomes the status the registration
        // reports when the check fails.
        builder.Add(new HealthCheckRegistration(Name, sp => new CustomCodeHealthCheck(sp, Delegate), FailureStatus, Tags));
    }
}
