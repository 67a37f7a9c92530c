/*
 * Holds cookie policy settings bound from JSON: an on/off switch, the Secure policy, and SameSite
 * and HttpOnly settings that default to Lax and Always.
 */
using Microsoft.AspNetCore.CookiePolicy;
using Microsoft.AspNetCore.Http;
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class CookiePolicyOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }

    [JsonPropertyName(nameof(Secure))]
    public CookieSecurePolicy Secure { get; set; }

    [JsonPropertyName(nameof(MinimumSameSitePolicy))]
    public SameSiteMode MinimumSameSitePolicy { get; set; } = SameSiteMode.Lax;

    [JsonPropertyName(nameof(HttpOnly))]
    public HttpOnlyPolicy HttpOnly { get; set; } = HttpOnlyPolicy.Always;
}
