/*
 * Data source that wraps one already-built item of type T; each Retrieve call returns a new list
 * containing only that item.
 */
using Api.Infrastructure.HealthChecks.HealthChecks;

using System.Collections.Generic;

namespace Api.Infrastructure.HealthChecks.DataSources;

public class HealthCheckItemDataSource<T> : IAppHealthCheckDataSource where T : HealthCheckItem
{
    private readonly T _item;

    public HealthCheckItemDataSource(T item)
    {
        _item = item;
    }

    public List<HealthCheckItem> Retrieve()
    {
        return new List<HealthCheckItem> { _item };
    }
}
