/*
 * Manages the single approval workflow definition stored under each client id. The three endpoints
 * share one route. DELETE deactivates the definition instead of removing it. GET returns its steps
 * along with the ids of users who hold the payment-orders.write scope. POST validates the posted
 * steps and saves a fresh active definition in which each step requires one user. A deactivated
 * definition reads back with no steps, exactly as a missing one does.
 */
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using System.Threading.Tasks;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models;
using Api.Infrastructure.Helpers;
using Caldato.Client.Cartable.App.App.Models;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using System.Linq;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    [Route("api/v1/")]
    public class WorkflowDefinitionController : AppControllerBase
    {
        private readonly ApprovalWorkflowManager _approvalWorkflowManager;
        /// <summary>
        /// Queried directly in GetWorkflowDefinition to list users whose claims grant the add
        /// permission.
        /// </summary>
        private readonly AppIdentityDbContext _appIdentityDbContext;


        public WorkflowDefinitionController(ApprovalWorkflowManager approvalWorkflowManager, AppIdentityDbContext appIdentityDbContext)
        {
            _approvalWorkflowManager = approvalWorkflowManager;
            _appIdentityDbContext = appIdentityDbContext;
        }

        [HttpDelete, Route("clients/{clientId}/workflow-definitions")]
        public async Task<ApiResponse> ResetWorkflowDefinition([FromRoute] string clientId)
        {
            VerifyClientId(clientId);
            // The definition is looked up by client id, the same value later saved as its Name.
            var existedWorkflowDef = await _approvalWorkflowManager.GetWorkflowDefinitionAsync(clientId);

            // When there is no definition, nothing is saved and the call still succeeds, so
            // resetting twice is harmless.
            if (existedWorkflowDef != null)
            {
                // The definition is kept but marked inactive. GetWorkflowDefinition then treats it
                // as absent.
                existedWorkflowDef.IsActive = false;
                await _approvalWorkflowManager.SaveWorkflowDefinitionAsync(existedWorkflowDef);
            }

            return new ApiResponse();
        }

        [HttpGet, Route("clients/{clientId}/workflow-definitions")]
        public async Task<ApiResponse> GetWorkflowDefinition([FromRoute] string clientId)
        {
            VerifyClientId(clientId);
            var workflowDefinition = await _approvalWorkflowManager.GetWorkflowDefinitionAsync(clientId);
            // Collects the ids of users holding a scope claim with the value payment-orders.write.
            // The list is returned whether or not a definition exists.
            var usersWithPermission = _appIdentityDbContext.Users
                .Where(o => o.Claims.Any(x => x.ClaimType == "scope" && x.ClaimValue == "payment-orders.write"))
                .Select(x => x.Id)
                .ToList();

            // A missing definition and an inactive one give the same reply: the permission list
            // and no steps.
            if (workflowDefinition == null || !workflowDefinition.IsActive)
            {
                return new ApiResponse(new WorkflowDefinitionDetailDto()
                {
                    UsersWithAddPermission = usersWithPermission
                });

            }

            var res = new WorkflowDefinitionDetailDto()
            {
                UsersWithAddPermission = usersWithPermission,
                Steps = workflowDefinition.Steps.Select((x) => new ApprovementStepDto
                {
                    StepTitle = x.StateTitle,
                    StepId = x.StateName,
                    UserId = x.RequiredClaim.Value
                }).ToList()
            };

            return new ApiResponse(res);
        }

        [HttpPost, Route("clients/{clientId}/workflow-definitions")]
        public async Task<ApiResponse> SaveWorkflowDefinition([FromRoute] string clientId,
            [FromBody] WorkflowDefinitionDto wdd)
        {
            VerifyClientId(clientId);

            // Checks run in order: model binding, then a blank user on any step, then an empty
            // step list. Each failure returns 422.
            if (!ModelState.IsValid)
                throw new ApiProblemDetailsException(StatusCodes.Status422UnprocessableEntity);

            // If any single step has a null, empty or whitespace-only UserId, the whole save is
            // rejected with the UserNotEntered title.
            if (wdd.Steps.Any(x => string.IsNullOrWhiteSpace(x.UserId)))
            {
                throw new ApiProblemDetailsException(new ProblemDetails()
                {
                    Status = StatusCodes.Status422UnprocessableEntity,
                    Title = "UserNotEntered",
                    Detail = "کاربر وارد نشده است",
                });
            }

            if (wdd.Steps.Count == 0)
            {
                throw new ApiProblemDetailsException(new ProblemDetails()
                {
                    Status = StatusCodes.Status422UnprocessableEntity,
                    Title = "StepNotEntered",
                    Detail = "مرحله وارد نشده است",
                });
            }


            // The definition is always built new with a fixed final state named approved and
            // IsActive true. A POST after a reset therefore reactivates the workflow.
            var workflowDefinition = new WorkflowDefinition()
            {
                Name = clientId,
                FinalStateName = "approved",
                FinalStateTitle = "تایید شده",
                IsActive = true
            };

            // Order is the step's index in the posted list. Steps posted as A, B, C get the orders
            // 0, 1 and 2.
            for (int i = 0; i < wdd.Steps.Count; i++)
            {
                var step = wdd.Steps[i];

                workflowDefinition.Steps.Add(new ApproverDefinitionStep()
                {
                    Order = i,
                    StateTitle = step.StepTitle,
                    StateName = step.StepId ?? UniqueIdGenerator.GenerateBase32(),
                    RequiredClaim = new ClaimValue()
                    {
                        Value = step.UserId,
                        ClaimType = ClaimTypes.NameIdentifier
                    },
                });
            }

            await _approvalWorkflowManager.SaveWorkflowDefinitionAsync(workflowDefinition);

            return new ApiResponse();
        }
    }
}
