/*
 * DTOs listing a workflow's approval steps. The detail form also lists users with add permission.
 * Every list starts empty, not null.
 */
using System.Collections.Generic;

namespace Caldato.Client.Cartable.App.App.Models
{
    public class WorkflowDefinitionDetailDto
    {
        public List<ApprovementStepDto> Steps { get; set; } = new List<ApprovementStepDto>();
        public List<string> UsersWithAddPermission { get; set; } = new List<string>();
    }
    public class WorkflowDefinitionDto
    {
        public List<ApprovementStepDto> Steps { get; set; } = new List<ApprovementStepDto>();
    }
}
