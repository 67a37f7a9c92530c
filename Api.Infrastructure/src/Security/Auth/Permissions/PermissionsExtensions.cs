using Api.Infrastructure.Security.Auth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Api.Infrastructure.Security.Auth.Permissions
{
    public static class PermissionsExtensions
    {
        public static IServiceCollection AddPermissions(this IServiceCollection services)
        {
            services.AddScoped<IAuthorizationHandler, PermissionAuthorizationHandler>();
            // TryAdd keeps any user or role store registered earlier, so registering one before
            // this call replaces these defaults; the handler uses plain AddScoped and is added
            // again on each call.
            services.TryAddScoped<IUserPermissionStore, ClaimsPermissionStore>();
            services.TryAddScoped<IRolePermissionsStore, RoleEmptyPermissionStore>();
            return services;
        }
    }
}
