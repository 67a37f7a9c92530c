using System;
using System.Text.Json;

namespace Api.Infrastructure.Configuration.Api;

/// <summary>
/// The configuration item
/// </summary>
public class ConfigurationItem
{
    /// <summary>
    /// The dynamic Value
    /// </summary>
    public JsonDocument Value { get; set; }

    /// <summary>
    /// The last update datetime
    /// </summary>
    public DateTime LastUpdate { get; set; } = DateTime.Now;
}
