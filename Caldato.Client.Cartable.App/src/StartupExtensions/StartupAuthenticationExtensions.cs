/*
 * Turns the "Security:Authentication" configuration section into a set of typed authentication
 * providers and registers them, together with the caller's authorization policies, through
 * AddAppAuthenticationCore and AddAuthorization. Each child of the Providers section becomes one
 * provider, named after its configuration key and built according to its Type value. Unset
 * booleans take fixed fallbacks through ToBooleanOrDefault. Entries are read in configuration
 * order, and an OpenID Connect entry takes its sign-in scheme from cookie providers already read.
 * When more than one OpenID Connect provider is enabled, a host-based policy scheme becomes the
 * default. UseAppAuthentication adds the matching request pipeline steps.
 */
using Api.Infrastructure.Extensions;
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using Api.Infrastructure.Security.Auth.Providers;
using Api.Infrastructure.Security.Auth.Providers.Mock;
using IdentityModel;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using AuthenticationOptions = Api.Infrastructure.Security.Auth.Core.AuthenticationOptions;

namespace Caldato.Client.Cartable.App.StartupExtensions;

/// <summary>
/// Holds the registration step, called from Startup.ConfigureServices, and the middleware step,
/// called from Startup.Configure. Both delegate to the AddAppAuthenticationCore and
/// UseAppAuthenticationCore pair, so providers registered by the first are the ones used by the
/// second.
/// </summary>
public static class StartupAuthenticationExtensions
{
    /// <summary>
    /// Returns the same collection so calls can be chained. Authentication is registered first and
    /// authorization second. The default, fallback and named policies built in Startup arrive here
    /// only through authzOptions.
    /// </summary>
    public static IServiceCollection AddAppAuthentication(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<AuthorizationOptions> authzOptions = default)
    {
        // A missing callback is replaced with one that does nothing, so AddAuthorization always
        // receives a delegate.
        authzOptions ??= _ => { };

        // The five scheme names are copied as raw strings, so a key missing from configuration
        // leaves that default as null. ShowPII is read with false as its fallback value.
        AuthenticationOptions options = new()
                                        {
                                            ShowPII = configuration["Security:Authentication:ShowPII"].ToBooleanOrDefault(false),
                                            DefaultScheme = configuration["Security:Authentication:DefaultScheme"],
                                            DefaultAuthenticationScheme = configuration["Security:Authentication:DefaultAuthenticationScheme"],
                                            DefaultChallengeScheme = configuration["Security:Authentication:DefaultChallengeScheme"],
                                            DefaultSignInScheme = configuration["Security:Authentication:DefaultSignInScheme"],
                                            DefaultSignOutScheme = configuration["Security:Authentication:DefaultSignOutScheme"],
                                        };

        // Each child section is one provider entry, and its key, not any value inside it, becomes
        // the provider Name. If the Providers section is absent, the loop below does not run and
        // no provider is added.
        IEnumerable<IConfigurationSection> providersConfigSection =
            configuration.GetSection("Security:Authentication:Providers")
                         .GetChildren();

        foreach (IConfigurationSection providerConfig in providersConfigSection)
        {
            // The null-conditional keeps a missing Type as null rather than throwing, and the
            // check below then skips that entry. Lower-casing lets "Jwt", "JWT" and "jwt" select
            // the same case.
            string type = providerConfig["Type"]?.ToLower();
            // An entry with no Type is skipped without error.
            if (string.IsNullOrWhiteSpace(type))
            {
                continue;
            }
            // Every case reads the same six Forward* keys, which name other schemes that the
            // authenticate, challenge, default, sign-in, sign-out and forbid actions are forwarded
            // to. A key that is not set leaves that forward as null.
            switch (type)
            {
                case "cookie":
                    // A cookie entry carries only its name, enabled flag and forwards. IsEnabled
                    // falls back to true, so an entry is active unless configuration sets
                    // IsEnabled to false. An enabled cookie entry also becomes the sign-in scheme
                    // of any OpenID Connect entry listed after it.
                    options.AuthenticationProviders.Add(new CookieAuthenticationProvider
                                                        {
                                                            Name = providerConfig.Key,
                                                            IsEnabled = providerConfig["IsEnabled"].ToBooleanOrDefault(true),
                                                            ForwardAuthenticate = providerConfig["ForwardAuthenticate"],
                                                            ForwardChallenge = providerConfig["ForwardChallenge"],
                                                            ForwardDefault = providerConfig["ForwardDefault"],
                                                            ForwardSignIn = providerConfig["ForwardSignIn"],
                                                            ForwardSignOut = providerConfig["ForwardSignOut"],
                                                            ForwardForbid = providerConfig["ForwardForbid"]
                                                        });

                    break;
                case "jwt":
                    // Issuer validation and HTTPS metadata both fall back to true. ValidIssuers
                    // binds a string array from the ValidIssuers child section and is null when
                    // that section does not exist.
                    options.AuthenticationProviders.Add(new JwtBearerAuthenticationProvider
                                                        {
                                                            Name = providerConfig.Key,
                                                            IsEnabled = providerConfig["IsEnabled"].ToBooleanOrDefault(true),
                                                            Audience = providerConfig["Audience"],
                                                            Authority = providerConfig["Authority"],
                                                            ValidateIssuer = providerConfig["ValidateIssuer"].ToBooleanOrDefault(true),
                                                            ValidIssuers = providerConfig.GetSection("ValidIssuers").Get<string[]>(),
                                                            RequireHttpsMetadata = providerConfig["RequireHttpsMetadata"].ToBooleanOrDefault(true),
                                                            ForwardAuthenticate = providerConfig["ForwardAuthenticate"],
                                                            ForwardChallenge = providerConfig["ForwardChallenge"],
                                                            ForwardDefault = providerConfig["ForwardDefault"],
                                                            ForwardSignIn = providerConfig["ForwardSignIn"],
                                                            ForwardSignOut = providerConfig["ForwardSignOut"],
                                                            ForwardForbid = providerConfig["ForwardForbid"]
                                                        });

                    break;
                case "openidconnect":
                    // The sign-in scheme is the first enabled cookie provider listed above this
                    // entry, or the framework cookie scheme if there is none. Providers are read
                    // in configuration order, so a cookie provider listed after this entry is not
                    // picked up.
                    string signInScheme =
                        options.AuthenticationProviders.OfType<CookieAuthenticationProvider>()
                               .Where(x => x.IsEnabled)
                               .Select(x => x.Name)
                               .FirstOrDefault() ?? CookieAuthenticationDefaults.AuthenticationScheme;
                    // Unset values take these fallbacks: response mode "form_post", response type
                    // "code", name claim type NameIdentifier, SaveTokens false,
                    // GetClaimsFromUserInfoEndpoint true. Sign-in and sign-out both fall back to
                    // the same computed scheme. For example, with an enabled cookie entry keyed
                    // "Cookies" listed earlier and neither key set here, both SignInScheme and
                    // SignOutScheme become "Cookies".
                    options.AuthenticationProviders.Add(new OpenIdAuthenticationProvider
                                                        {
                                                            Name = providerConfig.Key,
                                                            IsEnabled = providerConfig["IsEnabled"].ToBooleanOrDefault(true),
                                                            Authority = providerConfig["Authority"],
                                                            SaveTokens = providerConfig["SaveTokens"].ToBooleanOrDefault(false),
                                                            ValidateIssuer = providerConfig["ValidateIssuer"].ToBooleanOrDefault(true),
                                                            ValidIssuers = providerConfig.GetSection("ValidIssuers").Get<string[]>(),
                                                            RequireHttpsMetadata = providerConfig["RequireHttpsMetadata"].ToBooleanOrDefault(true),
                                                            ResponseMode = providerConfig["ResponseMode"] ?? "form_post",
                                                            NameClaimType = providerConfig["NameClaimType"] ?? ClaimTypes.NameIdentifier,
                                                            AccessDeniedPath = providerConfig["AccessDeniedPath"],
                                                            ResponseType = providerConfig["ResponseType"] ?? "code",
                                                            ClientId = providerConfig["ClientId"],
                                                            ClientSecret = providerConfig["ClientSecret"],
                                                            Scope = providerConfig["Scope"],
                                                            IgnoreCertificateValidation = providerConfig["IgnoreCertificateValidation"].ToBooleanOrDefault(false),
                                                            SignInScheme = providerConfig["SignInScheme"] ?? signInScheme,
                                                            SignOutScheme = providerConfig["SignOutScheme"] ?? signInScheme,
                                                            SignedOutRedirectUri = providerConfig["SignedOutRedirectUri"],
                                                            SignInCallbackPath = providerConfig["SignInCallbackPath"],
                                                            SignOutCallbackPath = providerConfig["SignOutCallbackPath"],
                                                            ForwardAuthenticate = providerConfig["ForwardAuthenticate"],
                                                            ForwardChallenge = providerConfig["ForwardChallenge"],
                                                            ForwardDefault = providerConfig["ForwardDefault"],
                                                            ForwardSignIn = providerConfig["ForwardSignIn"],
                                                            ForwardSignOut = providerConfig["ForwardSignOut"],
                                                            ForwardForbid = providerConfig["ForwardForbid"],
                                                            GetClaimsFromUserInfoEndpoint = providerConfig["GetClaimsFromUserInfoEndpoint"].ToBooleanOrDefault(true)
                                                        });

                    break;
                case "mock":
                    // Claims with an empty or whitespace Type or Value are dropped, so a mock user
                    // gets only fully specified claims.
                    List<UserClaim> mockClaims =
                        providerConfig.GetSection("UserClaims")
                                      .GetChildren()
                                      .Select(x => new UserClaim
                                                   {
                                                       Type = x["Type"],
                                                       Value = x["Value"],
                                                   })
                                      .Where(x => !string.IsNullOrWhiteSpace(x.Type)
                                               && !string.IsNullOrWhiteSpace(x.Value))
                                      .ToList();

                    // The provider is added even when no claim survives the filter, in which case
                    // Claims is an empty list.
                    options.AuthenticationProviders.Add(new MockAuthenticationProvider
                                                        {
                                                            Name = providerConfig.Key,
                                                            IsEnabled = providerConfig["IsEnabled"].ToBooleanOrDefault(true),
                                                            Claims = mockClaims
                                                        });

                    break;
                default:
                    // Any provider type other than cookie, jwt, openidconnect or mock stops
                    // startup. Type matching ignores case because the value is lower-cased first.
                    throw new InvalidOperationException($"provider not supported: {type}");
            }
        }

        // Disabled providers are not counted, so a single enabled OpenID provider keeps the
        // configured default authentication scheme.
        int enabledOpenIdProviders = options.AuthenticationProviders.OfType<OpenIdAuthenticationProvider>().Count(x => x.IsEnabled);
        // With zero or one enabled OpenID Connect provider, the configured
        // DefaultAuthenticationScheme and an unset PostConfiguration are kept. For example, two
        // enabled entries keyed "a.local-5001" and "b.local-5002" give a count of 2, so "smart"
        // replaces the configured default.
        if (enabledOpenIdProviders > 1)
        {
            // the Selector resolves the requested scheme by url
            options.DefaultAuthenticationScheme = "smart";
            // With more than one enabled OpenID Connect provider, the default scheme becomes a
            // policy scheme named "smart" that forwards each request to a scheme chosen from the
            // request host.
            options.PostConfiguration = auth => auth.AddPolicyScheme("smart", "Url Based", options =>
                                                                                            {
                                                                                                // The selector runs on each request that reaches the
                                                                                                // "smart" scheme and reads only the Host header.
                                                                                                // Host.Value includes the port when one is present,
                                                                                                // so the same host on two ports selects two
                                                                                                // different schemes.
                                                                                                options.ForwardDefaultSelector = context =>
                                                                                                                                 {
                                                                                                                                     // The scheme name is the host value with ':'
                                                                                                                                     // replaced by '-', so "portal.local:5001" selects
                                                                                                                                     // the scheme "portal.local-5001". An OpenID
                                                                                                                                     // provider's configuration key must match this form
                                                                                                                                     // for its host.
                                                                                                                                     return context.Request.Host.Value
                                                                                                                                                   .Replace(":", "-");
                                                                                                                                 };
                                                                                            });
        }

        // All providers are registered together after the loop, so the "smart" post-configuration
        // above is included.
        services.AddAppAuthenticationCore(options);

        // The caller's delegate is applied as is. When Startup passes none, the empty delegate
        // from the top of the method leaves authorization at its built-in options.
        services.AddAuthorization(authzOptions);

        // The same collection is returned so further registrations can be chained.
        return services;
    }

    /// <summary>
    /// Authentication runs before authorization, so policies see the authenticated user.
    /// </summary>
    public static IApplicationBuilder UseAppAuthentication(this IApplicationBuilder app)
    {
        // Runs the authentication middleware for the providers registered by
        // AddAppAuthenticationCore, so that HttpContext.User is set from the chosen scheme before
        // any policy is checked.
        app.UseAppAuthenticationCore();
        // Enforces the policies given to AddAuthorization, including the fallback policy for
        // endpoints with no authorization metadata. In Startup this call sits between UseRouting
        // and UseEndpoints, so the matched endpoint and its metadata are known when the check
        // runs.
        app.UseAuthorization();
        return app;
    }
}
