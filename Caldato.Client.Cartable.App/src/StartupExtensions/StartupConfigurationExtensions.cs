/*
 * Adds one Entity Framework configuration provider for each entry under Configuration:Sources,
 * found by reading the configuration built so far. Each entry gives an application id, a storage
 * provider and SQL Server settings. The provider is keyed by application id plus environment name,
 * for example an id "cartable" in Production gives "cartable:Production". It also receives the
 * contents of appsettings.healthz.json. Any provider other than EntityFramework stops startup with
 * NotSupportedException.
 */
using System.Text.Json;

using Api.Infrastructure.Configuration.Core;
using Api.Infrastructure.Data.EntityFramework.AppConfiguration;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupConfigurationExtensions
{
    public static IHostBuilder ConfigureAppConfigurations(this IHostBuilder host)
    {
        host.ConfigureAppConfiguration((context, builder) =>
        {
            var env = context.HostingEnvironment.EnvironmentName;
            // Building here gives a snapshot of only the sources added before this callback runs,
            // so Configuration:Sources must come from files registered earlier.
            var config = builder.Build();
            var configurationSources = config.GetSection("Configuration:Sources").GetChildren();
            foreach (var configItem in configurationSources)
            {
                var applicationId = configItem["ApplicationId"] ?? string.Empty;
                var storageProvider = configItem["Storage:Provider"];
                if (storageProvider == "EntityFramework")
                {
                    var optionsAction = GetEntityFrameworkConfiguration(configItem);
                    // The file is read from the process working directory and parsed with no path,
                    // so the whole file's raw JSON is passed on. A missing file throws here,
                    // unlike the optional health files added elsewhere.
                    var healthRoute = JsonFileContent("appsettings.healthz.json");
                    var healthRouteValues = JsonConfigurationParser.FromJsonString(healthRoute);
                    builder.AddEntityFramework(optionsAction, applicationId + ":" + env, null, healthRouteValues);
                }
                else
                {
                    throw new NotSupportedException("Configuration Storage Provider Not Supported: " + storageProvider);
                }
            }
        });

        return host;
    }

    private static string JsonFileContent(string fileName, string path = null)
    {
        var fileText = File.ReadAllText(fileName);
        var documentOptions = JsonConfigurationParser.JsonDocumentOptions;
        using var tags = JsonDocument.Parse(fileText, documentOptions);

        if (string.IsNullOrWhiteSpace(path))
        {
            return tags.RootElement.GetRawText();
        }

        // Wraps the value found at a colon path back inside its parent objects: for path "A:B" and
        // a file {"A":{"B":1}} the result is { "A": { "B": 1 } }. A segment that is not present
        // makes GetProperty throw KeyNotFoundException.
        var arr = path.Split(":", StringSplitOptions.RemoveEmptyEntries);
        var parsed = tags.RootElement.GetProperty(arr[0]);
        var tagRouteArr = "{ \"" + arr[0] + "\": ";
        var tagRouteArrClose = " }";

        for (var i = 1; i < arr.Length; i++)
        {
            tagRouteArr = tagRouteArr + "{ \"" + arr[i] + "\": ";
            tagRouteArrClose = tagRouteArrClose + " }";
            parsed = parsed.GetProperty(arr[i]);
        }

        return $"{tagRouteArr}{parsed}{tagRouteArrClose}";
    }


    /// <summary>
    ///  Gets the entity framework configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <returns><see cref="Action{DbContextOptionsBuilder}" />.</returns>
    private static Action<DbContextOptionsBuilder> GetEntityFrameworkConfiguration(this IConfigurationSection configuration)
    {
        var connectionString = configuration["Storage:ConnectionString"];
        var storageType = configuration["Storage:Type"];
        var storageScheme = configuration["Storage:Scheme"];
        // The storage type is checked inside the delegate, so an unsupported type throws only when
        // the options are applied, not when this method returns. The values sql and sqlserver
        // match in any letter case and get one retry on transient failures.
        Action<DbContextOptionsBuilder> databaseStorage = option =>
        {
            if (storageType.ToLower() == "sql" || storageType.ToLower() == "sqlserver")
            {
                option.UseSqlServer(connectionString, sqlOption => { sqlOption.EnableRetryOnFailure(1); });
            }
            else
            {
                throw new NotSupportedException("Storage Type Not Supported: " + storageType);
            }
        };

        return databaseStorage;
    }
}
