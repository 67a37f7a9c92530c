using System;
using Api.Infrastructure.Configuration.Core;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Configuration.Api;

/// <summary>
/// The api configuration source
/// </summary>
public class ApiConfigurationSource : JsonConfigurationSource
{
    /// <summary>
    /// The key sent to the configuration api
    /// </summary>
    public string ApiKey { get; set; }

    /// <summary>
    /// The api endpoint to get the configuration
    /// </summary>
    public Uri ApiEndpointAddress { get; set; }

    /// <summary>
    /// Builds the provider
    /// </summary>
    /// <param name="builder">Cnfiguration builder</param>
    /// <returns>json configuration provider</returns>
    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        return new ApiConfigurationProvider(this);
    }
}
