using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StackExchange.Redis;

namespace Api.Infrastructure.Cache; 

/// <summary>
/// Redis string cache operations, plus key scans, counters and distributed locks.
/// </summary>
public interface IRedisCacheService
{
    Task<IEnumerable<RedisKey>> GetKeysAsync(string tag);
    Task<bool> KeyExistsAsync(string key);

    Task<string> GetStringAsync(string key);

    /// <summary>
    /// A default expiry stands for seven days in RedisCacheService.
    /// </summary>
    Task SetStringAsync(string key, string value, TimeSpan expiry = default);

    /// <summary>
    /// Sets a serialized string to cache using redis
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    void Save(string key, string value);

    /// <summary>
    /// Gets a string from cache by the key - returns null if not found
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    Task<string> GetAsync(string key);

    /// <summary>
    /// Deletes the key. In RedisCacheService a failure is logged and then rethrown.
    /// </summary>
    Task DeleteKeyAsync(string key);

    /// <summary>
    /// Atomically increase by 1 and returns value of after the increase
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    Task<long> IncreaseAsync(string key);

    /// <summary>
    /// Atomically increase by value and returns value of after the increase
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    Task<long> IncreaseAsync(string key, long value);

    /// <summary>
    /// Invokes the operation and executes a transaction
    /// </summary>
    /// <param name="operation"></param>
    /// <returns></returns>
    Task TransactionAsync(Action<ITransaction> operation);

    /// <summary>
    /// Removes a key - same as delete
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    Task RemoveAsync(string key);

    /// <summary>
    /// Takes a distributed lock, the lock is released when the returned object is disposed
    /// </summary>
    /// <param name="key">key to the lock</param>
    /// <param name="expiry">expiry of the key, actually useful if the instance crushes for any reason</param>
    /// <returns></returns>
    Task<IDisposable> AcquireDistributedLockAsync(string key, TimeSpan? expiry = null);

    /// <summary>
    /// Clears the entire cache
    /// </summary>
    /// <returns></returns>
    Task ClearAsync();
}
