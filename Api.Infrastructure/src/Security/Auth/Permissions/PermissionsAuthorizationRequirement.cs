/*
 * Carries the permission names that PermissionAuthorizationHandler requires the current user to
 * hold, all of them.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;

namespace Api.Infrastructure.Security.Auth.Permissions
{
    public class PermissionsAuthorizationRequirement : IAuthorizationRequirement
    {
        public IEnumerable<string> RequiredPermissions { get; }

        public PermissionsAuthorizationRequirement(IEnumerable<string> requiredPermissions)
        {
            RequiredPermissions = requiredPermissions;
        }
    }
}
