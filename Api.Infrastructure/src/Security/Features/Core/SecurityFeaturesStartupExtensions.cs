using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.HostFiltering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc;
using Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy;
using Api.Infrastructure.Security.Features.Core.IpRestriction;
using Ganss.Xss;

namespace Api.Infrastructure.Security.Features.Core
{
  /// <summary>
  /// This is where we setup security features. All extensions that register services start with Add and all that enable a feature start with Use
  /// </summary>
  public static class SecurityFeaturesStartupExtensions
  {
    /// <summary>
    /// Registers services only; each feature is added when its settings member is non-null, and
    /// UseSecurityFeatures re-checks the same members to decide which middleware to enable, so both
    /// methods must agree on the conditions.
    /// </summary>
    public static IServiceCollection AddSecurityFeatures(this IServiceCollection services, SecuritySettings securitySettings)
    {
      // Registered as a singleton so UseSecurityFeatures can read the same instance back from
      // ApplicationServices.
      services.AddSingleton(securitySettings);

      //Forwarded Headers setup
      // https://docs.microsoft.com/en-us/aspnet/core/host-and-deploy/proxy-load-balancer?view=aspnetcore-3.1
      if (securitySettings.ForwardedHeadersOptions != null)
      {
        services.Configure(securitySettings.ForwardedHeadersOptions);
      }

      // Host Filtering configuration
      // https://docs.microsoft.com/en-us/aspnet/core/security/host-filtering?view=aspnetcore-3.1
      if (securitySettings.HostFilteringOptions != null)
      {
        services.AddHostFiltering(securitySettings.HostFilteringOptions);
      }

      //Anti-Forgery
      // https://docs.microsoft.com/en-us/aspnet/core/security/anti-request-forgery?view=aspnetcore-3.1#antiforgery-api-support-in-web-apis
      // https://stackoverflow.com/questions/32755699/why-does-antiforgeryvalidate-throw-required-anti-forgery-cookie-token-is-not
      // https://github.com/aspnet/Docs/issues/5565
      // https://github.com/aspnet/AspNetCore/issues/17441
      // https://github.com/aspnet/AspNetCore/issues/16760
      // https://www.reddit.com/r/aspnetcore/comments/72lix8/angular_2_broken_antiforgery_module_in_asp_net/dn2k6q3/
      // https://dev.to/coolblue-engineering/why-i-say-no-to-the-anti-forgery-token-4m0f
      if (securitySettings.AntiForgeryOptions != null)
      {
        // Runs before the caller's options action, so X-AntiForgery-Token is the header name
        // unless the settings set another.
        services.AddAntiforgery(o => o.HeaderName = "X-AntiForgery-Token");
        services.AddAntiforgery(securitySettings.AntiForgeryOptions);
        // With this global filter every unsafe-method request to controllers is validated for an
        // antiforgery token.
        services.AddControllersWithViews(o =>
          o.Filters.Add(new AutoValidateAntiforgeryTokenAttribute()));
      }

      // Let browsers know to only visit our site using SSL - use if general site request is SSL
      // https://tools.ietf.org/html/rfc6797
      // Do this in the startup.configure method
      // https://docs.microsoft.com/en-us/aspnet/core/security/enforcing-ssl?view=aspnetcore-3.1&tabs=visual-studio

      // Cross-Origin Resource Sharing - CORS
      // https://docs.microsoft.com/en-us/aspnet/core/security/cors?view=aspnetcore-3.1
      if (securitySettings.CorsOptions != null)
      {
        services.AddCors(securitySettings.CorsOptions);
      }

      // Setup Cookie Policy options to be used. If this service is not added the cookie policy middleware will not work
      if (securitySettings.CookiePolicyOptions != null)
      {
        services.AddCookiePolicy(securitySettings.CookiePolicyOptions);
      }

      // App Rate Limiting
      if (securitySettings.IpRateLimitOptions != null)
      {
        // AddAppRateLimit registers the rate limit services that UseIpRateLimiting needs at
        // request time.
        services.AddAppRateLimit(securitySettings.IpRateLimitOptions);
      }

      #region CSP

      if (securitySettings.ContentSecurityPolicyOptions != null)
      {
        services.Configure(securitySettings.ContentSecurityPolicyOptions);
      }
      #endregion

      // Setup HtmlSanitizerOptions to be injected with scoped lifecycle
      // From 6.0.0-beta-2 to 6.0.0-beta-3 HtmlSanitizerOptions has moved to new Ganss.Xss.HtmlSanitizerOptions type and got added to dependency injection. 
      // Added this code so that we can load whitelisted tags from appsettings
      if (securitySettings.HtmlSanitizerOptions != null)
      {
        services.AddSingleton(securitySettings.HtmlSanitizerOptions);
        // Scoped, so each request scope gets its own sanitizer built from the one shared options
        // instance.
        services.AddScoped<IHtmlSanitizer>(s => new Ganss.Xss.HtmlSanitizer(securitySettings.HtmlSanitizerOptions));
      }

      // Country Bases IP restrictions
      services.TryAddSingleton<ICountryIpRepository, DefaultCountryIpRepository>();

      return services;
    }

    /// <summary>
    /// After you register all the security features
    /// you use any that have middleware with this method
    /// Open your startup.configure method and make sure to modify the following methods
    ///
    /// app.UseForwardedHeaders();
    /// app.UseHsts();
    /// app.UseHttpsRedirection();
    /// app.UseHostFiltering();
    /// app.UseCors();
    /// app.UseCookiePolicy();
    /// app.UseIpRateLimiting();
    /// app.UseMiddleware&lt;CspMiddleware&gt;();
    /// app.UseMiddleware&lt;IpRestrictionMiddleware&gt;();
    /// </summary>
    /// <param name="app"></param>
    public static IApplicationBuilder UseSecurityFeatures(this IApplicationBuilder app)
    {
      // Throws if AddSecurityFeatures was not called first, because the settings are only
      // registered there.
      var securitySettings = app.ApplicationServices.GetRequiredService<SecuritySettings>();

      // Must run before other middleware that makes use of headers
      // https://docs.microsoft.com/en-us/aspnet/core/host-and-deploy/proxy-load-balancer?view=aspnetcore-3.1
      if (securitySettings.ForwardedHeadersOptions != null)
      {
        // Must stay first so the scheme and remote IP used by HTTPS redirection, host filtering
        // and the IP and country checks come from the forwarded headers.
        app.UseForwardedHeaders();
      }

      //Enable HSTS correctly - https://tools.ietf.org/html/rfc6797
      if (securitySettings.EnableHsts)
      {
        app.UseHsts();
      }

      // Always redirect to https if it comes on http
      // https://docs.microsoft.com/en-us/aspnet/core/security/enforcing-ssl?view=aspnetcore-3.1&tabs=visual-studio#require-https
      if (securitySettings.EnableHttpsRedirection)
      {
        app.UseHttpsRedirection();
      }

      // Host Filtering
      // Note: Host filtering is also n the launchSettings.json
      // https://docs.microsoft.com/en-us/aspnet/core/fundamentals/servers/kestrel?view=aspnetcore-3.1#configureendpointdefaults-and-configurehttpsdefaults
      if (securitySettings.HostFilteringOptions != null)
      {
        app.UseHostFiltering();
      }

      // Inbound Cors Rules (Rules to be used if an incoming request is a 
      // CORS - Cross-Origin Resource Sharing request - e.g. with client and webapi on seperate servers)
      // https://docs.microsoft.com/en-us/aspnet/core/security/cors?view=aspnetcore-3.1
      if (securitySettings.CorsOptions != null)
      {
        // Runs after forwarded headers and host filtering, so CORS sees the real host and scheme.
        app.UseCors(); // Make sure this is not before the UseForwardedHeaders and UseHostFiltering middleware
      }

      // Add a cookie policy
      if (securitySettings.CookiePolicyOptions != null)
      {
        app.UseCookiePolicy();
      }

      // App Rate Limitting
      if (securitySettings.IpRateLimitOptions != null)
      {
        app.UseIpRateLimiting();
      }

      // Content Security Policy (CSP)
      if (securitySettings.ContentSecurityPolicyOptions != null)
      {
        app.UseMiddleware<CspMiddleware>();
      }

      // security headers
      if (securitySettings.EnableHttpHeaders)
      {
        app.UseMiddleware<HttpHeadersMiddleware>();
      }

      // address bases restrictions
      if (securitySettings.AllowedIps != null && securitySettings.AllowedIps.Any())
      {
        // The allowed list is passed as a constructor argument; an empty or null list skips the
        // middleware entirely rather than blocking everyone.
        app.UseMiddleware<IpRestrictionMiddleware>((object)securitySettings.AllowedIps);
      }

      // country bases restrictions
      if (securitySettings.AllowedCountries != null && securitySettings.AllowedCountries.Any())
      {
        // Country checks run after the IP check, so a request must pass both when both lists are
        // set.
        app.UseMiddleware<CountryRestrictionMiddleware>((object)securitySettings.AllowedCountries);
      }

      // Order matters: rate limiting runs before the IP and country checks, so blocked addresses
      // still count towards rate limits.
      return app;
    }
  }
}
