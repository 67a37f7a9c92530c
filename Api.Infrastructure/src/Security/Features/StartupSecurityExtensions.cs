/*
 * Translates bound SecurityOptions into one SecuritySettings object and passes it to
 * AddSecurityFeatures; UseAppSecurityFeatures forwards to UseSecurityFeatures. Each enabled
 * section becomes a flag, an array or a configuration delegate. The delegates capture the options
 * object and read it only when invoked, not during AddAppSecurityFeatures, so changes made to it
 * before then are seen. A disabled or absent section leaves its setting at whatever
 * SecuritySettings starts with.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using AspNetCoreRateLimit;
using Microsoft.AspNetCore.CookiePolicy;
using Microsoft.AspNetCore.HostFiltering;
using Api.Infrastructure.Security.Features.Core;
using Microsoft.AspNetCore.Http;
using Ganss.Xss;
using Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy;
using Api.Infrastructure.Security.Features.Options;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Antiforgery;

namespace Api.Infrastructure.Security.Features;

/// <summary>
/// Provides extension methods for configuring and using selected ASP.NET Core security features.
/// </summary>
/// <remarks>These extension methods simplify the integration of common security features—such as HTTPS
/// redirection, HSTS, CSP, cookie policies, and host filtering—into your application's startup pipeline. Use these
/// methods in your Program.cs or Startup.cs to enable and configure security-related middleware and services with
/// minimal boilerplate. Most features are disabled by default; enable and configure each feature as needed via the
/// provided options.</remarks>
public static class StartupSecurityExtensions
{
    public static IServiceCollection AddAppSecurityFeatures(this IServiceCollection services, 
        SecurityOptions? options = null)
    {
        // With no options, every check below fails, so only the HSTS and HTTPS redirection flags
        // are set, both to false.
        options ??= new SecurityOptions();
        // HSTS and HTTPS redirection are plain flags read once here, unlike the delegate-based
        // settings below.
        var securitySettings = new SecuritySettings
        {

            EnableHsts = options.Hsts?.IsEnabled ?? false,
            EnableHttpsRedirection = options.HttpsRedirection?.IsEnabled ?? false,
        };

        // The delegate copies the three cookie settings when invoked and reads
        // options.CookiePolicy at that time.
        if (options.CookiePolicy?.IsEnabled ?? false)
        {
            securitySettings.CookiePolicyOptions = o =>
            {
                o.MinimumSameSitePolicy = options.CookiePolicy.MinimumSameSitePolicy;
                o.Secure = options.CookiePolicy.Secure;
                o.HttpOnly = options.CookiePolicy.HttpOnly;
            };
        }

        // Only the header name is passed on; nothing else about anti-forgery is configured here.
        if (options.AntiForgery?.IsEnabled ?? false)
        {
            securitySettings.AntiForgeryOptions = o =>
            {
                o.HeaderName = options.AntiForgery.HeaderName;
            };
        }
                        

        // The default name and the policy collection are captured now. A null Policies becomes an
        // empty collection, which triggers the fallback policy below.
        if (options.Cors?.IsEnabled ?? false)
        {
            var defaultPolicyName = options.Cors.DefaultPolicyName;
            var policies = options.Cors.Policies ?? new CorsPolicies();
            securitySettings.CorsOptions = o =>
            {
                // Enumeration covers only keyed entries; the separate Default property of
                // CorsPolicies never becomes a policy here.
                foreach (var item in policies)
                {
                    var allowCredentials = item.Value.AllowCredentials;
                    var allowAnyOrigin   = item.Value.AllowAnyOrigin;

                    // A policy allowing credentials from any origin is skipped and never
                    // registered.
                    if (allowCredentials && allowAnyOrigin)
                        continue; // skip insecure

                    // Null lists become empty arrays, so an entry with no allow-any flag and no
                    // list passes an empty allowance rather than null.
                    var allowedOrigins = item.Value.AllowedOrigins ?? [];
                    var allowAnyMethod = item.Value.AllowAnyMethod;
                    var allowedMethods = item.Value.AllowedMethods ?? [];
                    var allowAnyHeader = item.Value.AllowAnyHeader;
                    var allowedHeaders = item.Value.AllowedHeaders ?? [];

                    // In each pair below, a true allow-any flag wins over its list; a false flag
                    // uses the list even when it is empty.
                    o.AddPolicy(item.Key, configurePolicy =>
                    {
                        if (allowAnyHeader)
                        {
                            configurePolicy.AllowAnyHeader();
                        }
                        else
                        {
                            configurePolicy.WithHeaders(allowedHeaders);
                        }

                        if (allowAnyMethod)
                        {
                            configurePolicy.AllowAnyMethod();
                        }
                        else
                        {
                            configurePolicy.WithMethods(allowedMethods);
                        }

                        if (allowAnyOrigin)
                        {
                            configurePolicy.AllowAnyOrigin();
                        }
                        else
                        {
                            configurePolicy.WithOrigins(allowedOrigins);
                        }

                        // Credentials follow the flag directly; the credentials-plus-any-origin
                        // case never reaches this point because of the skip above.
                        if (allowCredentials)
                        {
                            configurePolicy.AllowCredentials();
                        }
                        else
                        {
                            configurePolicy.DisallowCredentials();
                        }
                    });
                }

                // Without a configured name, the first entry the dictionary enumerates becomes the
                // default. For example, entries Web and Admin with no DefaultPolicyName give Web.
                if (string.IsNullOrWhiteSpace(defaultPolicyName) && policies.Any())
                {
                    defaultPolicyName = policies.First()
                                                .Key;
                }

                // With no entries, an empty policy named Default is added and chosen. This
                // overrides any configured DefaultPolicyName, so the default always names a
                // registered policy in this case.
                if (!policies.Any())
                {
                    defaultPolicyName = "Default";

                    // always there’s at least one policy
                    o.AddPolicy(defaultPolicyName, b =>
                    {
                    });
                }

                // When entries exist, the name is used as given and is not checked against the
                // registered policies.
                o.DefaultPolicyName = defaultPolicyName;
            };
        }

        if (options.HostFiltering?.IsEnabled ?? false)
        {
            // The configured host list is assigned directly; it is neither copied nor checked
            // here.
            securitySettings.HostFilteringOptions = o => { o.AllowedHosts = options.HostFiltering.AllowedHosts; };
        }

        if (options.ContentSecurityPolicy?.IsEnabled ?? false)
        {
            // All eleven directives are copied, including unset ones, so these fields in the
            // target end up exactly as configured.
            securitySettings.ContentSecurityPolicyOptions = o =>
            {
                o.Connect = options.ContentSecurityPolicy.Connect;
                o.Default = options.ContentSecurityPolicy.Default;
                o.Font = options.ContentSecurityPolicy.Font;
                o.Image = options.ContentSecurityPolicy.Image;
                o.Script = options.ContentSecurityPolicy.Script;
                o.Style = options.ContentSecurityPolicy.Style;
                o.Worker = options.ContentSecurityPolicy.Worker;
                o.Frame = options.ContentSecurityPolicy.Frame;
                o.FrameAncestors = options.ContentSecurityPolicy.FrameAncestors;
                o.Sandbox = options.ContentSecurityPolicy.Sandbox;
                o.Object = options.ContentSecurityPolicy.Object;
            };
        }

        if (options.HttpHeaders?.IsEnabled ?? false)
        {
            // This only ever turns the flag on; a disabled section leaves the initial value.
            securitySettings.EnableHttpHeaders = true;
        }

        // There are no braces, so only this assignment belongs to the if. The delegate copies
        // sixteen IpRateLimitOptions properties one by one, reading options.IpRateLimiting when
        // invoked.
        if (options.IpRateLimiting?.IsEnabled ?? false)
            securitySettings.IpRateLimitOptions = o =>
            {
                var r = options.IpRateLimiting;
                                o.IpPolicyPrefix                 = r.IpPolicyPrefix;
                                o.ClientWhitelist                = r.ClientWhitelist;
                                o.EndpointWhitelist              = r.EndpointWhitelist;
                                o.GeneralRules                   = r.GeneralRules;
                                o.IpWhitelist                    = r.IpWhitelist;
                                o.ClientIdHeader                 = r.ClientIdHeader;
                                o.HttpStatusCode                 = r.HttpStatusCode;
                                o.QuotaExceededMessage           = r.QuotaExceededMessage;
                                o.QuotaExceededResponse          = r.QuotaExceededResponse;
                                o.RealIpHeader                   = r.RealIpHeader;
                                o.StackBlockedRequests           = r.StackBlockedRequests;
                                o.DisableRateLimitHeaders        = r.DisableRateLimitHeaders;
                                o.EnableEndpointRateLimiting     = r.EnableEndpointRateLimiting;
                                o.EnableRegexRuleMatching        = r.EnableRegexRuleMatching;
                                o.RateLimitCounterPrefix         = r.RateLimitCounterPrefix;
                                o.RequestBlockedBehaviorAsync    = r.RequestBlockedBehaviorAsync;
            };

        if (options.IpFiltering?.IsEnabled ?? false)
        {
            // Each list is copied into an array, and an absent list becomes empty. When the
            // section is off, neither setting is assigned.
            securitySettings.AllowedIps = options.IpFiltering?.AllowedIps?.ToArray() ?? [];
            securitySettings.AllowedCountries = options.IpFiltering?.AllowedCountries?.ToArray() ?? [];
        }

        // When a list is null, it falls back to the library's HtmlSanitizerDefaults. An empty list
        // stays empty and allows nothing of that kind, for example no tags at all.
        if (options.Sanitization is not null)
        {
            securitySettings.HtmlSanitizerOptions = new Ganss.Xss.HtmlSanitizerOptions
            {
                AllowedAttributes = options.Sanitization.AllowedAttributes?.ToHashSet() ?? 
                                    HtmlSanitizerDefaults.AllowedAttributes,
                AllowedSchemes = options.Sanitization.AllowedSchemes?.ToHashSet() ?? HtmlSanitizerDefaults.AllowedSchemes,
                AllowedTags = options.Sanitization.AllowedTags?.ToHashSet() ?? HtmlSanitizerDefaults.AllowedTags,
                UriAttributes = options.Sanitization.UriAttributes?.ToHashSet() ?? HtmlSanitizerDefaults.UriAttributes,
            };
            securitySettings.HtmlSanitizerOptions.AllowedAtRules = options.Sanitization.AllowedAtRules?.ToHashSet() ?? 
                                                                   HtmlSanitizerDefaults.AllowedAtRules;
            // The fallback for CSS classes is HtmlSanitizerDefaults.AllowedClasses.
            securitySettings.HtmlSanitizerOptions.AllowedCssClasses =
                options.Sanitization.AllowedCssClasses?.ToHashSet() ?? HtmlSanitizerDefaults.AllowedClasses;
            securitySettings.HtmlSanitizerOptions.AllowedCssProperties =
                options.Sanitization.AllowedCssProperties?.ToHashSet() ?? HtmlSanitizerDefaults.AllowedCssProperties;
        }

        if (options.ForwardedHeaders?.IsEnabled ?? false)
        {
            // AllowAll accepts X-Forwarded-For, -Proto and -Host from any sender. Clearing
            // KnownNetworks and KnownProxies removes the framework's loopback-only defaults.
            // Turning off RequireHeaderSymmetry accepts headers with differing entry counts.
            if (options.ForwardedHeaders?.AllowAll ?? false)
            {
                securitySettings.ForwardedHeadersOptions = o =>
                {
                    o.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto |
                                         ForwardedHeaders.XForwardedHost;
                    o.RequireHeaderSymmetry = false;
                    o.KnownNetworks.Clear();
                    o.KnownProxies.Clear();
                };
            }
            else
            {
                // Without AllowAll, the delegate changes nothing and the framework defaults apply.
                securitySettings.ForwardedHeadersOptions = o =>
                {
                };
            }
        }

        // Everything gathered above is handed over in this single call.
        services.AddSecurityFeatures(securitySettings);

        return services;
    }

    public static IApplicationBuilder UseAppSecurityFeatures(this IApplicationBuilder app)
    {
        // Returns the same builder so calls can be chained.
        app.UseSecurityFeatures();

        return app;
    }
}
