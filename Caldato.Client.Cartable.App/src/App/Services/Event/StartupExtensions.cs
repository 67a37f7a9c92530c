/*
 * Registers a scoped event publisher and a MySQL event store with the service container.
 * AddCoreEventService is followed by AddDbContextStore, which sets up AppEventDbContext with a
 * fixed MariaDB version, migrations kept in this assembly and retries on transient failures.
 */
using Api.Infrastructure.EventServices;
using Api.Infrastructure.EventServices.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;

namespace Caldato.Client.Cartable.App.App.Services.Event
{
    public static class StartupExtensions
    {
        /// <summary>
        /// Registers the publisher and the event store on MariaDB 10.4.17 via the Pomelo provider.
        /// </summary>
        public static IServiceCollection AddAppEventService(this IServiceCollection services,string connectionString 
        )
        {
            
            services.AddScoped<IEventPublisher,EventPublisher>();
            
            services.AddCoreEventService()
                .AddDbContextStore<AppEventDbContext>(db =>
                {
                    // The server version is given rather than detected, so no connection is opened
                    // while registering. Names with a schema are folded into table names, so table
                    // event in schema app becomes app_event.
                    db.UseMySql(
                        connectionString,
                        new MariaDbServerVersion(new System.Version(10, 4, 17)),
                        mySqlOptions =>
                            mySqlOptions
                                .MigrationsAssembly(typeof(StartupExtensions)
                                    .Assembly
                                    .FullName)
                                .MigrationsHistoryTable("_migrations")
                                .SchemaBehavior(
                                    MySqlSchemaBehavior.Translate,
                                    (schema, name) => $"{schema}_{name}")
                                .EnableRetryOnFailure()

                    );
                    // Snake case maps a property such as SubjectId to a subject_id column.
                    db.UseSnakeCaseNamingConvention().EnableDetailedErrors();
                });

            return services;
            
        }
    }
}
