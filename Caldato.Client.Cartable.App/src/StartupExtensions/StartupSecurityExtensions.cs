/*
 * Adds the security and security.auth settings files, shared ones first and then per environment,
 * so environment values override shared ones; every file is optional.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;


namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupSecurityExtensions
{
    public static IHostBuilder ConfigureAppSecurity(this IHostBuilder host)
    {
        host.ConfigureAppConfiguration((h, c) =>
            c
                .AddJsonFile("appsettings.security.json", optional: true)
                .AddJsonFile("appsettings.security.auth.json", optional: true)
                .AddJsonFile("appsettings.security." + h.HostingEnvironment.EnvironmentName + ".json", optional: true)
                .AddJsonFile("appsettings.security.auth." + h.HostingEnvironment.EnvironmentName + ".json", optional: true)
            );

        return host;
    }
}
