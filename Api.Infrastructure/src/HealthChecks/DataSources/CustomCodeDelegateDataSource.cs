/*
 * Health check data source that holds a single delegate-based item. Retrieve returns a new
 * one-element list with Settings, which stays null when the parameterless constructor is used.
 */
using Api.Infrastructure.HealthChecks.HealthChecks;

using System.Collections.Generic;

namespace Api.Infrastructure.HealthChecks.DataSources;

public class CustomCodeDelegateDataSource : IAppHealthCheckDataSource
{
    public CustomCodeDelegateDataSource()
    {
    }

    public CustomCodeDelegateDataSource(CustomCodeDelegateHealthCheckItem settings)
    {
        Settings = settings;
    }

    public CustomCodeDelegateHealthCheckItem Settings { get; }

    public List<HealthCheckItem> Retrieve()
    {
        return new List<HealthCheckItem>
        {
            Settings
        };
    }
}
