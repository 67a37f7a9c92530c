using System.Collections.Generic;
using Api.Infrastructure.HealthChecks.HealthChecks;

namespace Api.Infrastructure.HealthChecks.DataSources;

/// <summary>
/// Health Check Data Source
/// </summary>
public interface IAppHealthCheckDataSource
{
    /// <summary>
    /// Retrieves the I/O references that defines the health checks to be included
    /// </summary>
    List<HealthCheckItem> Retrieve();
}
