/*
 * Builds a UserInfo from the current HttpContext user and returns it as a completed task. The user
 * name falls back from the identity name to the name-identifier claim, and then to client_id. The
 * display name uses the WS name claim, then "name".
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Api.Infrastructure.Security.Auth.Core
{
    public class CurrentUserInfoAccessor : ICurrentUserInfoAccessor
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public CurrentUserInfoAccessor(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public Task<UserInfo> GetCurrentUserInfoAsync()
        {
            // Without an HttpContext, UserName and UserDisplayName are null and Claims is an empty
            // list. A token carrying only client_id "svc" yields UserName "svc".
            return Task.FromResult(new UserInfo
            {
                UserName = _httpContextAccessor.HttpContext?.User?.Identity?.Name ??
                    _httpContextAccessor.HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")?.Value ??
                    _httpContextAccessor.HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == "client_id")?.Value,
                UserDisplayName = _httpContextAccessor.HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value ??
                    _httpContextAccessor.HttpContext?.User?.Claims?.FirstOrDefault(x => x.Type == "name")?.Value,
                Claims = _httpContextAccessor.HttpContext?.User?.Claims?.Select(x => new UserClaim
                {
                    Type = x.Type,
                    Value = x.Value
                }).ToList() ?? new List<UserClaim>()
            });
        }
    }
}
