/*
 * Loads configuration from an HTTP API. Load fetches a ConfigurationItem from the address built
 * from ApiEndpointAddress and StorageKey, with ApiKey sent in a header. It flattens the item's
 * JSON Value into colon-separated keys through JsonConfigurationParser and prefixes them with
 * BasePath. SaveConfigurationAsync posts an object as JSON to that same address. Load failures go
 * to OnLoadException when set and otherwise propagate.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Api.Infrastructure.Configuration.Core;
using Api.Infrastructure.HttpClient;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Configuration.Api;

/// <summary>
/// The api configuration provider
/// </summary>
public class ApiConfigurationProvider : ConfigurationProvider, IDisposable
{
    private readonly IDisposable _changeTokenRegistration;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="source"></param>
    public ApiConfigurationProvider(ApiConfigurationSource source)
    {
        Source = source;
    }

    /// <summary>
    /// The api configuration source
    /// </summary>
    public ApiConfigurationSource Source { get; }

    /// <summary>
    /// Loads the api data
    /// </summary>
    /// <returns>A string</returns>
    public override void Load()
    {
        try
        {
            // Data is replaced before the request, so a failure handled by OnLoadException leaves
            // the provider empty rather than holding earlier values.
            Data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            using var httpClient = GetHttpClient();

            // Avoid deadlocking when loading configuration
            var item = Task.Run(() => httpClient.GetTypedAsync<ConfigurationItem>(
                    "", throwOnUnsuccessfullResult: true))
                .Result;

            // BasePath "App" becomes "App:", so the parsed key "Db:Host" is stored as
            // "App:Db:Host".
            var prefix = string.Empty;
            if (!string.IsNullOrWhiteSpace(Source.BasePath))
            {
                prefix = Source.BasePath;
                if (!prefix.EndsWith(":"))
                {
                    prefix += ":";
                }
            }

            var values = JsonConfigurationParser.FromJsonDocument(item.Value);
            foreach (var (key, value) in values)
            {
                // The parser's keys are already unique under the same case-insensitive comparer,
                // and one shared prefix keeps them unique, so Add does not collide.
                Data.Add(prefix + key, value);
            }
        }
        catch (Exception e)
        {
            // Exceptions from the blocking Result arrive wrapped in AggregateException.
            if (Source.OnLoadException != null)
            {
                Source.OnLoadException.Invoke(e);
            }
            else
            {
                throw;
            }
        }

        // Runs after a handled failure as well, so listeners are notified of the emptied data too.
        OnReload();
    }

    private System.Net.Http.HttpClient GetHttpClient()
    {
        var client = HttpClientFactory.Create(null, null);
        // Standard relative URI rules apply: if ApiEndpointAddress has no trailing slash, its last
        // segment is replaced by StorageKey.
        client.BaseAddress = new Uri(Source.ApiEndpointAddress, Source.StorageKey);

        client.DefaultRequestHeaders.Add("X-Api-Key", Source.ApiKey);
        return client;
    }

    public async Task SaveConfigurationAsync(object value)
    {
        using var httpClient = GetHttpClient();

        // The empty request URI targets the base address itself; a non-success status throws
        // HttpRequestException from the next line.
        using var res = await httpClient.PostAsJsonAsync("", value);
        res.EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected virtual void Dispose(bool disposing)
    {
        _changeTokenRegistration?.Dispose();
    }
}
