/*
 * Boots the web application. A Serilog logger is set up first so startup messages reach the
 * console and a daily rolling file. Then a generic host is built with Kestrel and the Startup
 * class, and it runs until shutdown. CreateHostBuilder is public and static, so the host can be
 * built apart from Main; it applies the four Configure* extensions to the builder before returning
 * it.
 */
using System;
using Api.Infrastructure.Security.Features.Options;
using Api.Infrastructure.Startup;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Caldato.Client.Cartable.App.Infrastructure.Startup;
using Caldato.Client.Cartable.App.StartupExtensions;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;

namespace Caldato.Client.Cartable.App;

#nullable disable
public class Program
{
    public static void Main(string[] args)
    {
        // This logger is assigned before the host is built, so anything logged while the host is
        // being constructed has somewhere to go. The file sink rolls daily and adds the date after
        // the startup- prefix.
        Log.Logger = new LoggerConfiguration()
                     .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message} {NewLine}{Properties} {NewLine}{Exception}{NewLine}",
                                      theme: SystemConsoleTheme.Literate)
                     .WriteTo.File("App_Data/Logs/startup-.log",
                                   outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message} {NewLine}{Properties} {NewLine}{Exception}{NewLine}",
                                   rollingInterval: RollingInterval.Day)
                     .CreateLogger();

        CreateHostBuilder(args)
            .Build()
            .Run();
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        var builder = Host.CreateDefaultBuilder(args)
                          .ConfigureWebHostDefaults(webBuilder =>
                                                    {
                                                        webBuilder.UseStartup<Startup>()
                                                                  .UseKestrel();
                                                    });

        builder.ConfigureAppLogging();
        builder.ConfigureAppSecurity();
        builder.ConfigureAppHealthCheck();
        builder.ConfigureAppConfigurations();

        return builder;
    }
}
