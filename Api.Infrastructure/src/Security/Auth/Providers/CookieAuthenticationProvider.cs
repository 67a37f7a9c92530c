/*
 * Registers a cookie authentication scheme under the name held in Name, which the constructor sets
 * to "Cookies". Build copies the forward-scheme and access-denied properties onto the cookie
 * options only when they hold non-blank text, so unset ones keep the handler's defaults. Every
 * cookie event handler logs inside nested Serilog context properties that mark the operation and
 * the scheme. The access-denied and login-redirect handlers also change the response. The options
 * delegate captures this, so it reads the properties when the framework builds the options, not at
 * the moment Build is called.
 */
using Api.Infrastructure.Security.Auth.Core;
using IdentityServer4.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Context;
using Log = Serilog.Log;

namespace Api.Infrastructure.Security.Auth.Providers;

/// <summary>
/// Cookie scheme provider in which each nullable string property is optional and is ignored when it
/// is null, empty or whitespace.
/// </summary>
public class CookieAuthenticationProvider : AuthenticationProvider
{
    public CookieAuthenticationProvider()
    {
        // Passed to AddCookie in Build as the scheme name, so it must differ from the names of
        // other registered schemes, since registering a second scheme with the same name fails.
        Name = "Cookies";
    }

    /// <summary>
    /// Feeds the options' AccessDeniedPath, which only shapes the redirect URI handed to
    /// OnRedirectToAccessDenied; that handler below answers with 403 itself instead of redirecting.
    /// </summary>
    public string? AccessDeniedPath { get; set; }
    /// <summary>
    /// Each Forward* value names another scheme that the cookie handler hands the matching
    /// operation to; ForwardDefault covers any operation whose specific forward is unset.
    /// </summary>
    public string? ForwardSignOut { get; set; }
    public string? ForwardSignIn { get; set; }
    public string? ForwardChallenge { get; set; }
    public string? ForwardDefault { get; set; }
    public string? ForwardAuthenticate { get; set; }
    public string? ForwardForbid { get; set; }

    public override void Build(AuthenticationBuilder auth)
    {
        auth.AddCookie(Name, o =>
        {
            if (!string.IsNullOrWhiteSpace(AccessDeniedPath))
            {
                o.AccessDeniedPath = AccessDeniedPath;
            }

            // The IsNullOrWhiteSpace guards keep the handler default of no forwarding when a
            // property is blank; for example, ForwardChallenge = " " leaves challenges to the
            // cookie scheme itself.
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
            if (!string.IsNullOrWhiteSpace(AccessDeniedPath))
            {
                o.AccessDeniedPath = AccessDeniedPath;
            }

            // HttpOnly keeps the auth cookie out of reach of page scripts through document.cookie.
            o.Cookie.HttpOnly = true;

            o.Events.OnSigningOut = async e =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Signing out");
                        }
                    }
                };

            o.Events.OnSignedIn = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Signed-in ");
                            return Task.CompletedTask;
                        }
                    }
                };

            o.Events.OnSigningIn = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Signing-in ");
                            return Task.CompletedTask;
                        }
                    }
                };
            o.Events.OnSigningOut = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Signing out ");
                            return Task.CompletedTask;
                        }
                    }
                };

            // Only logs; the principal read from the cookie is neither rejected nor replaced, so
            // it is accepted as is.
            o.Events.OnValidatePrincipal = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Validating Principal ");
                            return Task.CompletedTask;
                        }
                    }
                };

            o.Events.OnRedirectToLogout = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Redirecting to Logout ");
                            return Task.CompletedTask;
                        }
                    }
                };

            // Replaces the default redirect to AccessDeniedPath: the response gets status 403 and
            // a short inline HTML heading written by WriteHtmlAsync, so the client stays on the
            // URL it requested.
            o.Events.OnRedirectToAccessDenied = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {
                            Log.Information("Access denied ");

                            ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
                            return ctx.Response.WriteHtmlAsync("<h2 style='color: red;'>دسترسی غیر مجاز</h2>");
                        }
                    }
                };

            o.Events.OnRedirectToReturnUrl = ctx =>
                {
                    using (LogContext.PushProperty("Operation", "Authentication"))
                    {
                        using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                        {

                            Log.Information("Redirecting to return url {@Context}", ctx.RedirectUri);
                            return Task.CompletedTask;
                        }
                    }
                };

            // Splits login challenges by path. A request path starting with "/api"
            // (case-sensitive, e.g. "/api/orders") gets an empty 401 so API clients see the
            // failure directly. Any other path, e.g. "/Api/orders" or "/home", is redirected to
            // the login URI in RedirectUri.
            o.Events.OnRedirectToLogin = context =>
            {
                using (LogContext.PushProperty("Operation", "Authentication"))
                {
                    using (LogContext.PushProperty("AuthenticationScheme", "Cookie"))
                    {
                        Log.Information("Redirecting to Login with {@Context}", context.RedirectUri);

                        // A null path value skips the API check and falls through to the redirect.
                        if (context.Request.Path.Value != null)
                        {
                            if (context.Request.Path.Value.StartsWith("/api"))
                            {
                                Log.Information("Api Request, returning 401 instead");

                                // Clear drops headers or body already set on the response so that
                                // only the 401 status goes out.
                                context.Response.Clear();
                                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                                return Task.FromResult(0);
                            }
                        }
                        context.Response.Redirect(context.RedirectUri);
                        return Task.FromResult(0);
                    }
                }
            };

        });

    }
}
