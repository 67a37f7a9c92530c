using System.Threading.Tasks;
using Api.Infrastructure.Security.Auth.Core;

namespace Api.Infrastructure.Security.Auth;

/// <summary>
/// The user info accessor
/// </summary>
public interface ICurrentUserInfoAccessor
{
    /// <summary>
    /// Get the current user information
    /// </summary>
    /// <returns></returns>
    Task<UserInfo> GetCurrentUserInfoAsync();
}
