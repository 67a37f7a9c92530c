/*
 * Registers the batch context on MySQL and BatchManager for dependency injection, as a single
 * extension call on the service collection.
 */
using App.IbanInquiry.Iban.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;

namespace App.IbanInquiry.Iban
{
    public static class IbanStartupExtensions //Nothing to do with ASP.NET for this function
    {
        public static IServiceCollection AddIbanInquiryService(this IServiceCollection services, string connectionString)
        {
            // Migrations are looked up in this assembly and tracked in the _ef_migrations history
            // table.
            var assemblyName = typeof(IbanStartupExtensions).Assembly.FullName;

            // AutoDetect connects to the server to read its version, and snake-case naming maps
            // names such as ClientId to client_id.
            services.AddDbContext<BatchIbanInquiryDbContext>(
                x => x.UseMySql(connectionString,
                                    ServerVersion.AutoDetect(connectionString),
                                    o => o.MigrationsAssembly(assemblyName)
                                        .MigrationsHistoryTable("_ef_migrations")
                                    )
                                    .UseSnakeCaseNamingConvention()
                                    .EnableDetailedErrors()
                                    );

            // Scoped matches the context's default lifetime, so each scope gets its own manager
            // and context.
            services.AddScoped<BatchManager>();
            return services;
        }
    }

}
