/*
 * Asynchronously returns the current user's permissions as strings.
 */
using System.Threading.Tasks;

namespace Api.Infrastructure.Security.Auth.Permissions;

public interface IUserPermissionStore
{
    Task<string[]> GetCurrentPermissionsAsync();
}
