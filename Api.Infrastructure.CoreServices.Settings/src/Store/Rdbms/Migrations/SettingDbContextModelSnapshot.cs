/*
 * Holds EF Core's record of the current SettingDbContext model. When a new migration is added, EF
 * compares the context's model with this one to work out the schema changes. It describes the same
 * table as the Initial migration's target model.
 */
namespace Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

[DbContext(typeof(SettingDbContext))]
class SettingDbContextModelSnapshot : ModelSnapshot
{
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        modelBuilder
            .HasAnnotation("ProductVersion", "7.0.2")
            .HasAnnotation("Relational:MaxIdentifierLength", 64);

        modelBuilder.Entity("Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Models.Setting", b =>
        {
            b.Property<string>("Key")
                .HasMaxLength(100)
                .HasColumnType("varchar(100)")
                .HasColumnName("key");

            b.Property<string>("Value")
                .IsRequired()
                .HasColumnType("longtext")
                .HasColumnName("value");

            b.HasKey("Key")
                .HasName("pk_settings");

            b.ToTable("settings", (string)null);
        });
    }
}
