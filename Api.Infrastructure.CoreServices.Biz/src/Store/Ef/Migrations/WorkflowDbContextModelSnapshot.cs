/*
 * Describes the complete workflow model as EF currently knows it: the workflow_definitions and
 * workflow_instances entities with their columns, lengths, nullability and key names. When a
 * migration is added, EF builds this model, compares it with WorkflowDbContext and emits
 * operations only for the differences. Its contents equal Initial.BuildTargetModel, so the
 * snapshot reflects exactly the schema that Initial creates.
 */
namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef.Migrations;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

/// <summary>
/// Snapshot of the current model. EF compares it against WorkflowDbContext to generate the next
/// migration.
/// </summary>
[DbContext(typeof(WorkflowDbContext))]
class WorkflowDbContextModelSnapshot : ModelSnapshot
{
    /// <summary>
    /// Anything changed here changes what the next migration assumes the database already contains.
    /// An edit that disagrees with the real schema therefore leads to missing or duplicate
    /// operations.
    /// </summary>
    protected override void BuildModel(ModelBuilder modelBuilder)
    {
        // The 64-character identifier limit applies to every constraint and index name EF derives
        // for these tables.
        modelBuilder
            .HasAnnotation("ProductVersion", "9.0.0")
            .HasAnnotation("Relational:MaxIdentifierLength", 64);

        // The entity is keyed by its full type name as a string, so a renamed or moved class
        // appears to EF as one entity removed and another added.
        modelBuilder.Entity("Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models.WorkflowDefinition", b =>
            {
                // The 50-character cap on Name equals the cap on WorkflowName below, so any
                // definition name fits in an instance row.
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

                // Steps has no HasMaxLength, which leaves it as uncapped longtext.
                b.Property<string>("Steps")
                    .IsRequired()
                    .HasColumnType("longtext")
                    .HasColumnName("steps");

                // EF compares this name with the database's existing pk_workflow_definitions
                // constraint.
                b.HasKey("Name")
                    .HasName("pk_workflow_definitions");

                b.ToTable("workflow_definitions", (string)null);
            });

        modelBuilder.Entity("Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models.WorkflowInstance", b =>
            {
                // Id is the only key of instances and holds at most 40 non-Unicode characters.
                b.Property<string>("Id")
                    .HasMaxLength(40)
                    .IsUnicode(false)
                    .HasColumnType("varchar(40)")
                    .HasColumnName("id");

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

                // The nullable IsApproved allows null, false or true, while IsCompleted and
                // IsRemoved are required.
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

                // A null schema places the table in the default database of the connection.
                b.ToTable("workflow_instances", (string)null);
            });
    }
}
