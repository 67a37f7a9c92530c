/*
 * Registers the "Mock" scheme, whose handler accepts every request, and gives it the claims set on
 * this provider.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Infrastructure.Security.Auth.Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.Security.Auth.Providers.Mock
{
    public class MockAuthenticationProvider : AuthenticationProvider
    {
        public MockAuthenticationProvider()
        {
            Name = "Mock";
        }

        public IEnumerable<UserClaim> Claims { get; set; }

        public override void Build(AuthenticationBuilder auth)
        {
            // Available set Claims via configure
            auth.Services.Configure<MockAuthenticationOptions>(Name, o =>
            {
                // The lambda reads Claims when the options are built, not when Build runs; a null
                // Claims gives the handler no claims.
                o.Claims = Claims?.ToList();
            });

            // No scheme options are set here; the claims reach the handler through the named
            // MockAuthenticationOptions above.
            auth.AddScheme<AuthenticationSchemeOptions, MockAuthenticationHandler>(
                Name,
                o =>
                {
                }
            );
        }
    }
}
