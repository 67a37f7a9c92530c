/*
 * Adds claims to an authenticated principal that carries a "clientId" claim. It adds the claims
 * configured for that client in the configuration database first, then the claims stored for the
 * user in the identity database. Both queries run synchronously, and the finished principal is
 * wrapped in a completed task. Every added claim is logged at Verbose level.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Caldato.Client.Cartable.App.App.Services.Identity.Stores;
using Serilog;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Caldato.Client.Cartable.App.App.Services.Identity;

public class ClientClaimsTransformer : IClaimsTransformation
{
    private readonly AppConfigurationDbContext _appConfigurationDbContext;
    private readonly AppIdentityDbContext _identityDbContext;
    private readonly ILogger _logger;

    public ClientClaimsTransformer(AppConfigurationDbContext appConfigurationDbContext,
        AppIdentityDbContext identityDbContext, ILogger logger)
    {
        _appConfigurationDbContext = appConfigurationDbContext;
        _identityDbContext = identityDbContext;
        _logger = logger;
    }

    public Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
    {
        // Both a clientId claim and an authenticated identity are needed; if either is missing,
        // the incoming principal is returned untouched.
        var clientId = principal.FindFirstValue("clientId");

        if (string.IsNullOrEmpty(clientId)
            || principal.Identity?.IsAuthenticated != true)
        {
            return Task.FromResult(principal);
        }

        // Claims are added to a copy of the principal, so a second call for the same request
        // starts again from the untransformed claims instead of adding them twice.
        principal = principal.Clone();
        var id = (ClaimsIdentity)principal.Identity!;
        // User claims are matched on the NameIdentifier claim value, not on clientId.
        var userId = principal.FindFirstValue(ClaimTypes.NameIdentifier);
        // A clientId with no client row adds no client claims.
        var client = _appConfigurationDbContext.Clients.Include(x => x.Claims).FirstOrDefault(x => x.ClientId == clientId);

        foreach (var claim in client?.Claims.ToList() ?? new())
        {
            _logger.Verbose("Extracted {@Claim}", new { claim.Type, claim.Value });
            id.AddClaim(new Claim(claim.Type, claim.Value));
        }

        // The query is only built here; it runs against the database when the loop below
        // enumerates it.
        var userClaims = _identityDbContext.UserClaims.Where(x => x.UserId == userId);

        foreach (var claim in userClaims)
        {
            _logger.Verbose("Extracted {@Claim}", new { claim.ClaimType, claim.ClaimValue });
            id.AddClaim(new Claim(claim.ClaimType, claim.ClaimValue));
        }

        return Task.FromResult(principal);
    }
}
