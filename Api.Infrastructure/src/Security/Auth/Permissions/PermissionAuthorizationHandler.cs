/*
 * Succeeds a PermissionsAuthorizationRequirement only when the current user holds every required
 * permission, as reported by the registered IUserPermissionStore.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.Security.Auth.Permissions
{
    public class PermissionAuthorizationHandler : AuthorizationHandler<PermissionsAuthorizationRequirement>
    {
        private readonly ILogger _logger;
        private readonly IUserPermissionStore _userPermissionStore;

        public PermissionAuthorizationHandler(ILogger<PermissionAuthorizationHandler> logger, IUserPermissionStore userPermissionStore)
        {
            _logger = logger;
            _userPermissionStore = userPermissionStore;
        }

        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionsAuthorizationRequirement requirement)
        {
            string[] currentUserPermissions = await _userPermissionStore.GetCurrentPermissionsAsync();

            // Matching is exact and case-sensitive, and an empty list succeeds for anyone. A
            // missing permission leaves the requirement unmet without calling Fail. The
            // permissions come from the store's view of the HttpContext user, not from
            // context.User.
            if (requirement.RequiredPermissions.All(rp => currentUserPermissions.Contains(rp)))
                context.Succeed(requirement);
        }
    }
}
