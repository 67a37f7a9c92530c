using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.HostFiltering;
using Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy;
using Api.Infrastructure.Security.Features.Core.IpRestriction;
using Ganss.Xss;

namespace Api.Infrastructure.Security.Features.Core
{
  /// <summary>
  /// Holds the switches read by both AddSecurityFeatures and UseSecurityFeatures. Each options
  /// action left null turns its feature off completely, both registration and middleware. The
  /// boolean flags default to false, so HSTS, HTTPS redirection and the security header middleware
  /// stay off unless set. AllowedIps and AllowedCountries turn their restriction on only when
  /// non-empty. HtmlSanitizerOptions must be set for IHtmlSanitizer to be injectable.
  /// </summary>
  public class SecuritySettings
  {
    /// <summary>
    /// Configures specific AntiForgery options
    /// </summary>
    public Action<AntiforgeryOptions> AntiForgeryOptions { get; set; }

        /// <summary>
        /// Configures specific HostFiltering options
        /// </summary>
        public Action<HostFilteringOptions> HostFilteringOptions { get; set; }

        /// <summary>
        /// Configures specific ForwardedHeaders options
        /// </summary>
        public Action<ForwardedHeadersOptions> ForwardedHeadersOptions { get; set; }

        /// <summary>
        /// Configures specific IpRateLimit options
        /// </summary>
        public Action<IpRateLimitOptions> IpRateLimitOptions { get; set; }

        /// <summary>
        /// Configures specific Cros options
        /// </summary>
        public Action<CorsOptions> CorsOptions { get; set; }

        /// <summary>
        /// Configures specific CookiePolicy options
        /// </summary>
        public Action<CookiePolicyOptions> CookiePolicyOptions { get; set; }

        /// <summary>
        /// Configures specific ContentSecurityPolicy options
        /// </summary>
        public Action<CspOptions> ContentSecurityPolicyOptions { get; set; }

        /// <summary>
        /// Enables HSTS -
        /// Let browsers know to only visit our site using SSL - use if general site request is SSL
        /// https://tools.ietf.org/html/rfc6797
        /// </summary>
        public bool EnableHsts { get; set; }

        /// <summary>
        /// Enables security headers middleware
        /// </summary>
        public bool EnableHttpHeaders { get; set; }

        /// <summary>
        /// Enables HTTPS redirection - For example always redirect to https if it comes on http
        /// https://docs.microsoft.com/en-us/aspnet/core/security/enforcing-ssl?view=aspnetcore-3.1&amp;tabs=visual-studio#require-https
        /// </summary>
        public bool EnableHttpsRedirection { get; set; }

        /// <summary>
        /// Allowed Ips, processed with <see cref="IpRestrictionMiddleware"/>
        /// </summary>
        public string[] AllowedIps { get; set; }

        /// <summary>
        /// Allowed Countries, processed with <see cref="CountryRestrictionMiddleware"/>
        /// </summary>
        public string[] AllowedCountries { get; set; }
        
        /// <summary>
        /// HTML sanitizer options
        /// </summary>
        public HtmlSanitizerOptions HtmlSanitizerOptions { get; set; }
    }
}
