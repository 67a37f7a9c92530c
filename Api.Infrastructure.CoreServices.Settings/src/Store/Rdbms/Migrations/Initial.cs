/*
 * Migration that creates the settings table for SettingDbContext: Up makes it, Down drops it, and
 * BuildTargetModel records the model this migration brings the database to. The annotations are
 * MySQL-specific and set the utf8mb4 character set on the database, the table and both columns.
 */
namespace Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

/// <summary>
/// The Migration id is what EF records in its history table once this migration is applied.
/// </summary>
[DbContext(typeof(SettingDbContext))]
[Migration("20230911154453_Initial")]
public class Initial : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AlterDatabase(null, null)
            .Annotation("MySql:CharSet", "utf8mb4");

        // Key is a varchar(100) primary key, matching the 100-character limit in SettingDbContext;
        // value is longtext and non-null.
        migrationBuilder.CreateTable(
                name: "settings",
                columns: table => new
                {
                    key = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    value = table.Column<string>(type: "longtext", nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4")
                },
                constraints: table =>
                {
                    table.PrimaryKey("pk_settings", x => x.key);
                })
            .Annotation("MySql:CharSet", "utf8mb4");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table removes every stored setting.
        migrationBuilder.DropTable(
            name: "settings");
    }

    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // Relational:MaxIdentifierLength 64 is MySQL's identifier length limit.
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
