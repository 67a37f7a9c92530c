/*
 * Authenticates every request without checking any credential and builds the principal from claims
 * configured under the scheme's name. MockAuthenticationProvider registers this scheme and fills
 * the named MockAuthenticationOptions that this handler reads through IOptionsSnapshot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Api.Infrastructure.Security.Auth.Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Api.Infrastructure.Security.Auth.Providers.Mock
{
    public class MockAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        private readonly IOptionsSnapshot<MockAuthenticationOptions> _mockAuthenticationOptions;

        public MockAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, 
            IOptionsSnapshot<MockAuthenticationOptions> mockAuthenticationOptions, 
            ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock) 
            : base(options, logger, encoder, clock)
        {
            _mockAuthenticationOptions = mockAuthenticationOptions;
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A null options object or claim list gives an identity with no claims. Passing
            // Scheme.Name as the identity's authentication type makes it count as authenticated.
            var res = AuthenticateResult.Success(new AuthenticationTicket(
                new ClaimsPrincipal(
                    new ClaimsIdentity(
                        ((_mockAuthenticationOptions.Get(Scheme.Name) ?? new MockAuthenticationOptions())
                        .Claims ?? new List<UserClaim>()).Select(x => new Claim(x.Type, x.Value)).ToList(), Scheme.Name)), Scheme.Name));

            // Success is returned unconditionally, so this scheme does not fail or give NoResult.
            return await Task.FromResult(res);
        }
    }
}
