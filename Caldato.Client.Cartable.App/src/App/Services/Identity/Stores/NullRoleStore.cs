/*
 * Role store that keeps nothing. Writes report success, lookups return null, and the getters and
 * setters only read or change the AppRole object passed in. Identity can be given role support
 * this way without any role table.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;

namespace Caldato.Client.Cartable.App.App.Services.Identity.Stores
{
    public class NullRoleStore : IRoleStore<AppRole>
	{
		public Task<IdentityResult> CreateAsync(AppRole role, CancellationToken cancellationToken)
        {
            // Nothing is stored, so success here does not mean a role exists afterwards.
            return Task.FromResult(IdentityResult.Success);
        }

        public Task<IdentityResult> DeleteAsync(AppRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(IdentityResult.Success);
        }

        public void Dispose()
        {
        }

        public Task<AppRole> FindByIdAsync(string roleId, CancellationToken cancellationToken)
        {
            // No role is ever found, by id or by name.
            return Task.FromResult<AppRole>(null);
        }

        public Task<AppRole> FindByNameAsync(string normalizedRoleName, CancellationToken cancellationToken)
        {
            return Task.FromResult<AppRole>(null);
        }

        public Task<string> GetNormalizedRoleNameAsync(AppRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(role.NormalizedName);
        }

        public Task<string> GetRoleIdAsync(AppRole role, CancellationToken cancellationToken)
        {
            // The id is the upper-cased name, so it is null when the name is null and equals the
            // normalized form only if that was set the same way.
            return Task.FromResult(role.Name?.ToUpper());
        }

        public Task<string> GetRoleNameAsync(AppRole role, CancellationToken cancellationToken)
        {
            return Task.FromResult(role.Name);
        }

        public Task SetNormalizedRoleNameAsync(AppRole role, string normalizedName, CancellationToken cancellationToken)
        {
            // Upper-cases again whatever normalized name is given; a null name throws here.
            role.NormalizedName = normalizedName.ToUpper();
            return Task.CompletedTask;
        }

        public Task SetRoleNameAsync(AppRole role, string roleName, CancellationToken cancellationToken)
        {
            role.Name = roleName;
            return Task.CompletedTask;
        }

        public Task<IdentityResult> UpdateAsync(AppRole role, CancellationToken cancellationToken)
        {
            // Nothing is saved, so changes live only on the passed object.
            return Task.FromResult(IdentityResult.Success);
        }
	
    }
}
