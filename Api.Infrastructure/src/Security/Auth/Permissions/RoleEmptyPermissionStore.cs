/*
 * Default role store that grants nothing for any role, so only direct permission claims count.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Security.Auth.Permissions;

public class RoleEmptyPermissionStore : IRolePermissionsStore
{
    public Task<string[]> GetRolePermissions(params string[] roles)
    {
        return Task.FromResult(new string[] { });
    }
}
