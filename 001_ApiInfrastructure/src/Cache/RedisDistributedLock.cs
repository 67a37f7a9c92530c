using System;
using StackExchange.Redis;

namespace Api.Infrastructure.Cache;

/// <summary>
/// The lock is a Redis key holding this machine's name. Dispose releases it only while the stored
/// value still matches.
/// </summary>
public class RedisDistributedLock : IDisposable
{
    private readonly IDatabase _db;
    private readonly string _key;
    private readonly TimeSpan _expiry;

    private RedisValue _token;

    public RedisDistributedLock(IDatabase db, string key, TimeSpan expiry)
    {
        _db = db;
        _key = key;

        // The token is the machine name, so two holders on the same machine share a token and
        // either one can release the other's lock.
        _token = Environment.MachineName;

        if (!db.LockTake(key, _token, expiry))
            throw new InvalidOperationException("cannot take lock");
    }

    public void Dispose()
    {
        _db.LockRelease(_key, _token);
    }
}
