/*
 * Returns the caller's open approval work items for one client, in the paged and filtered form
 * that DevExtreme data grids request. GetCartable checks the route's clientId with VerifyClientId
 * and fixes paging on the instance Id. It narrows the workflow instance query to this client, this
 * user and unfinished items. DataSourceLoader then applies the grid's own filter, sort and page
 * options to that narrowed query.
 */
using System.Linq;
using System.Security.Claims;
using Api.Infrastructure.CoreServices.Biz.Workflow.Approval;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using AutoWrapper.Filters;
using DevExtreme.AspNet.Data;
using IdentityModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json.Linq;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using Caldato.Client.Cartable.App.Infrastructure.DevExtreme;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Caldato.Client.Cartable.App.App.Services.AccountInfo;

namespace Caldato.Client.Cartable.App.App.Controllers
{
    [Route("api/v1/")]
    public class WorkflowController : AppControllerBase
    {
        /// <summary>
        /// Supplies the workflow instance query that GetCartable filters.
        /// </summary>
        private readonly ApprovalWorkflowManager _approvalWorkflowManager;
        /// <summary>
        /// Resolves the signed-in user; its UserName is matched against each instance's assignee
        /// claim value.
        /// </summary>
        private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AppConfigurationDbContext _appConfigurationDbContext;
        private readonly AuthServerConnect _authServerConnect;


        public WorkflowController(ApprovalWorkflowManager approvalWorkflowManager,
            ICurrentUserInfoAccessor currentUserInfoAccessor, IHttpClientFactory httpClientFactory,
            AppConfigurationDbContext appConfigurationDbContext, AuthServerConnect authServerConnect)
        {
            _approvalWorkflowManager = approvalWorkflowManager;
            _currentUserInfoAccessor = currentUserInfoAccessor;
            _httpClientFactory = httpClientFactory;
            _appConfigurationDbContext = appConfigurationDbContext;
            _authServerConnect = authServerConnect;

        }

        /// <summary>
        /// AutoWrapIgnore keeps AutoWrapper from wrapping the response, so the client receives
        /// DevExtreme's LoadResult JSON shape as it is.
        /// </summary>
        [HttpGet, Route("clients/{clientId}/workflows"), AutoWrapIgnore]
        public async Task<IActionResult> GetCartable([FromRoute] string clientId, DataSourceLoadOptions loadOptions)
        {
            VerifyClientId(clientId);
            // With Id as primary key and PaginateViaPrimaryKey set, DevExtreme pages by key, which
            // keeps page boundaries stable on a sorted query.
            loadOptions.PrimaryKey = new[] { nameof(Api.Infrastructure.CoreServices.Biz.Workflow.Approval.Models.WorkflowInstance.Id) };
            loadOptions.PaginateViaPrimaryKey = true;
            var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
            var dataQuery = _approvalWorkflowManager.GetWorkflowInstances();

            // The three conditions must all hold: WorkflowName equals the client id (definitions
            // are saved under that name), the assignee is the current user name, and the item is
            // not completed. For example, a finished item assigned to the same user is left out.
            dataQuery = dataQuery.Where(x => x.WorkflowName == clientId && x.AssigneeClaimValue == userInfo.UserName && x.IsCompleted == false);

            // Runs the grid's filter, sort, skip and take on the already narrowed query, so the
            // grid can never widen the result beyond these three conditions.
            var loadResult = await DataSourceLoader.LoadAsync(dataQuery, loadOptions);
            return new JsonResult(loadResult);
        }



    }
}
