/*
 * Binds RedisServiceOptions through the given delegate and registers the Redis cache as a
 * singleton both as IRedisCacheService and as its concrete type, which exposes Connection.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.Cache;

public static class RedisConfigurationStartup
{
    public static IServiceCollection AddRedisCache(this IServiceCollection services, Action<RedisServiceOptions> options)
    {
        services.Configure(options);

        services.AddSingleton<IRedisCacheService, RedisCacheService>();
        services.AddSingleton<RedisCacheService>();
        return services;
    }
}
