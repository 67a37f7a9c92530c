/*
 * Implements IWorkflowStore with Entity Framework over WorkflowDbContext. Reads run synchronously
 * and return completed tasks. Writes change tracked entities and end with SaveChangesAsync. Saving
 * a definition also replaces every incomplete instance of that workflow with one restarted at the
 * new first step, or only removes them when the definition is inactive.
 */
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store.Ef;

public class EfWorkflowStore : IWorkflowStore
{
    private readonly WorkflowDbContext _dbContext;
    private readonly ILogger<EfWorkflowStore> _logger;

    public EfWorkflowStore(WorkflowDbContext dbContext, ILogger<EfWorkflowStore> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    /// <summary>
    /// Adds a definition whose Name is not yet stored, or otherwise updates the tracked row in
    /// place. The definition change and the instance resets below are written in one
    /// SaveChangesAsync call.
    /// </summary>
    public Task SaveWorkflowDefinitionAsync(WorkflowDefinition workflowDefinition)
    {
        var wd = _dbContext.WorkflowDefinitions.FirstOrDefault(x => x.Name == workflowDefinition.Name);
        if (wd is null)
        {
            wd = new WorkflowDefinition()
            {
                Name = workflowDefinition.Name,
                IsActive = true,
            };
            _dbContext.WorkflowDefinitions.Add(wd);
        }

        wd.IsActive = workflowDefinition.IsActive;
        wd.Steps = workflowDefinition.Steps;
        wd.FinalStateName = workflowDefinition.FinalStateName;
        wd.FinalStateTitle = workflowDefinition.FinalStateTitle;

        // ToList loads the incomplete instances before the loop removes them from the set.
        // Replacements carry no approval history and start at list index 0 of the new Steps.
        foreach (var instance in _dbContext.WorkflowInstances
                     .Where(x => x.WorkflowName == wd.Name && x.IsCompleted == false).ToList())
        {
            _dbContext.WorkflowInstances.Remove(instance);
            if (workflowDefinition.IsActive)
            {
                // A recreated instance keeps its DueDate but gets a fresh Id, so earlier instance
                // ids no longer resolve.
                _dbContext.WorkflowInstances.Add(new WorkflowInstance
                {
                    Subject = instance.Subject,
                    SubjectId = instance.SubjectId,
                    WorkflowName = instance.WorkflowName,
                    Title = instance.Title,
                    Comments = instance.Comments,
                    DueDate = instance.DueDate,
                    StateTitle = workflowDefinition.Steps[0].StateTitle,
                    StateName = workflowDefinition.Steps[0].StateName,
                    AssigneeClaimValue = workflowDefinition.Steps[0].RequiredClaim.Value,
                });
            }
        }

        return _dbContext.SaveChangesAsync();
    }

    public Task<WorkflowDefinition?> GetWorkflowDefinitionAsync(string workflowName)
    {
        return Task.FromResult(_dbContext.WorkflowDefinitions
            .FirstOrDefault(x => x.Name == workflowName));
    }

    /// <summary>
    /// A null argument is logged and ignored. An instance whose Id is not yet stored is added
    /// whole; otherwise the listed fields are copied onto the tracked row.
    /// </summary>
    public Task SaveWorkflowInstanceAsync(WorkflowInstance workflowInstance)
    {
        if (workflowInstance is null)
        {
            _logger.LogWarning("There is no workflow instance to save");
            return Task.CompletedTask;
        }
        
        var existing = _dbContext.WorkflowInstances.FirstOrDefault(x => x.Id == workflowInstance.Id);
        if (existing is null)
        {
            _dbContext.WorkflowInstances.Add(workflowInstance);
        }
        else
        {
            existing.WorkflowName = workflowInstance.WorkflowName;
            existing.Subject = workflowInstance.Subject;
            existing.SubjectId = workflowInstance.SubjectId;
            existing.StateTitle = workflowInstance.StateTitle;
            existing.StateName = workflowInstance.StateName;
            existing.Title = workflowInstance.Title;
            existing.Comments = workflowInstance.Comments;
            existing.DueDate = workflowInstance.DueDate;
            existing.ApprovalHistory = workflowInstance.ApprovalHistory;
            existing.IsCompleted = workflowInstance.IsCompleted;
            existing.IsApproved = workflowInstance.IsApproved;
        }

        return _dbContext.SaveChangesAsync();
    }

    public Task<WorkflowInstance?> GetWorkflowInstanceAsync(string workflowInstanceId)
    {
        return Task.FromResult(_dbContext.WorkflowInstances.FirstOrDefault(x => x.Id == workflowInstanceId));
    }

    /// <summary>
    /// Returns the set itself, so callers can compose filters that run in the database.
    /// </summary>
    public IQueryable<WorkflowInstance> QueryWorkflowInstances() => _dbContext.WorkflowInstances;

    /// <summary>
    /// First throws InvalidOperationException when no stored row has the given Id.
    /// </summary>
    public async Task DeleteInstanceAsync(WorkflowInstance workflowInstance)
    {
        var existing = _dbContext.WorkflowInstances.First(x => x.Id == workflowInstance.Id);
        _dbContext.WorkflowInstances.Remove(existing);
        await _dbContext.SaveChangesAsync();
    }
}
