using System;

namespace Api.Infrastructure.Cache;

/// <summary>
/// Settings for RedisCacheService. Both expiries default to five minutes.
/// </summary>
public class RedisServiceOptions
{
    public string ConnectionString { get; set; }

        
    public string Password { get; set; }
        
    public TimeSpan DefaultCacheExpiry { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// the expiration of distributed lock . the lock can be open before this time with using dispose() in .net or finally in java
    /// </summary>
    public TimeSpan DefaultLockExpiry { get; set; } = TimeSpan.FromMinutes(5);
}
