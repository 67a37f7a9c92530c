/*
 * Gets the current request's permissions from its user's claims: direct permission claims plus
 * whatever the role store grants for the user's role claims, with duplicates removed.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Api.Infrastructure.Security.Auth.Permissions;

public class ClaimsPermissionStore : IUserPermissionStore
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IRolePermissionsStore _rolePermissionsStore;

    public ClaimsPermissionStore(IHttpContextAccessor httpContextAccessor, IRolePermissionsStore rolePermissionsStore)
    {
        _httpContextAccessor = httpContextAccessor;
        _rolePermissionsStore = rolePermissionsStore;
    }

    public const string PermissionClaimType = "permission";
    public const string RoleClaimType = "role";

    public async Task<string[]> GetCurrentPermissionsAsync()
    {
        var user = _httpContextAccessor.HttpContext?.User;

        // With no HttpContext, as outside a request, the result is an empty array and no error.
        if (user == null)
            return new string[] { };

        var perms = user.FindAll(PermissionClaimType).Select(x => x.Value).ToList();
        var roles = user.FindAll(RoleClaimType).Select(x => x.Value).ToArray();
        var rolePerms = await _rolePermissionsStore.GetRolePermissions(roles);
        perms.AddRange(rolePerms);
        // E.g. permission=read plus role=admin, where admin grants read and write, gives [read,
        // write].
        return perms.Distinct().ToArray();
    }
}
