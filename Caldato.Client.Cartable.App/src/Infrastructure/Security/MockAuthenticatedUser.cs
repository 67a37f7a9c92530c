/*
 * Authentication handler that needs no credentials: every call to HandleAuthenticateAsync succeeds
 * with a principal holding one fixed client_id claim, with both the identity and the ticket tagged
 * with the name of the scheme this handler is registered under.
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Caldato.Client.Cartable.App.Infrastructure.Security;

public class MockAuthenticatedUser : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public MockAuthenticatedUser(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger,
        UrlEncoder encoder, ISystemClock clock) : base(options, logger, encoder, clock)
    {
    }

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var claims = new[]{new Claim("client_id", "samat")};
        var identity = new ClaimsIdentity(claims, Scheme.Name);
        var principal = new ClaimsPrincipal(identity);
        var ticket = new AuthenticationTicket(principal, Scheme.Name);
        // Task.FromResult is already completed, so the await never yields.
        return await Task.FromResult(AuthenticateResult.Success(ticket));
    }
}
