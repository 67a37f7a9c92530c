/*
 * Entity Framework context for workflow definitions and instances. The step, history and claim
 * types are excluded as entities and mapped inside their owner's row through HasJsonConversion.
 * Steps and approval history are therefore read and written as one property value along with the
 * row.
 */
using System.Text.Json;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Api.Infrastructure.Data.EntityFramework.Core;
using Api.Infrastructure.Data.EntityFramework.ValueConverters;
using Api.Infrastructure.Security.Auth;
using Microsoft.EntityFrameworkCore;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;

public class WorkflowDbContext : DbContextBase<WorkflowDbContext>
{
    public DbSet<WorkflowDefinition> WorkflowDefinitions { get; set; }
    public DbSet<WorkflowInstance> WorkflowInstances { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.Ignore<ApprovalHistoryItem>();
        builder.Ignore<ApproverDefinitionStep>();
        builder.Ignore<ClaimValue>();

        builder.Entity<WorkflowDefinition>(b =>
        {
            // Name is the key, so each workflow name maps to at most one definition, up to 50
            // characters long.
            b.HasKey(x => x.Name);
            b.Property(x => x.Name).HasMaxLength(50).IsRequired();
            b.Property(x => x.Steps).HasJsonConversion().IsRequired();
            b.Property(x => x.FinalStateName).HasMaxLength(50).IsRequired();
            b.Property(x => x.FinalStateTitle).HasMaxLength(50).IsRequired();
        });

        builder.Entity<WorkflowInstance>(b =>
        {
            b.HasKey(x => x.Id);
            // The default Id, a GUID string, is 36 ASCII characters, which fits the 40-character
            // non-Unicode column.
            b.Property(x => x.Id).HasMaxLength(40).IsUnicode(false).IsRequired();
            b.Property(x => x.StateName).HasMaxLength(50).IsRequired();
            b.Property(x => x.StateTitle).HasMaxLength(50).IsRequired();
            // AssigneeClaimValue is left optional, because the manager sets it to null on
            // rejection and at the final state.
            b.Property(x => x.AssigneeClaimValue).HasMaxLength(50);
            b.Property(x => x.Subject).HasMaxLength(50).IsRequired();
            b.Property(x => x.SubjectId).HasMaxLength(50).IsRequired();
            b.Property(x => x.Title).HasMaxLength(100);
            b.Property(x => x.Comments).HasMaxLength(300);
            b.Property(x => x.ApprovalHistory).HasJsonConversion();
            b.Property(x => x.IsCompleted).IsRequired();
            b.Property(x => x.IsApproved);
            b.Property(x => x.WorkflowName).HasMaxLength(50).IsRequired();
        });

        base.OnModelCreating(builder);
    }

    public WorkflowDbContext(DbContextOptions<WorkflowDbContext> options, ICurrentUserInfoAccessor currentUserInfoAccessor, IServiceProvider serviceProvider) : base(options, currentUserInfoAccessor, serviceProvider)
    {
    }
}
