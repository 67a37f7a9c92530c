using Api.Infrastructure.HealthChecks.DataSources;
using Api.Infrastructure.HealthChecks.HealthChecks;
using Api.Infrastructure.HealthChecks.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Api.Infrastructure.HealthChecks;

public class AppHealthCheckOptions
{
    public string Path { get; set; } = "/healthz";

    public bool EndpointPerTag { get; set; }

    public bool EndpointPerHealthCheckItem { get; set; }

    public List<IAppHealthCheckDataSource> DataSources { get; } = new();

    /// <summary>
    /// Filled by Build from the data sources.
    /// </summary>
    public List<HealthCheckItem> Items { get; } = new();

    /// <summary>
    /// The item classes of this library, keyed by their discriminator.
    /// </summary>
    public Dictionary<string, Type> DiscriminatorsByKey { get; } = typeof(HealthCheckItem).Assembly.GetTypes()
        .Where(t => t.GetCustomAttribute<DataSourceDiscriminatorAttribute>() != null)
        .ToDictionary(t => t.GetCustomAttribute<DataSourceDiscriminatorAttribute>()!.Key, t => t, StringComparer.OrdinalIgnoreCase);
}
