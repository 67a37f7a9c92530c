using System;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Configuration.Core;

/// <summary>
/// The base class for a configuration source of json
/// </summary>
public abstract class JsonConfigurationSource : IConfigurationSource
{
    /// <summary>
    /// Builds the provider
    /// </summary>
    /// <param name="builder">Configuration builder</param>
    /// <returns>json configuration provider</returns>
    public abstract IConfigurationProvider Build(IConfigurationBuilder builder);

    /// <summary>
    /// Optional storage key
    /// </summary>
    public string StorageKey { get; set; }

    /// <summary>
    /// Optional base path of the configuration values
    /// </summary>
    public string BasePath { get; set; }

    /// <summary>
    /// Called when an exception occurs loading a provider
    /// </summary>
    public Action<Exception> OnLoadException { get; set; }
}
