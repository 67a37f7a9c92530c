/*
 * Registers a bearer-token scheme through IdentityServer's AddIdentityServerAuthentication, named
 * by Name, which the constructor sets to "Bearer". Build maps the authority, audience, issuer
 * check and HTTPS-metadata settings straight onto the token options. Forward schemes and valid
 * issuers are applied only when they hold values. The event set is replaced with handlers that log
 * each stage under Serilog context properties and return without touching the result, so
 * validation outcomes stay with the handler.
 */
using Api.Infrastructure.Security.Auth.Core;
using IdentityServer4;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Serilog.Context;
using Log = Serilog.Log;

namespace Api.Infrastructure.Security.Auth.Providers;

public class JwtBearerAuthenticationProvider : AuthenticationProvider
{

    /// <summary>
    /// Both default to true, while the other settings default to null or false.
    /// </summary>
    public bool ValidateIssuer { get; set; } = true;
    public bool RequireHttpsMetadata { get; set; } = true;

    public JwtBearerAuthenticationProvider()
    {
        Name = "Bearer";
    }

    public string? Authority { get; set; }
    public string? Audience { get; set; }
    /// <summary>
    /// Applied only when non-empty, so null or an empty array keeps whatever ValidIssuers the token
    /// parameters already hold.
    /// </summary>
    public string[]? ValidIssuers { get; set; }
    public string? ForwardSignOut { get; set; }
    public string? ForwardSignIn { get; set; }
    public string? ForwardChallenge { get; set; }
    public string? ForwardDefault { get; set; }
    public string? ForwardAuthenticate { get; set; }
    /// <summary>
    /// When true, Build swaps in a backchannel HttpClientHandler whose
    /// CheckCertificateRevocationList is false; no other handler setting is changed.
    /// </summary>
    public bool IgnoreCertificateValidation { get; set; }
    public string? ForwardForbid { get; set; }

    public override void Build(AuthenticationBuilder auth)
    {
        auth.AddIdentityServerAuthentication(Name, o =>
        {
            // Copied even when null, unlike the guarded forward settings below.
            o.Authority = Authority;
            o.Audience = Audience;

            o.TokenValidationParameters.ValidateIssuer = ValidateIssuer;

            if (ValidIssuers != null && ValidIssuers.Length > 0)
            {
                o.TokenValidationParameters.ValidIssuers = ValidIssuers;
            }

            // With true, the default, metadata is fetched only from an HTTPS authority.
            o.RequireHttpsMetadata = RequireHttpsMetadata;

            // Same rule as the cookie provider: a blank forward value leaves the matching
            // operation with this scheme.
            if (!string.IsNullOrWhiteSpace(ForwardAuthenticate))
            {
                o.ForwardAuthenticate = ForwardAuthenticate;
            }
            if (!string.IsNullOrWhiteSpace(ForwardDefault))
            {
                o.ForwardDefault = ForwardDefault;
            }
            if (!string.IsNullOrWhiteSpace(ForwardChallenge))
            {
                o.ForwardChallenge = ForwardChallenge;
            }
            if (!string.IsNullOrWhiteSpace(ForwardSignIn))
            {
                o.ForwardSignIn = ForwardSignIn;
            }
            if (!string.IsNullOrWhiteSpace(ForwardSignOut))
            {
                o.ForwardSignOut = ForwardSignOut;
            }
            if (!string.IsNullOrWhiteSpace(ForwardForbid))
            {
                o.ForwardForbid = ForwardForbid;
            }

            if (IgnoreCertificateValidation)
            {
                o.BackchannelHttpHandler = new HttpClientHandler()
                {
                    CheckCertificateRevocationList = false
                };
            }
            // A new JwtBearerEvents replaces the whole event object, so handlers attached earlier
            // are dropped; each handler here only logs and returns a completed task.
            o.Events = new JwtBearerEvents()
            {
                OnAuthenticationFailed = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        // Uses Name for the scheme property, so log entries carry "Bearer" unless
                        // Name is changed after construction.
                        using (LogContext.PushProperty("AuthenticationScheme", Name))
                        {
                            Log.Information("Authentication failed ");
                            return Task.CompletedTask;
                        }
                    }
                },
                OnMessageReceived = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", Name))
                        {
                            Log.Information("Auth Message received ");
                            return Task.CompletedTask;
                        }
                    }
                },
                OnTokenValidated = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", Name))
                        {
                            Log.Information("Token validated ");
                            return Task.CompletedTask;
                        }
                    }
                },
                OnChallenge = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", Name))
                        {
                            Log.Information("On Challenge");
                            return Task.CompletedTask;
                        }
                    }
                },
                OnForbidden = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", Name))
                        {
                            Log.Information("On forbidden");
                            return Task.CompletedTask;
                        }
                    }
                }
            };
        }, null);
    }
}
