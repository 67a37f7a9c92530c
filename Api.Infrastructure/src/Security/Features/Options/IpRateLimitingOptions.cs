/*
 * Extends the AspNetCoreRateLimit IP rate limit options with an on/off switch.
 */
using AspNetCoreRateLimit;

namespace Api.Infrastructure.Security.Features.Options;

public class IpRateLimitingOptions : IpRateLimitOptions
{
    public bool IsEnabled { get; set; }
}
