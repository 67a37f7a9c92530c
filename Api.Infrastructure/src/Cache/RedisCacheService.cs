/*
 * Wraps one StackExchange.Redis connection for string caching, counters, transactions, key scans,
 * distributed locks and whole-server flushes. The constructor connects synchronously and keeps a
 * database handle, which nearly all methods use, and one server handle, which only the key scan
 * uses. Expiry defaults differ by path: SetStringAsync falls back to seven days, while Save and
 * the lock fall back to their options. Lock acquisition is passed to RedisDistributedLock, and
 * ClearAsync walks every configured endpoint rather than the stored server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StackExchange.Redis;

namespace Api.Infrastructure.Cache; 

public class RedisCacheService : IRedisCacheService
{
    private readonly ConnectionMultiplexer _connection;
    private readonly IDatabase _database;
    private readonly IOptions<RedisServiceOptions> _opt;
    private readonly ILogger _logger;
    private readonly IServer _server;

    /// <summary>
    /// Connects at construction, so resolving this singleton blocks on the network and fails if
    /// Redis cannot be reached with the parsed options.
    /// </summary>
    public RedisCacheService(IOptions<RedisServiceOptions> opt, ILogger<RedisCacheService> logger)
    {
        _opt = opt;
        _logger = logger;
            
        // note that we didn't pass an instance of textwriter to get errors otherwise we have to define a config setting
        // for knowning whether to set password or not
        var options = ConfigurationOptions.Parse(opt.Value.ConnectionString);
        // The Password option replaces any password carried in the connection string.
        options.Password = opt.Value.Password;
            
        _connection = ConnectionMultiplexer.Connect(options);
        _database = _connection.GetDatabase();

        // The server is the connection string's first endpoint, so GetKeysAsync only scans that
        // one server.
        _server = _connection.GetServer(options.EndPoints[0]);
    }

    /// <summary>
    /// Returns the ConnectionMultiplexer - can be used to available later by DI
    /// Example : To use Redis For Publication-Subscription
    /// </summary>
    public ConnectionMultiplexer Connection => _connection;

    /// <summary>
    /// Returns collection of keys filtered by tag
    /// </summary>
    /// <param name="tag"></param>
    /// <returns></returns>
    public async Task<IEnumerable<RedisKey>> GetKeysAsync(string tag)
    {
        try
        {
            // The pattern matches keys containing the tag anywhere, so tag "user" finds "user:1"
            // and "olduser", and an empty tag matches every key; all matches are gathered into a
            // list before returning.
            var enumerator = _server.KeysAsync(pattern: $"*{tag}*").GetAsyncEnumerator();

            var keys = new List<RedisKey>();
            while (await enumerator.MoveNextAsync())
            {
                keys.Add(enumerator.Current);
            }

            return keys;
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "RedisCacheServer.GetKeysAsync threw exception");
            throw;
        }
    }

    public async Task<bool> KeyExistsAsync(string key)
    {
        return await _database.KeyExistsAsync(key);
    }

    public async Task<string> GetStringAsync(string key)
    {
        // The RedisValue converts implicitly to string, giving null for a missing key.
        return await _database.StringGetAsync(key);
    }

    public async Task SetStringAsync(string key, string value, TimeSpan expiry = default)
    {
        // A default TimeSpan is zero, so passing zero also gets the seven-day expiry; this method
        // never stores a key without expiry.
        if (expiry == default)
        {
            expiry = TimeSpan.FromDays(7);
        }

        await _database.StringSetAsync(key, value, expiry);
    }

    public void Save(string key, string value)
    {
        // Unlike SetStringAsync, this synchronous write uses DefaultCacheExpiry, five minutes
        // unless configured.
        var cacheExpirySetting = _opt.Value.DefaultCacheExpiry;
        _database.StringSet(key, value, cacheExpirySetting);
    }

    public async Task<string> GetAsync(string key)
    {
        return await _database.StringGetAsync(key);
    }

    public async Task DeleteKeyAsync(string key)
    {
        try
        {
            await _database.KeyDeleteAsync(key);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "RedisCacheServer.DeleteKeyAsync threw exception.");
            throw;
        }
    }

    public async Task<long> IncreaseAsync(string key)
    {
        // Redis treats a missing key as 0, so the first call returns 1; a non-integer value makes
        // Redis return an error.
        return await _database.StringIncrementAsync(key);
    }

    public async Task<long> IncreaseAsync(string key, long value)
    {
        return await _database.StringIncrementAsync(key, value);
    }

    public async Task TransactionAsync(Action<ITransaction> operation)
    {
        // Commands the operation queues on the transaction run only at ExecuteAsync, so the
        // operation must not await their tasks inside the callback.
        var t = _database.CreateTransaction();
        operation.Invoke(t);
        await t.ExecuteAsync();
    }

    public async Task RemoveAsync(string key)
    {
        await _database.KeyDeleteAsync(key);
    }

    public async Task<IDisposable> AcquireDistributedLockAsync(
        string key, TimeSpan? expiry = null)
    {
        // RedisDistributedLock takes the lock in its constructor and throws
        // InvalidOperationException when the key is already held.
        var lockExpiryTime = expiry ?? _opt.Value.DefaultLockExpiry;

        return new RedisDistributedLock(_database, key, lockExpiryTime);
    }

    public async Task ClearAsync()
    {
        // Only configured endpoints are flushed; FLUSHALL needs admin commands allowed in the
        // connection options.
        var endpoints = _connection.GetEndPoints(true);
        foreach (var endpoint in endpoints)
        {
            var server = _connection.GetServer(endpoint);
            await server.FlushAllDatabasesAsync();
        }
    }
}
