using System;
using StackExchange.Redis;

namespace Api.Infrastructure.Cache;

/// <summary>
/// The lock is a Redis key holding this machine's name and a value of this holder's own. Dispose
/// releases it only while the stored value still matches.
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

        // The token is unique to this holder, so a holder whose lock expired cannot release the
        // lock another holder took after it.
        _token = $"{Environment.MachineName}:{Guid.NewGuid()}";

        if (!db.LockTake(key, _token, expiry))
            throw new InvalidOperationException("cannot take lock");
    }

    public void Dispose()
    {
        _db.LockRelease(_key, _token);
    }
}
