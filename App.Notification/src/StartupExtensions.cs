/*
 * Wires announcement storage into the host. AddAnnouncementServices registers the MySQL-backed
 * context and the service. UseAnnouncementServices must run after the service provider is built,
 * and it applies pending migrations before startup continues.
 */
using System.Threading.Tasks;
using App.Notification.Store.Ef;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace App.Notification;

public static class StartupExtensions
{
    public static IServiceCollection AddAnnouncementServices(this IServiceCollection services, string connectionString)
    {
        // Migrations are looked up in this assembly, and their history is kept in the
        // _ef_migrations table.
        var assemblyName = typeof(StartupExtensions).Assembly.FullName;

        services.AddDbContext<AnnouncementDbContext>(x =>
                x.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString),
                        o => { o.MigrationsAssembly(assemblyName).MigrationsHistoryTable("_ef_migrations"); })
                    .UseSnakeCaseNamingConvention()
                    .EnableDetailedErrors(),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped
        );

        // These are two separate registrations. Resolving the interface and the class gives
        // different service instances, which share the one scoped context within a scope.
        services.AddScoped<IAnnouncementService, AnnouncementService>();
        services.AddScoped<AnnouncementService>();
        return services;
    }

    public static IApplicationBuilder UseAnnouncementServices(this IApplicationBuilder app)
    {
        // The scope, and this context, are disposed once the migration has run.
        using var scope = app.ApplicationServices.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<AnnouncementDbContext>();

        // Blocks startup until migrations finish. A failed migration surfaces here as an exception
        // and stops the app's setup.
        Task.Run(() => dbContext.Database.MigrateAsync()).Wait();
        
        return app;
    }
}
