/*
 * Registers an OpenID Connect scheme, named "OpenIdConnect" unless Name is changed, from this
 * provider's settings. Build copies each property onto OpenIdConnectOptions in a configure lambda,
 * so values are read when the options are first built. Optional settings apply only when set,
 * leaving library defaults otherwise. Every event logs through Serilog under Operation and
 * AuthenticationScheme properties; a remote failure also becomes a redirect to
 * SignedOutRedirectUri, and a redirect to the identity provider for an /api path becomes a bare
 * 401.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Api.Infrastructure.Security.Auth.Core;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using Serilog.Context;

namespace Api.Infrastructure.Security.Auth.Providers;

public class OpenIdAuthenticationProvider : AuthenticationProvider
{
    /// <summary>
    /// These default to true, so issuer validation and HTTPS-only metadata stay on unless
    /// configuration turns them off.
    /// </summary>
    public bool ValidateIssuer { get; set; } = true;
    public bool RequireHttpsMetadata { get; set; } = true;

    public OpenIdAuthenticationProvider()
    {
        Name = "OpenIdConnect";
    }

    /// <summary>
    /// Get or sets the claim type used for name.
    /// </summary>
    public string NameClaimType { get; set; }
    public string AccessDeniedPath { get; set; }
    public string SignedOutRedirectUri { get; set; }

    /// <summary>
    /// Base URL of the identity provider; the library discovers its endpoints and signing keys from
    /// it.
    /// </summary>
    public string Authority { get; set; }
    public string Scope { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string SignInCallbackPath { get; set; }
    public string SignOutCallbackPath { get; set; }

    public bool IgnoreCertificateValidation { get; set; }
    public string SignInScheme { get; set; }
    public string SignOutScheme { get; set; }
    public bool SaveTokens { get; set; }

    /// <summary>
    /// Applied only when it has at least one entry; null or empty leaves the token validation
    /// issuers as the library sets them.
    /// </summary>
    public string[] ValidIssuers { get; set; }

    /// <summary>
    /// Scheme names to forward the matching operation to; each is applied only when non-blank.
    /// </summary>
    public string ForwardSignOut { get; set; }
    public string ForwardSignIn { get; set; }
    public string ForwardChallenge { get; set; }

    public string ForwardDefault { get; set; }
    public string ForwardForbid { get; set; }

    public string ForwardAuthenticate { get; set; }

    /// <summary>
    /// Null falls back to form_post and code below.
    /// </summary>
    public string ResponseMode { get; set; }
    public string ResponseType { get; set; }
    /// <summary>
    /// Nullable, so leaving it unset keeps the library default instead of forcing false.
    /// </summary>
    public bool? GetClaimsFromUserInfoEndpoint { get; set; }

    public override void Build(AuthenticationBuilder auth)
    {
        // Builds a second service provider from the registrations made so far, only to fetch the
        // memory cache. IMemoryCache must already be registered before Build is called, or
        // GetRequiredService throws.
        var provider = auth.Services.BuildServiceProvider();
        var cache = provider.GetRequiredService<IMemoryCache>();

        auth.AddOpenIdConnect(Name, o =>
        {
            o.Authority = Authority;
            // Sign-in state is formatted by CacheStateDataFormat over that cache instead of the
            // library's default format.
            o.StateDataFormat = new CacheStateDataFormat(cache);

            // Scope is split on spaces and must not be null, or Split throws when the options are
            // built. Empty entries are dropped, so "openid  email" adds openid and email alongside
            // any scopes already on the options.
            foreach (var scope in Scope.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries))
                o.Scope.Add(scope);
            
            o.SaveTokens = SaveTokens;
            o.ClientId = ClientId;
            o.ClientSecret = ClientSecret;
            // Path on this app that receives the authority's sign-in response.
            o.CallbackPath = SignInCallbackPath;

            // Blank strings count as unset here, as for the other optional string settings below.
            if (!string.IsNullOrWhiteSpace(AccessDeniedPath))
                o.AccessDeniedPath = AccessDeniedPath;

            if (!string.IsNullOrWhiteSpace(NameClaimType))
                o.TokenValidationParameters.NameClaimType = NameClaimType;

            // Add form_post response mode so tokens do not appear in url which breaks audit logs
            // https://openid.net/specs/oauth-v2-form-post-response-mode-1_0.html
            o.ResponseMode = this.ResponseMode ?? "form_post"; // default needs to be form_post
            // The default is the authorization code flow; ResponseMode and ResponseType from
            // configuration override both defaults.
            o.ResponseType = this.ResponseType ?? "code";

            // HttpOnly keeps the nonce and correlation cookies out of page scripts.
            o.NonceCookie.HttpOnly = true;
            o.CorrelationCookie.HttpOnly = true;

            o.SignedOutRedirectUri = SignedOutRedirectUri;
            o.SignedOutCallbackPath = SignOutCallbackPath;

            // A sign-in round trip that takes longer than 30 minutes is rejected when its callback
            // arrives.
            o.RemoteAuthenticationTimeout = TimeSpan.FromMinutes(30);
            o.TokenValidationParameters.ValidateIssuer = ValidateIssuer;

            if (ValidIssuers != null && ValidIssuers.Length > 0)
                o.TokenValidationParameters.ValidIssuers = ValidIssuers;

            o.RequireHttpsMetadata = RequireHttpsMetadata;

            if (GetClaimsFromUserInfoEndpoint.HasValue)
                o.GetClaimsFromUserInfoEndpoint = GetClaimsFromUserInfoEndpoint.Value;

            // When set, the backchannel to the authority gets a new HttpClientHandler with
            // revocation list checking off; other certificate checks keep their defaults.
            if (IgnoreCertificateValidation)
            {
                o.BackchannelHttpHandler = new HttpClientHandler
                {
                    CheckCertificateRevocationList = false
                };
            }
            // Sign-in and sign-out schemes are set only when non-blank, so unset values keep the
            // library's choice, such as the app's default sign-in scheme.
            if (!string.IsNullOrWhiteSpace(SignInScheme))
                o.SignInScheme = SignInScheme;

            if (!string.IsNullOrWhiteSpace(SignOutScheme))
                o.SignOutScheme = SignOutScheme;

            if (!string.IsNullOrWhiteSpace(ForwardAuthenticate))
                o.ForwardAuthenticate = ForwardAuthenticate;

            if (!string.IsNullOrWhiteSpace(ForwardDefault))
                o.ForwardDefault = ForwardDefault;

            if (!string.IsNullOrWhiteSpace(ForwardForbid))
                o.ForwardForbid = ForwardForbid;

            if (!string.IsNullOrWhiteSpace(ForwardChallenge))
                o.ForwardChallenge = ForwardChallenge;

            if (!string.IsNullOrWhiteSpace(ForwardSignIn))
                o.ForwardSignIn = ForwardSignIn;

            if (!string.IsNullOrWhiteSpace(ForwardSignOut))
                o.ForwardSignOut = ForwardSignOut;

            // Each handler pushes the same two Serilog properties, which apply to log events
            // written inside its using blocks. Handlers that only log return a completed task and
            // leave the library's default handling in place.
            o.Events = new OpenIdConnectEvents
            {
                OnAccessDenied = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Access denied ");
                        return Task.CompletedTask;
                    }
                },
                OnAuthenticationFailed = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Authentication failed ");
                        return Task.CompletedTask;
                    }
                },
                OnMessageReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Auth Message received ");
                        return Task.CompletedTask;
                    }
                },
                OnRemoteFailure = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        // Logs the failure, replaces the response with a 302 to
                        // SignedOutRedirectUri and calls HandleResponse. The library then neither
                        // continues nor rethrows the failure, and the user lands back on that
                        // page.
                        Log.Information(ctx.Failure, "Remote failure, re-routing to home");
                        ctx.Response.Clear();
                        ctx.Response.StatusCode = StatusCodes.Status302Found;
                        ctx.Response.Headers["location"] = SignedOutRedirectUri;
                        ctx.HandleResponse();

                        return Task.CompletedTask;
                    }
                },
                OnTicketReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Ticket received ");
                        return Task.CompletedTask;
                    }
                },
                OnTokenValidated = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Token validated ");
                        return Task.CompletedTask;
                    }
                },
                OnAuthorizationCodeReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Authorization code received ");
                        return Task.CompletedTask;
                    }
                },
                OnRemoteSignOut = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Remote sign out ");
                        return Task.CompletedTask;
                    }
                },
                OnTokenResponseReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Token response received ");
                        return Task.CompletedTask;
                    }
                },
                OnUserInformationReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"User information received ");
                        return Task.CompletedTask;
                    }
                },
                OnRedirectToIdentityProvider = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Redirecting to Identity Provider ");

                        // A path starting with /api gets a bare 401 instead of a redirect;
                        // /api/orders answers 401, while /account is sent to the identity
                        // provider. The test is a case-sensitive prefix match, so /apidocs matches
                        // too.
                        if (ctx.Request.Path.Value != null && ctx.Request.Path.Value.StartsWith("/api"))
                        {
                            Log.Information($"Api Request, returning 401 instead ");
                            ctx.Response.Clear();
                            ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                            // HandleResponse stops the library from writing its own redirect after
                            // this event.
                            ctx.HandleResponse();
                            return Task.FromResult(0);
                        }

                        return Task.CompletedTask;
                    }
                },
                OnSignedOutCallbackRedirect = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Sign-out callback ");
                        return Task.CompletedTask;
                    }
                },
                OnRedirectToIdentityProviderForSignOut = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    using (LogContext.PushProperty("AuthenticationScheme", "OpenId"))
                    {
                        Log.Information($"Redirect to IDP signout ");
                        return Task.CompletedTask;
                    }
                }
            };
        });
    }
}
