/*
 * Collects the values of every "clientId" claim on a user into a list, which is empty when the
 * user has none.
 */
using System.Security.Claims;

namespace Caldato.Client.Cartable.App.Infrastructure.Security;

public static class UserPrincipalExtensions
{
    public static IEnumerable<string> ClientIds(this ClaimsPrincipal claimsPrincipal)
    {
        return claimsPrincipal.FindAll("clientId").Select(x => x.Value).ToList();
    }
}
