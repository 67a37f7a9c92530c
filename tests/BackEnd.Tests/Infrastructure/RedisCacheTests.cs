using Api.Infrastructure.Cache;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.Infrastructure;

public class RedisCacheTests
{
    [Fact]
    public async Task Cache_sets_gets_counts_scans_removes_and_locks()
    {
        var cache = new ServiceCollection().AddLogging()
            .AddRedisCache(o => o.ConnectionString = "127.0.0.1:6379,abortConnect=false")
            .BuildServiceProvider().GetRequiredService<IRedisCacheService>();
        var tag = "t" + Guid.NewGuid().ToString("N");

        await cache.SetStringAsync($"{tag}:a", "one");
        cache.Save($"{tag}:b", "two");
        Assert.Equal("one", await cache.GetStringAsync($"{tag}:a"));
        Assert.Equal("two", await cache.GetAsync($"{tag}:b"));
        // A missing counter starts at 1, and the next call adds the step: 1 + 5 = 6.
        Assert.Equal(1, await cache.IncreaseAsync($"{tag}:n"));
        Assert.Equal(6, await cache.IncreaseAsync($"{tag}:n", 5));
        // Compares the last character of each key found under the tag.
        Assert.Equal(new[] { "a", "b", "n" }, (await cache.GetKeysAsync(tag)).Select(k => k.ToString()[^1..]).Order());

        await cache.RemoveAsync($"{tag}:a");
        await cache.DeleteKeyAsync($"{tag}:b");
        Assert.False(await cache.KeyExistsAsync($"{tag}:a"));
        Assert.Null(await cache.GetAsync($"{tag}:b"));

        var held = await cache.AcquireDistributedLockAsync($"{tag}:lock");
        // A second acquire on a held lock throws at once instead of waiting.
        await Assert.ThrowsAsync<InvalidOperationException>(() => cache.AcquireDistributedLockAsync($"{tag}:lock"));
        held.Dispose();
        (await cache.AcquireDistributedLockAsync($"{tag}:lock", TimeSpan.FromSeconds(5))).Dispose();

        // A holder whose lock expired does not release the next holder's lock.
        var expired = await cache.AcquireDistributedLockAsync($"{tag}:lock", TimeSpan.FromMilliseconds(100));
        // Waits 300 ms, past the 100 ms expiry, so the next holder can take the lock.
        await Task.Delay(300);
        using var next = await cache.AcquireDistributedLockAsync($"{tag}:lock");
        expired.Dispose();
        await Assert.ThrowsAsync<InvalidOperationException>(() => cache.AcquireDistributedLockAsync($"{tag}:lock"));

        // Both writes are queued inside the callback and carried out by TransactionAsync.
        await cache.TransactionAsync(t =>
        {
            t.StringSetAsync($"{tag}:x", "1", TimeSpan.FromMinutes(1));
            t.StringSetAsync($"{tag}:y", "2", TimeSpan.FromMinutes(1));
        });
        Assert.Equal("12", await cache.GetAsync($"{tag}:x") + await cache.GetAsync($"{tag}:y"));
        await cache.RemoveAsync($"{tag}:n");
    }
}
