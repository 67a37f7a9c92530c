using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Api.Infrastructure.Apm.DataDog;

/// <summary>
/// The data dog http client builder extensions
/// </summary>
public static class DataDogHttpClientBuilderExtensions
{
    /// <summary>
    /// Add data dog delegation handler
    /// </summary>
    /// <param name="builder">Http client builder</param>
    /// <returns>Http client builder</returns>
    public static IHttpClientBuilder AddDataDogTrace(this IHttpClientBuilder builder)
    {
        builder.Services.TryAddTransient(_ => new DataDogTraceDelegatingHandler(forHttpClientFactory: true));
        return builder.AddHttpMessageHandler(s => s.GetRequiredService<DataDogTraceDelegatingHandler>());
    }
}
