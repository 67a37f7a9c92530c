/*
 * Drives approval workflows. A definition lists ordered steps, and each step requires a claim. An
 * instance tracks one subject record as it moves through those steps. InitWorkflowAsync starts and
 * saves an instance at the first step. MakeApprovalAsync checks the current user's claims against
 * the current step, adds a history entry, and then advances, completes or rejects the instance.
 * MakeApprovalAsync changes only the object in memory, so callers pass its result to SaveWorkflow
 * to store it. All reads and writes go through the injected IWorkflowStore.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store;
using Api.Infrastructure.Security.Auth;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval;

public class ApprovalWorkflowManager
{
    private readonly IWorkflowStore _store;
    private readonly ILogger<ApprovalWorkflowManager> _logger;
    private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;

    public ApprovalWorkflowManager(IWorkflowStore store,
        ILogger<ApprovalWorkflowManager> logger,
        ICurrentUserInfoAccessor currentUserInfoAccessor)
    {
        _store = store;
        _logger = logger;
        _currentUserInfoAccessor = currentUserInfoAccessor;
    }

    public async Task<WorkflowDefinition?> GetWorkflowDefinitionAsync(string name)
    {
        return await _store.GetWorkflowDefinitionAsync(name);
    }

    public async Task SaveWorkflowDefinitionAsync(WorkflowDefinition wd)
    {
        await _store.SaveWorkflowDefinitionAsync(wd);
        _logger.LogInformation("Added {@WorkflowDefinition}", wd);
    }

    public IQueryable<WorkflowInstance> GetWorkflowInstances()
    {
        return _store.QueryWorkflowInstances();
    }
    
    /// <summary>
    /// Filters the store's queryable by the subject and id pair and returns the first match, or
    /// null when there is none.
    /// </summary>
    public async Task<WorkflowInstance?> GetWorkflowInstanceBySubjectIdAsync(string subject, string subjectId)
    {
        return _store.QueryWorkflowInstances().FirstOrDefault(x =>x.Subject==subject && x.SubjectId==subjectId);
    }

    /// <summary>
    /// Throws InvalidOperationException when the named definition is missing. The new instance
    /// starts at list index 0 of Steps, whatever that step's Order is, and an empty Steps list
    /// makes the indexing throw. A null dueDate is stored as DateTime.MinValue.
    /// </summary>
    public async Task<WorkflowInstance> InitWorkflowAsync(string workflowName,
        string subject, string subjectId, string title, string comments, DateTime? dueDate = null)
    {
        _logger.LogInformation("Trying to initiate {@Workflow} for {@Subject}/{@SubjectId}", workflowName, subject,
            subjectId);

        var wd = await _store.GetWorkflowDefinitionAsync(workflowName);
        if (wd == null)
        {
            _logger.LogWarning("{@Workflow} definition not found", workflowName);
            throw new InvalidOperationException("WorkflowDefinition not exists or invalid");
        }

        var w = new WorkflowInstance
        {
            Subject = subject,
            SubjectId = subjectId,
            WorkflowName = workflowName,
            Title = title,
            Comments = comments,
            DueDate = dueDate.GetValueOrDefault(),
            StateTitle = wd.Steps[0].StateTitle,
            StateName = wd.Steps[0].StateName,
            AssigneeClaimValue = wd.Steps[0].RequiredClaim.Value,
        };
        await _store.SaveWorkflowInstanceAsync(w);
        return w;
    }

    /// <summary>
    /// Throws InvalidOperationException when the instance is missing or already completed, when its
    /// definition is missing, or when the user lacks the step's claim. The result is not saved
    /// here.
    /// </summary>
    public async Task<WorkflowInstance> MakeApprovalAsync(string workflowInstanceId, bool isApproved)
    {
        var wi = await _store.GetWorkflowInstanceAsync(workflowInstanceId);
        if (wi == null)
        {
            _logger.LogWarning("{@WorkflowInstance} not found", workflowInstanceId);
            throw new InvalidOperationException("WorkflowInstance not exists or invalid");
        }

        if (wi.IsCompleted)
        {
            throw new InvalidOperationException("workflow is completed and cannot be changed");
        }
        
        var wd = await _store.GetWorkflowDefinitionAsync(wi.WorkflowName);
        if (wd == null)
        {
            _logger.LogWarning("{@Workflow} definition not found", wi.WorkflowName);
            throw new InvalidOperationException("WorkflowDefinition not exists or invalid");
        }

        // First throws InvalidOperationException if no step in the definition has the instance's
        // current StateName.
        var stateToApproval = wd.Steps.First(x => x.StateName == wi.StateName);
        var user = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
        // The user passes only with one claim whose type and value both equal the step's
        // RequiredClaim. A matching value under another claim type is not enough.
        if (!user.Claims.Any(x => x.Type == stateToApproval.RequiredClaim.ClaimType &&
                                  x.Value == stateToApproval.RequiredClaim.Value))
        {
            _logger.LogWarning("User does not have permission to approval for {@CurrentState}", stateToApproval);
            throw new InvalidOperationException("user does not have permission to approval for current state");
        }

        // The step with the highest Order is the last approval. With steps of Order 1, 2 and 3,
        // approving at Order 3 completes the workflow, while approving at Order 2 moves the
        // instance to the Order 3 step.
        var currentOrder = stateToApproval.Order;
        var isCompleted = wd.Steps.Max(x => x.Order) == currentOrder;
        // Copies the history into a new list before appending, so the instance ends up holding a
        // different list object from the one it was loaded with.
        wi.ApprovalHistory = wi.ApprovalHistory.ToList();
        wi.ApprovalHistory.Add(new ApprovalHistoryItem()
        {
            ApprovedBy = user.UserName,
            ApprovedByDisplayName = user.UserDisplayName,
            ApprovedOn = DateTime.Now,
            IsApproved = isApproved,
            StateTitle = stateToApproval.StateTitle,
            StateName = stateToApproval.StateName
        });

        if (isApproved)
        {
            if (isCompleted)
            {
                wi.StateName = wd.FinalStateName;
                wi.StateTitle = wd.FinalStateTitle;
                wi.AssigneeClaimValue = null;
            }
            else
            {
                // Takes the smallest Order above the current one. Orders 1, 5 and 9 therefore
                // still advance one step at a time, and Order values need not be contiguous.
                var nextState = wd.Steps.Where(x => x.Order > currentOrder).OrderBy(x => x.Order).First();
                wi.StateName = nextState.StateName;
                wi.StateTitle = nextState.StateTitle;
                wi.AssigneeClaimValue = nextState.RequiredClaim.Value;
            }
        }
        else
        {
            // A rejection leaves StateName and StateTitle on the rejected step and clears only the
            // assignee.
            wi.AssigneeClaimValue = null;
        }

        // A rejection at any step, or an approval at the last step, ends the workflow. On other
        // approvals, IsCompleted stays false and IsApproved keeps its prior value.
        if (!isApproved || isCompleted)
        {
            wi.IsCompleted = true;
            wi.IsApproved = isApproved;
        }

        return wi;
    }

    /// <summary>
    /// A null instance is ignored. Otherwise the store inserts the instance or updates it, matched
    /// by Id.
    /// </summary>
    public async Task SaveWorkflow(WorkflowInstance? wi)
    {
        if (wi is not null)
        {
            await _store.SaveWorkflowInstanceAsync(wi);
        }
    }
}
