/*
 * EF Core migration for AppEventDbContext. Up creates the events table with an auto-increment
 * bigint key and separate indexes on subject and subject_id. Down drops the table. Unlike the
 * other migrations here, it sets no character-set annotations, so the columns take the database or
 * table defaults.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Caldato.Client.Cartable.App.App.Services.Event.Data.Migrations
{
    /// <summary>
    /// Creates the events table as the model snapshot describes it.
    /// </summary>
    [DbContext(typeof(AppEventDbContext))]
    [Migration("20230201000000_Initial")]
    public class Initial : Migration
    {
        /// <summary>
        /// Event type, subject and subject_id are required. Target, category, payload, actor and
        /// status fields may be null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The identifier-like columns are flagged unicode: false for the provider. Title,
            // category_title, description and occured_by_display_name carry no flag, so they can
            // hold display text.
            migrationBuilder.CreateTable(
                name: "events",
                columns: table => new
                {
                    id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    event_type = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: false),
                    subject = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: false),
                    subject_id = table.Column<string>(type: "varchar(36)", unicode: false, maxLength: 36, nullable: false),
                    target = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    target_id = table.Column<string>(type: "varchar(36)", unicode: false, maxLength: 36, nullable: true),
                    category_id = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    category_title = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: true),
                    title = table.Column<string>(type: "varchar(300)", maxLength: 300, nullable: false),
                    description = table.Column<string>(type: "longtext", nullable: true),
                    payload_json = table.Column<string>(type: "longtext", nullable: true),
                    payload_data_type = table.Column<string>(type: "varchar(1000)", unicode: false, maxLength: 1000, nullable: true),
                    occured_on = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                    occured_by = table.Column<string>(type: "varchar(100)", unicode: false, maxLength: 100, nullable: true),
                    occured_by_display_name = table.Column<string>(type: "varchar(300)", maxLength: 300, nullable: true),
                    status = table.Column<string>(type: "varchar(50)", unicode: false, maxLength: 50, nullable: true)
                },
                constraints: table =>
                {
                    // The key id uses the identity strategy, so the database assigns ascending
                    // numbers on insert and callers leave id unset.
                    table.PrimaryKey("pk_events", x => x.id);
                });

            // These are two single-column, non-unique indexes. A query filtering on both subject
            // and subject_id can use only one of them.
            migrationBuilder.CreateIndex(
                name: "ix_events_subject",
                table: "events",
                column: "subject");

            migrationBuilder.CreateIndex(
                name: "ix_events_subject_id",
                table: "events",
                column: "subject_id");
        }

        /// <summary>
        /// Dropping the table removes the events along with both indexes and the primary key.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "events");
        }
    }
}
