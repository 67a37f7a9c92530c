/*
 * Root security configuration with one optional section per feature, each read by
 * AddAppSecurityFeatures. A null section counts as disabled. Apart from Sanitization, a section
 * takes effect only when its IsEnabled flag is true. Each JSON property name is pinned to the C#
 * property name.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class SecurityOptions
{
    [JsonPropertyName(nameof(Hsts))]
    public HstsOptions? Hsts { get; set; }

    [JsonPropertyName(nameof(HttpsRedirection))]
    public HttpsRedirectionOptions? HttpsRedirection { get; set; }
    
    [JsonPropertyName(nameof(ForwardedHeaders))]
    public ForwardedHeadersOptions? ForwardedHeaders { get; set; }
    
    [JsonPropertyName(nameof(CookiePolicy))]
    public CookiePolicyOptions? CookiePolicy { get; set; }

    [JsonPropertyName(nameof(Cors))]
    public CorsOptions? Cors { get; set; }

    [JsonPropertyName(nameof(HostFiltering))]
    public HostFilteringOptions? HostFiltering { get; set; }

    [JsonPropertyName(nameof(IpRateLimiting))]
    public IpRateLimitingOptions? IpRateLimiting { get; set; }

    [JsonPropertyName(nameof(ContentSecurityPolicy))]
    public ContentSecurityPolicyOptions? ContentSecurityPolicy { get; set; }

    [JsonPropertyName(nameof(HttpHeaders))]
    public HttpHeadersOptions? HttpHeaders { get; set; }

    [JsonPropertyName(nameof(AntiForgery))]
    public AntiForgeryOptions? AntiForgery { get; set; }

    [JsonPropertyName(nameof(IpFiltering))]
    public IpFilteringOptions? IpFiltering { get; set; }

    /// <summary>
    /// Unlike the other sections, sanitizer settings have no switch: being present is enough to
    /// apply them.
    /// </summary>
    [JsonPropertyName(nameof(Sanitization))]
    public HtmlSanitizerOptions? Sanitization { get; set; }
}
