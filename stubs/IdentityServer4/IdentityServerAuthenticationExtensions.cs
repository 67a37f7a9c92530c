// Stand-in for IdentityServer4.AccessTokenValidation (not served here): JWT validation only, handed on to JwtBearer.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;

namespace IdentityServer4;

public static class IdentityServerAuthenticationExtensions
{
    /// <summary>
    /// Reference-token introspection is not supported; its configuration is ignored.
    /// </summary>
    public static AuthenticationBuilder AddIdentityServerAuthentication(this AuthenticationBuilder builder, string authenticationScheme,
        Action<JwtBearerOptions> jwtBearerOptions, Action<object> introspectionOptions)
    {
        return builder.AddJwtBearer(authenticationScheme, jwtBearerOptions);
    }
}
