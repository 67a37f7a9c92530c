/*
 * Asynchronously returns the permission strings for any number of roles.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Security.Auth.Permissions;

public interface IRolePermissionsStore
{
    Task<string[]> GetRolePermissions(params string[] roles);
}
