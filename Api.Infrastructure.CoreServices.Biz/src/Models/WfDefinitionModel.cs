/*
 * Plain data shapes for approval workflows. A definition holds ordered steps, and each step names
 * the claim type and value a user must hold to act in that state. The definition also names the
 * final state reached after the last approval. A history item records one approve or reject
 * decision.
 */
namespace Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;

public class ApprovalHistoryItem
{
    public string StateName { get; set; }
    public string StateTitle { get; set; }
    public bool IsApproved { get; set; }
    public string ApprovedBy { get; set; }
    public string ApprovedByDisplayName { get; set; }
    public DateTime ApprovedOn { get; set; }
    public int Order { get; set; }
}

public class ApproverDefinitionStep
{
    public ClaimValue RequiredClaim { get; set; }
    public string StateName { get; set; }
    public string StateTitle { get; set; }

    /// <summary>
    /// Ranks the steps: the highest value is the last approval, and the manager advances to the
    /// next larger value.
    /// </summary>
    public int Order { get; set; }
}

public class ClaimValue
{
    public string ClaimType { get; set; }
    public string Value { get; set; }
}

public class WorkflowDefinition
{
    public string Name { get; set; }
    public List<ApproverDefinitionStep> Steps { get; set; } = new();
    public string FinalStateName { get; set; }
    public string FinalStateTitle { get; set; }
    public bool IsActive { get; set; }
}
