/*
 * Declares the storage contract for approval workflows: definitions are saved and looked up by
 * name, instances by id, and instances can also be queried and deleted.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Store
{
    public interface IWorkflowStore
    {
        Task SaveWorkflowDefinitionAsync(WorkflowDefinition workflowDefinition);
        Task<WorkflowDefinition> GetWorkflowDefinitionAsync(string workflowName);
        Task SaveWorkflowInstanceAsync(WorkflowInstance workflowInstance);
        Task<WorkflowInstance> GetWorkflowInstanceAsync(string workflowInstanceId);
        /// <summary>
        /// Returns a deferred query, so callers' filters run only when the result is enumerated.
        /// </summary>
        IQueryable<WorkflowInstance> QueryWorkflowInstances();
        Task DeleteInstanceAsync(WorkflowInstance workflowInstance);
    }
}
