/*
 * Registers the application's health checks and the settings files that feed them. The check
 * builder is configured from the Healthz section and gets an always-healthy Self check and a ping
 * check before Build completes the registration.
 */
using Api.Infrastructure.HealthChecks;
using Api.Infrastructure.HealthChecks.HealthChecks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Api.Infrastructure.Core;

namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupHealthExtensions
{
    /// <summary>
    /// Add application-layer health checks to the specified <see cref="IServiceCollection" />
    /// </summary>
    /// <param name="services">Services.</param>

    public static IServiceCollection AddAppHealthChecks(this IServiceCollection services, IConfiguration configuration)
    {
        services
            .AddAppHealthCheck()
            .CreateHealthEndpointPerTag()
            .CreateHealthEndpointPerHealthCheckItem()
            .AddAppSettingsDataSource(configuration.GetSection("Healthz"))
            .AddInlineCodeHealthCheck("Self", (_, _, _) => Task.FromResult(HealthCheckResult.Healthy()), "Api.Facility.Processor", default, new[] { "live", "ready", "api" })
            .AddHealthCheckItem(new PingHealthCheckItem
            {
                Group = "Availability",
                Name = "InternetConnectivity",
                Tags = new[] { "live", "network" },
                Host = configuration["Availability:PingHost"]
            })
            .Build();

        return services;
    }


    public static IHostBuilder ConfigureAppHealthCheck(this IHostBuilder host)
    {
        host.ConfigureAppConfiguration((h, c) =>
            c
                .AddJsonFile("appsettings.healthz.json", optional: true)
                .AddJsonFile("appsettings.healthz." + h.HostingEnvironment.EnvironmentName + ".json", optional: true)
        );

        return host;
    }
}
