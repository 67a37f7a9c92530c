/*
 * Stored state of one workflow run for a subject record. It records which definition the run
 * follows, its current state, the claim value needed to act on it, its decision history, and
 * whether it has finished.
 */
using Api.Infrastructure.Data.EntityFramework.Core;
using SequentialGuid;

namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;

public class WorkflowInstance : SimpleAuditableEntity
{
    /// <summary>
    /// Each new object gets a 36-character sequential GUID string when it is constructed, so it has
    /// an Id before it is saved.
    /// </summary>
    public string Id { get; set; } = SequentialGuidGenerator.Instance.NewGuid().ToString();
    public string WorkflowName { get; set; }
    public string Subject { get; set; }
    public string SubjectId { get; set; }
    public string Title { get; set; }
    public string Comments { get; set; }
    public DateTime DueDate { get; set; }

    public string StateName { get; set; }
    public string StateTitle { get; set; }
    public string AssigneeClaimValue { get; set; }

    public List<ApprovalHistoryItem> ApprovalHistory { get; set; } = new();

    public bool IsCompleted { get; set; }

    /// <summary>
    /// Set together with IsCompleted when the workflow ends.
    /// </summary>
    public bool? IsApproved { get; set; }
}
