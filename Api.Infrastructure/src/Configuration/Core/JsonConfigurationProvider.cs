using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Configuration.Core;

/// <summary>
/// The base class for loading configuration data from
/// an external source in Json format
/// </summary>
public abstract class JsonConfigurationProvider : ConfigurationProvider, IDisposable
{
    private readonly JsonConfigurationSource _source;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="source"></param>
    public JsonConfigurationProvider(JsonConfigurationSource source)
    {
        _source = source;
    }

    /// <summary>
    /// Loads the api data
    /// </summary>
    /// <returns></returns>
    public abstract Task<JsonDocument> LoadData();

    /// <summary>
    /// Loads the data
    /// </summary>
    public override void Load()
    {
        // Data is reset first, so a null document or a handled failure leaves the provider empty
        // and not holding stale values.
        Data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Avoid deadlocking when loading configuration
        var document = Task.Run(LoadData).Result;
        // A null document returns before OnReload, so no reload is signalled.
        if (document is null) return;

        try
        {
            if (!string.IsNullOrWhiteSpace(_source.BasePath))
            {
                var parsedValues = JsonConfigurationParser.FromJsonDocument(document);
                Data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // This appends ":" to the shared source's BasePath itself. Later loads see it
                // already ending in ":" and leave it.
                if (!_source.BasePath.EndsWith(":"))
                {
                    _source.BasePath += ":";
                }

                foreach (var (key, value) in parsedValues)
                {
                    // Each parsed key gets the prefix, for example BasePath "App" and key
                    // "Db:Host" give "App:Db:Host".
                    Data.Add($"{_source.BasePath}{key}", value);
                }
            }
            else
            {
                Data = JsonConfigurationParser.FromJsonDocument(document);
            }
        }
        catch (Exception ex)
        {
            // With a handler set, errors are passed to it and loading goes on with empty or
            // partial Data. Without one, the exception goes up to the configuration build.
            if (_source.OnLoadException != null)
            {
                _source.OnLoadException.Invoke(ex);
            }
            else
            {
                throw;
            }
        }

        OnReload();
    }

    /// <summary>
    /// Disposes the object
    /// </summary>
    public void Dispose()
    {
    }
}
