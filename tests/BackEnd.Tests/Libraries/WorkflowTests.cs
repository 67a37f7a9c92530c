/*
 * Drives the approval workflow manager through a two-step chain. A definition is saved with alice
 * and then bob as required claim values. Instances are started as one user and decided as others
 * via fx.As. The tests check step-by-step approval, who may decide, how rejection ends an
 * instance, and what re-saving or deactivating a definition does to existing instances. Every
 * decision goes through Decide, which must save the instance returned by MakeApprovalAsync for the
 * change to persist.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class WorkflowTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    /// <summary>
    /// Resolves a new manager from the fixture on every access; code that must use one manager for
    /// several calls copies it to a local first.
    /// </summary>
    private ApprovalWorkflowManager Manager => fx.Get<ApprovalWorkflowManager>();

    /// <summary>Saves a two-step chain, alice then bob, under a new name.</summary>
    private async Task<string> SaveChain(bool isActive = true)
    {
        // A unique name keeps instances of earlier chains out of the name filters used below.
        var name = LibraryFixture.NewId();
        await Manager.SaveWorkflowDefinitionAsync(new WorkflowDefinition
        {
            Name = name, IsActive = isActive, FinalStateName = "approved", FinalStateTitle = "Approved",
            Steps = new()
            {
                new() { Order = 1, StateName = "s1", StateTitle = "Step 1", RequiredClaim = new() { ClaimType = "sub", Value = "alice" } },
                new() { Order = 2, StateName = "s2", StateTitle = "Step 2", RequiredClaim = new() { ClaimType = "sub", Value = "bob" } },
            }
        });
        return name;
    }

    private async Task<WorkflowInstance> Decide(string user, string instanceId, bool isApproved)
    {
        // Switches the acting user before the decision, since the manager judges the decider by
        // the current user.
        fx.As(user);
        // The same manager must both make and save the decision.
        var manager = Manager;
        // Throws InvalidOperationException when the acting user is not the current assignee, the
        // instance is completed, or the id is unknown.
        var wi = await manager.MakeApprovalAsync(instanceId, isApproved);
        await manager.SaveWorkflow(wi);
        return wi;
    }

    [Fact]
    public async Task Chain_is_saved_and_its_instance_approved_step_by_step_until_it_completes()
    {
        var name = await SaveChain();
        var wd = await Manager.GetWorkflowDefinitionAsync(name);
        Assert.True(wd.IsActive);
        // Steps come back in Order, so the claim values read alice then bob.
        Assert.Equal(new[] { "alice", "bob" }, wd.Steps.Select(x => x.RequiredClaim.Value));

        fx.As("carol");
        var subjectId = LibraryFixture.NewId();
        var wi = await Manager.InitWorkflowAsync(name, "order", subjectId, "Order", "note");
        // A new instance starts at the first step, assigned to that step's claim value, and
        // records the acting user, carol, as creator.
        Assert.Equal(("s1", "alice", "carol"), (wi.StateName, wi.AssigneeClaimValue, wi.CreatedBy));

        wi = await Decide("alice", wi.Id, true);
        // After alice approves, the instance moves to s2 and is reassigned to bob, still open.
        Assert.Equal(("s2", "bob", false), (wi.StateName, wi.AssigneeClaimValue, wi.IsCompleted));

        await Decide("bob", wi.Id, true);
        var done = await Manager.GetWorkflowInstanceBySubjectIdAsync("order", subjectId);
        // The last approval moves it to the final state, clears the assignee and marks it
        // completed and approved.
        Assert.Equal(("approved", null, true, true), (done.StateName, done.AssigneeClaimValue, done.IsCompleted, done.IsApproved));
        // History keeps one entry per approval, in the order they were made.
        Assert.Equal(new[] { "alice", "bob" }, done.ApprovalHistory.Select(x => x.ApprovedBy));
        // Exactly one instance exists for this unique chain name, and it is the one found by
        // subject id.
        Assert.Equal(done.Id, Manager.GetWorkflowInstances().Single(x => x.WorkflowName == name).Id);
    }

    [Fact]
    public async Task Only_the_current_assignee_decides_and_unknown_chains_are_refused()
    {
        var name = await SaveChain();
        var wi = await Manager.InitWorkflowAsync(name, "order", LibraryFixture.NewId(), "Order", null);

        // bob is refused because alice is assignee of the first step.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Decide("bob", wi.Id, true));
        await Decide("alice", wi.Id, true);
        // alice cannot decide twice; after her approval the assignee is bob.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Decide("alice", wi.Id, true));

        // Starting an instance of a chain name never saved is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Manager.InitWorkflowAsync(LibraryFixture.NewId(), "order", "1", "Order", null));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Decide("alice", LibraryFixture.NewId(), true));
    }

    [Fact]
    public async Task Rejection_ends_the_chain_at_its_step()
    {
        var name = await SaveChain();
        var wi = await Manager.InitWorkflowAsync(name, "order", LibraryFixture.NewId(), "Order", null);
        await Decide("alice", wi.Id, true);
        await Decide("bob", wi.Id, false);

        var done = Manager.GetWorkflowInstances().Single(x => x.Id == wi.Id);
        // A rejection keeps the state at the rejecting step, s2, clears the assignee and completes
        // the instance as not approved.
        Assert.Equal(("s2", null, true, false), (done.StateName, done.AssigneeClaimValue, done.IsCompleted, done.IsApproved));
        Assert.False(done.ApprovalHistory.Last().IsApproved);
        // A completed instance refuses any further decision.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Decide("bob", wi.Id, true));
    }

    [Fact]
    public async Task Saving_the_chain_again_restarts_open_instances_and_deactivating_drops_them()
    {
        var name = await SaveChain();
        var due = new DateTime(2030, 1, 2);
        // The optional due date is given here so the check after the restart can see it survive.
        var open = await Manager.InitWorkflowAsync(name, "order", LibraryFixture.NewId(), "Order", null, due);
        await Decide("alice", open.Id, true);
        var closed = await Manager.InitWorkflowAsync(name, "order", LibraryFixture.NewId(), "Order", null);
        // Rejected at the first step, so this instance is already completed before the definition
        // is saved again.
        await Decide("alice", closed.Id, false);

        var wd = await Manager.GetWorkflowDefinitionAsync(name);
        // Saving the unchanged definition still resets open instances.
        await Manager.SaveWorkflowDefinitionAsync(wd);
        var restarted = await Manager.GetWorkflowInstanceBySubjectIdAsync("order", open.SubjectId);
        // The open instance returns to s1 and alice, with its history emptied and its due date
        // kept.
        Assert.Equal(("s1", "alice", 0, due), (restarted.StateName, restarted.AssigneeClaimValue, restarted.ApprovalHistory.Count, restarted.DueDate));

        var manager = Manager;
        wd = await manager.GetWorkflowDefinitionAsync(name);
        wd.IsActive = false;
        await manager.SaveWorkflowDefinitionAsync(wd);
        Assert.False((await Manager.GetWorkflowDefinitionAsync(name)).IsActive);
        // Deactivation removes the open instance, while the completed, rejected one remains, so
        // only closed.Id is listed.
        Assert.Equal(new[] { closed.Id }, Manager.GetWorkflowInstances().Where(x => x.WorkflowName == name).Select(x => x.Id));
    }
}
