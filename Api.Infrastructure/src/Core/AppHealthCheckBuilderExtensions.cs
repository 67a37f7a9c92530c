/*
 * Collects health check sources fluently on an AppHealthCheckBuilderOptions and turns them into
 * registered ASP.NET Core health checks. AddAppHealthCheck starts the chain, and the Add and
 * Create calls record sources or flags on the shared AppHealthCheckOptions. Build must come last:
 * it expands each source into items, registers each item's check and registers the options as a
 * singleton. Sources take effect only when Build runs.
 */
using Api.Infrastructure.HealthChecks;
using Api.Infrastructure.HealthChecks.DataSources;
using Api.Infrastructure.HealthChecks.HealthChecks;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Api.Infrastructure.Core;

/// <summary>
/// Collects health check items from data sources; Build registers them and the options that
/// MapAppHealthChecksEndpoints reads.
/// </summary>
public static class AppHealthCheckBuilderExtensions
{
    public static AppHealthCheckBuilderOptions AddAppHealthCheck(this IServiceCollection services)
    {
        // Each call starts with a fresh options object, so separate chains do not share sources or
        // flags.
        return new AppHealthCheckBuilderOptions { Options = new AppHealthCheckOptions(), Services = services };
    }

    public static AppHealthCheckBuilderOptions CreateHealthEndpointPerTag(this AppHealthCheckBuilderOptions builder)
    {
        builder.Options.EndpointPerTag = true;
        return builder;
    }

    public static AppHealthCheckBuilderOptions CreateHealthEndpointPerHealthCheckItem(this AppHealthCheckBuilderOptions builder)
    {
        builder.Options.EndpointPerHealthCheckItem = true;
        return builder;
    }

    public static AppHealthCheckBuilderOptions AddAppSettingsDataSource(this AppHealthCheckBuilderOptions builder, IConfigurationSection section)
    {
        builder.Options.DataSources.Add(new AppSettingsDataSource(builder.Options, section));
        return builder;
    }

    public static AppHealthCheckBuilderOptions AddInlineCodeHealthCheck(this AppHealthCheckBuilderOptions builder, string name,
        Func<IServiceProvider, HealthCheckContext, CancellationToken, Task<HealthCheckResult>> check, string group,
        HealthStatus failureStatus, string[] tags)
    {
        builder.Options.DataSources.Add(new CustomCodeDelegateDataSource(new CustomCodeDelegateHealthCheckItem
        {
            Name = name, Delegate = check, Group = group, FailureStatus = failureStatus, Tags = tags ?? []
        }));
        return builder;
    }

    public static AppHealthCheckBuilderOptions AddHealthCheckItem<T>(this AppHealthCheckBuilderOptions builder, T item) where T : HealthCheckItem
    {
        builder.Options.DataSources.Add(new HealthCheckItemDataSource<T>(item));
        return builder;
    }

    public static IHealthChecksBuilder Build(this AppHealthCheckBuilderOptions builder)
    {
        var healthChecks = builder.Services.AddHealthChecks();
        foreach (var dataSource in builder.Options.DataSources)
        {
            // Items are pulled from each source in the order the sources were added. Each item is
            // kept in Items and also registers its own check on the same health checks builder.
            foreach (var item in dataSource.Retrieve())
            {
                builder.Options.Items.Add(item);
                item.BuildHealthCheck(healthChecks);
            }
        }

        // The singleton is this same options object, which already holds every item collected
        // above.
        builder.Services.AddSingleton(builder.Options);
        return healthChecks;
    }
}
