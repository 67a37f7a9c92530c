using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Stores
{
    /// <summary>
    /// Users and their claims in the identity store the sign-in service owns; the tables come from
    /// sql/schema.sql, not from migrations.
    /// </summary>
    public class AppIdentityDbContext : DbContext
    {
        public AppIdentityDbContext(DbContextOptions<AppIdentityDbContext> options) : base(options)
        {
        }

        public DbSet<AppUser> Users { get; set; }

        public DbSet<AppUserClaim> UserClaims { get; set; }
    }
}
