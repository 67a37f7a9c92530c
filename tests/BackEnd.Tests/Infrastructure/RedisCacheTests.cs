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
            .AddRedisCache(o => o.ConnectionString = "127.0.0.1:6379")
            .BuildServiceProvider().GetRequiredService<IRedisCacheService>();
        var tag = "t" + Guid.NewGuid().ToString("N");

        await cache.SetStringAsync($"{tag}:a", "one");
        cache.Save($"{tag}:b", "two");
        Assert.Equal("one", await cache.GetStringAsync($"{tag}:a"));
        Assert.Equal("two", await cache.GetAsync($"{tag}:b"));
        Assert.Equal(1, await cache.IncreaseAsync($"{tag}:n"));
        Assert.Equal(6, await cache.IncreaseAsync($"{tag}:n", 5));
        Assert.Equal(new[] { "a", "b", "n" }, (await cache.GetKeysAsync(tag)).Select(k => k.ToString()[^1..]).Order());

        await cache.RemoveAsync($"{tag}:a");
        await cache.DeleteKeyAsync($"{tag}:b");
        Assert.False(await cache.KeyExistsAsync($"{tag}:a"));
        Assert.Null(await cache.GetAsync($"{tag}:b"));

        var held = await cache.AcquireDistributedLockAsync($"{tag}:lock");
        await Assert.ThrowsAsync<InvalidOperationException>(() => cache.AcquireDistributedLockAsync($"{tag}:lock"));
        held.Dispose();
        (await cache.AcquireDistributedLockAsync($"{tag}:lock", TimeSpan.FromSeconds(5))).Dispose();
        await cache.RemoveAsync($"{tag}:n");
    }
}
