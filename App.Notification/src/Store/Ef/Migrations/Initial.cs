/*
 * EF Core migration for AnnouncementDbContext on the MySQL provider. Up sets utf8mb4 as the
 * database character set and creates the announcements table. Down drops that table.
 * BuildTargetModel records the resulting model for later migrations to compare against. The key is
 * a caller-supplied string rather than a generated value, and the four audit columns for who
 * created and last changed a row are required.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace App.Notification.Store.Ef.Migrations
{
    /// <summary>
    /// EF orders migrations by the id given in the Migration attribute, so the timestamp prefix
    /// decides where this one runs.
    /// </summary>
    [DbContext(typeof(AnnouncementDbContext))]
    [Migration("20230905120000_Initial")]
    public class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The character set is set on the database first, so the table and columns created
            // after it default to utf8mb4.
            migrationBuilder.AlterDatabase()
                .Annotation("MySql:CharSet", "utf8mb4");

            // Only id, publish_date, is_published, the audit columns and is_removed are NOT NULL.
            // Title, body, priority, subject and type may be null.
            migrationBuilder.CreateTable(
                name: "announcements",
                columns: table => new
                {
                    id = table.Column<string>(type: "varchar(36)", maxLength: 36, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    title = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    html_body = table.Column<string>(type: "longtext", nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    priority = table.Column<string>(type: "varchar(15)", maxLength: 15, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    priority_title = table.Column<string>(type: "varchar(30)", maxLength: 30, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    subject = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    subject_id = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    type = table.Column<string>(type: "varchar(20)", maxLength: 20, nullable: true)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    publish_date = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    is_published = table.Column<bool>(type: "tinyint(1)", nullable: false),
                    created_by = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    created_by_display_name = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    created_on = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    last_modified_by = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    last_modified_by_display_name = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: false)
                        .Annotation("MySql:CharSet", "utf8mb4"),
                    last_modified_on = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    is_removed = table.Column<bool>(type: "tinyint(1)", nullable: false)
                },
                constraints: table =>
                {
                    // id is the only key. No other unique constraint or index is created on this
                    // table.
                    table.PrimaryKey("pk_announcements", x => x.id);
                })
                .Annotation("MySql:CharSet", "utf8mb4");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes all announcements and their primary key.
            migrationBuilder.DropTable(
                name: "announcements");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The 64-character limit matches MySQL's identifier length. Longer generated names
            // would be shortened.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 64);

            modelBuilder.Entity("App.Notification.Entities.AnnouncementEntity", b =>
                {
                    // A string key has no ValueGeneratedOnAdd here, so EF creates no value for it,
                    // and each announcement must be given an id of at most 36 characters before it
                    // is saved.
                    b.Property<string>("Id")
                        .HasMaxLength(36)
                        .HasColumnType("varchar(36)")
                        .HasColumnName("id");

                    // The audit name and display-name columns are required. A null value is
                    // rejected on save, but an empty string is accepted.
                    b.Property<string>("CreatedBy")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("created_by");

                    b.Property<string>("CreatedByDisplayName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("created_by_display_name");

                    // CreatedOn and LastModifiedOn are non-nullable, so every row carries both
                    // times. datetime(6) keeps microsecond precision.
                    b.Property<DateTime>("CreatedOn")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("created_on");

                    // HtmlBody is longtext with no length limit, unlike the other text properties.
                    b.Property<string>("HtmlBody")
                        .HasColumnType("longtext")
                        .HasColumnName("html_body");

                    // IsPublished and IsRemoved are non-nullable bools stored as tinyint(1). A new
                    // row gets whatever the entity holds when it is saved.
                    b.Property<bool>("IsPublished")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_published");

                    b.Property<bool>("IsRemoved")
                        .HasColumnType("tinyint(1)")
                        .HasColumnName("is_removed");

                    b.Property<string>("LastModifiedBy")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("last_modified_by");

                    b.Property<string>("LastModifiedByDisplayName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("last_modified_by_display_name");

                    b.Property<DateTime>("LastModifiedOn")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("last_modified_on");

                    // Priority and PriorityTitle are stored as separate strings of at most 15 and
                    // 30 characters.
                    b.Property<string>("Priority")
                        .HasMaxLength(15)
                        .HasColumnType("varchar(15)")
                        .HasColumnName("priority");

                    b.Property<string>("PriorityTitle")
                        .HasMaxLength(30)
                        .HasColumnType("varchar(30)")
                        .HasColumnName("priority_title");

                    // PublishDate is required even for announcements that are not yet published.
                    b.Property<DateTime>("PublishDate")
                        .HasColumnType("datetime(6)")
                        .HasColumnName("publish_date");

                    b.Property<string>("Subject")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("subject");

                    // SubjectId is a free string of at most 50 characters. No relationship is
                    // defined for it.
                    b.Property<string>("SubjectId")
                        .HasMaxLength(50)
                        .HasColumnType("varchar(50)")
                        .HasColumnName("subject_id");

                    b.Property<string>("Title")
                        .HasMaxLength(100)
                        .HasColumnType("varchar(100)")
                        .HasColumnName("title");

                    b.Property<string>("Type")
                        .HasMaxLength(20)
                        .HasColumnType("varchar(20)")
                        .HasColumnName("type");

                    // The key name repeats pk_announcements from Up, keeping the snapshot and the
                    // schema in step.
                    b.HasKey("Id")
                        .HasName("pk_announcements");

                    // The null schema argument leaves the table without a schema qualifier.
                    b.ToTable("announcements", (string)null);
                });
        }
    }
}
