/*
 * EF Core context exposing the settings rows, with Key as a primary key limited to 100 characters.
 */
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Models;
using Microsoft.EntityFrameworkCore;

namespace Api.Infrastructure.CoreServices.Settings.Store.Rdbms;

public class SettingDbContext : DbContext
{
  public SettingDbContext(DbContextOptions<SettingDbContext> dbContextOptions) : base(dbContextOptions)
  {
  }

  public DbSet<Setting> Settings { get; set; }

  protected override void OnModelCreating(ModelBuilder builder)
  {
    base.OnModelCreating(builder);
    builder.Entity<Setting>(b =>
    {
      b.HasKey(x => x.Key);
      // Composed subject keys such as "user:{name}:{key}" count toward this limit.
      b.Property(x => x.Key).HasMaxLength(100);
    });
  }
}
