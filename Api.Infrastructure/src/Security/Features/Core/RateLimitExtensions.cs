/*
 * Registers what the AspNetCoreRateLimit library needs for in-memory, IP-based rate limiting. The
 * caller's delegate configures the options, and policies and counters are kept in the memory cache
 * as singletons.
 */
using AspNetCoreRateLimit;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.Security.Features.Core;

public static class RateLimitExtensions
{
    public static IServiceCollection AddAppRateLimit(this IServiceCollection services, Action<IpRateLimitOptions> config)
    {
        services.AddInMemoryRateLimiting();
        services.AddOptions();
        services.AddMemoryCache();
        // The delegate only configures the options; it is not run at registration time.
        services.Configure<IpRateLimitOptions>(config);
        services.AddSingleton<IIpPolicyStore, MemoryCacheIpPolicyStore>();

        services.AddSingleton<IRateLimitCounterStore, MemoryCacheRateLimitCounterStore>();

        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();

        return services;
    }
}
