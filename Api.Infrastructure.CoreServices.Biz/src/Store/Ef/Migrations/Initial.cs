/*
 * Creates the MySQL schema for workflow approval: Up builds the workflow_definitions and
 * workflow_instances tables, Down drops them, and BuildTargetModel records the entity model those
 * tables correspond to. Every text column and both tables carry the utf8mb4 character set.
 * Definitions are keyed by name and instances by a 40-character id. An instance refers to a
 * definition only through its workflow_name text, and no foreign key joins the two tables. The
 * model described in BuildTargetModel stays identical to
 * WorkflowDbContextModelSnapshot.BuildModel, since both describe the same schema state.
 */
namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <summary>
/// The DbContext attribute ties this migration to WorkflowDbContext. The Migration attribute's id
/// fixes its place in the order in which EF applies migrations and records them in its history
/// table.
/// </summary>
[DbContext(typeof(WorkflowDbContext))]
[Migration("20230912100000_Initial")]
public class Initial : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Sets the database default character set before any table exists, so the default agrees
        // with the per-table and per-column utf8mb4 annotations below. utf8mb4 stores any Unicode
        // character, including four-byte ones.
        migrationBuilder.AlterDatabase()
            .Annotation("MySql:CharSet", "utf8mb4");

        // Holds one row per workflow definition. steps is longtext, so the step list has no length
        // cap here, while the name and final state columns are capped at 50 characters. is_active
        // is non-null, so every definition must state whether it is active.
        migrationBuilder.CreateTable(
            name: "workflow_definitions",
            columns: table => new
            {
                name = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                steps = table.Column<string>(type: "longtext", nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                final_state_name = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                final_state_title = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                is_active = table.Column<bool>(type: "tinyint(1)", nullable: false)
            },
            constraints: table =>
            {
                // The primary key on name makes definition names unique, so inserting a second
                // definition with an existing name fails.
                table.PrimaryKey("pk_workflow_definitions", x => x.name);
            })
            .Annotation("MySql:CharSet", "utf8mb4");

        // Holds one row per workflow instance. Only title, comments, assignee_claim_value,
        // approval_history and is_approved are nullable; every other column, including the six
        // audit columns and is_removed, must be set on insert. Because is_approved is a nullable
        // tinyint(1), it can store three states: null, false and true. The datetime(6) columns
        // keep microseconds.
        migrationBuilder.CreateTable(
            name: "workflow_instances",
            columns: table => new
            {
                id = table.Column<string>(type: "varchar(40)", unicode: false, maxLength: 40, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                workflow_name = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                subject = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                subject_id = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                title = table.Column<string>(type: "varchar(100)", maxLength: 100, nullable: true)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                comments = table.Column<string>(type: "varchar(300)", maxLength: 300, nullable: true)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                due_date = table.Column<DateTime>(type: "datetime(6)", nullable: false),
                state_name = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                state_title = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: false)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                assignee_claim_value = table.Column<string>(type: "varchar(50)", maxLength: 50, nullable: true)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                approval_history = table.Column<string>(type: "longtext", nullable: true)
                    .Annotation("MySql:CharSet", "utf8mb4"),
                is_completed = table.Column<bool>(type: "tinyint(1)", nullable: false),
                is_approved = table.Column<bool>(type: "tinyint(1)", nullable: true),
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
                // id is declared with unicode: false and a 40-character cap, and as the only key
                // it must be unique per instance.
                table.PrimaryKey("pk_workflow_instances", x => x.id);
            })
            .Annotation("MySql:CharSet", "utf8mb4");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // No foreign key links the two tables, so the order of these two drops does not matter;
        // Down removes every definition and instance row.
        migrationBuilder.DropTable(
            name: "workflow_definitions");

        migrationBuilder.DropTable(
            name: "workflow_instances");
    }

    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // 64 is the MySQL limit on identifier length, so EF keeps the constraint and index names
        // it builds within 64 characters.
        modelBuilder
            .HasAnnotation("ProductVersion", "9.0.0")
            .HasAnnotation("Relational:MaxIdentifierLength", 64);

        // Entities are named by their full type name given as a string, so renaming or moving the
        // model class changes the entity name that EF compares.
        modelBuilder.Entity("Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models.WorkflowDefinition", b =>
            {
                // Name has no IsRequired call, yet HasKey below makes it required, which matches
                // the non-null name column.
                b.Property<string>("Name")
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("name");

                b.Property<string>("FinalStateName")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("final_state_name");

                b.Property<string>("FinalStateTitle")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("final_state_title");

                b.Property<bool>("IsActive")
                    .HasColumnType("tinyint(1)")
                    .HasColumnName("is_active");

                // Steps is mapped as a required string in longtext, so whatever the entity keeps
                // there reaches the database as text.
                b.Property<string>("Steps")
                    .IsRequired()
                    .HasColumnType("longtext")
                    .HasColumnName("steps");

                // The key name agrees with the constraint name pk_workflow_definitions used in
                // CreateTable.
                b.HasKey("Name")
                    .HasName("pk_workflow_definitions");

                // The second argument is the schema; null keeps the table in the connection's
                // default database.
                b.ToTable("workflow_definitions", (string)null);
            });

        // After the key, properties are listed in name order rather than column order; the column
        // order of the table comes from CreateTable.
        modelBuilder.Entity("Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models.WorkflowInstance", b =>
            {
                b.Property<string>("Id")
                    .HasMaxLength(40)
                    .IsUnicode(false)
                    .HasColumnType("varchar(40)")
                    .HasColumnName("id");

                // ApprovalHistory, AssigneeClaimValue, Comments and Title have no IsRequired call,
                // which matches the nullable columns created in Up.
                b.Property<string>("ApprovalHistory")
                    .HasColumnType("longtext")
                    .HasColumnName("approval_history");

                b.Property<string>("AssigneeClaimValue")
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("assignee_claim_value");

                b.Property<string>("Comments")
                    .HasMaxLength(300)
                    .HasColumnType("varchar(300)")
                    .HasColumnName("comments");

                // The six audit properties match the fields of SimpleAuditableEntity in name, and
                // the string ones also match in their 100-character cap.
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

                b.Property<DateTime>("CreatedOn")
                    .HasColumnType("datetime(6)")
                    .HasColumnName("created_on");

                b.Property<DateTime>("DueDate")
                    .HasColumnType("datetime(6)")
                    .HasColumnName("due_date");

                // bool? makes IsApproved optional, matching the nullable is_approved column, while
                // IsCompleted and IsRemoved are plain bool and therefore required.
                b.Property<bool?>("IsApproved")
                    .HasColumnType("tinyint(1)")
                    .HasColumnName("is_approved");

                b.Property<bool>("IsCompleted")
                    .HasColumnType("tinyint(1)")
                    .HasColumnName("is_completed");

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

                b.Property<string>("StateName")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("state_name");

                b.Property<string>("StateTitle")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("state_title");

                b.Property<string>("Subject")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("subject");

                b.Property<string>("SubjectId")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("subject_id");

                b.Property<string>("Title")
                    .HasMaxLength(100)
                    .HasColumnType("varchar(100)")
                    .HasColumnName("title");

                b.Property<string>("WorkflowName")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("varchar(50)")
                    .HasColumnName("workflow_name");

                b.HasKey("Id")
                    .HasName("pk_workflow_instances");

                b.ToTable("workflow_instances", (string)null);
            });
    }
}
