using Microsoft.EntityFrameworkCore;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Stores
{
    // Inside the namespace, so Client means the entity rather than the Caldato.Client namespace.
    using IdentityServer4.EntityFramework.Entities;

    /// <summary>
    /// Clients of the sign-in service with their properties, claims and secrets; the tables come
    /// from sql/schema.sql, not from migrations.
    /// </summary>
    public class AppConfigurationDbContext : DbContext
    {
        public AppConfigurationDbContext(DbContextOptions<AppConfigurationDbContext> options) : base(options)
        {
        }

        public DbSet<Client> Clients { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Only properties, claims and secrets are read here; the other client lists stay unmapped.
            modelBuilder.Entity<Client>(b =>
            {
                b.Ignore(x => x.AllowedGrantTypes);
                b.Ignore(x => x.RedirectUris);
                b.Ignore(x => x.PostLogoutRedirectUris);
                b.Ignore(x => x.AllowedScopes);
                b.Ignore(x => x.IdentityProviderRestrictions);
                b.Ignore(x => x.AllowedCorsOrigins);
            });
        }
    }
}
