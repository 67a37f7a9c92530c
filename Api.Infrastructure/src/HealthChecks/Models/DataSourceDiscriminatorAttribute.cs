using System;

namespace Api.Infrastructure.HealthChecks.Models;

/// <summary>
/// Names the Type value that selects this item class in a settings data source.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DataSourceDiscriminatorAttribute : Attribute
{
    public DataSourceDiscriminatorAttribute(string key)
    {
        Key = key;
    }

    public string Key { get; }
}
