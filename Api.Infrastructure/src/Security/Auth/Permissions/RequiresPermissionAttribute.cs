/*
 * Lets a controller or action demand permissions through an attribute that MVC turns into a
 * resource filter. The attribute packs the names into a PermissionsAuthorizationRequirement.
 * TypeFilterAttribute then builds the private filter, taking its logger and IAuthorizationService
 * from DI and the requirement from Arguments. The filter runs that requirement through
 * IAuthorizationService, which reaches PermissionAuthorizationHandler.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.Security.Auth.Permissions
{
    public class RequiresPermissionAttribute : TypeFilterAttribute
    {
        public RequiresPermissionAttribute(params string[] permissions) : base(typeof(RequiresPermissionAttributeImpl))
        {
            // Arguments supplies the constructor parameters that DI cannot resolve, here the
            // requirement.
            Arguments = new object[]
            {
                new PermissionsAuthorizationRequirement(permissions)
            };
        }


        private class RequiresPermissionAttributeImpl : Attribute, IAsyncResourceFilter
        {
            private readonly ILogger _logger;
            private readonly IAuthorizationService _authService;
            private readonly PermissionsAuthorizationRequirement _permissionRequirement;

            public RequiresPermissionAttributeImpl(ILogger<RequiresPermissionAttribute> logger, IAuthorizationService authService, PermissionsAuthorizationRequirement permissionRequirement)
            {
                _logger = logger;
                _authService = authService;
                _permissionRequirement = permissionRequirement;
            }

            public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
            {
                // The action descriptor's string form is passed as the resource; the permission
                // handler does not read it.
                if ((await _authService.AuthorizeAsync(context.HttpContext.User, context.ActionDescriptor.ToString(), _permissionRequirement)).Succeeded == false)
                {
                    // An authenticated user lacking a permission gets Forbid, and an anonymous one
                    // gets Challenge so the scheme can ask for sign-in. Neither branch calls next,
                    // so the action does not run.
                    if (context.HttpContext.User.Identity?.IsAuthenticated ?? false)
                        context.Result = new ForbidResult();
                    else
                        context.Result = new ChallengeResult();
                }
                else
                {
                    await next();
                }
            }
        }
    }
}
