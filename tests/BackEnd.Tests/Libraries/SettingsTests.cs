/*
 * Exercises the settings services through three stores. Plain, object and typed values are written
 * and read back, later writes replace earlier ones, and missing keys read as null. With the EF
 * store it also checks subject-scoped and per-user values. The Redis and Couchbase stores are each
 * built in a fresh service collection and then checked across separate scopes. The Redis store is
 * also checked to resolve as one shared instance.
 */
using Api.Infrastructure.CoreServices.Settings;
using Api.Infrastructure.CoreServices.Settings.Store;
using Api.Infrastructure.CoreServices.Settings.Store.Couchbase;
using Api.Infrastructure.CoreServices.Settings.Store.Redis;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests.Libraries;

public class SettingsTests(LibraryFixture fx) : IClassFixture<LibraryFixture>
{
    [Fact]
    public async Task Ef_store_keeps_global_subject_and_current_user_values()
    {
        // A fresh id per run keeps rows from earlier runs or other tests from matching.
        var key = LibraryFixture.NewId();
        var settings = fx.Get<ISettingsService>();
        await settings.SetValueAsync(key, "v1");
        // Same key written twice; the read below expects the second value, so a write replaces and
        // does not add.
        await settings.SetValueAsync(key, "v2");
        // Each fx.Get call here resolves the service again, so values must come back from the
        // store rather than from one instance's memory.
        await fx.Get<ISettingsService>().SetValueAsync(key + "o", new[] { 1, 2 });
        Assert.Equal("v2", await fx.Get<ISettingsService>().GetValueAsync(key));
        Assert.Equal(new[] { 1, 2 }, await fx.Get<ISettingsService>().GetValueAsync<int[]>(key + "o"));
        // A key never written reads as null, not as an exception.
        Assert.Null(await fx.Get<ISettingsService>().GetValueAsync(key + "none"));

        await fx.Get<ISubjectSettingsService>().SetValueAsync("client", key, "theme", "dark");
        Assert.Equal("dark", await fx.Get<ISubjectSettingsService>().GetValueAsync("client", key, "theme"));
        // Values are kept per subject id: the same setting name under another id reads as null.
        Assert.Null(await fx.Get<ISubjectSettingsService>().GetValueAsync("client", key + "x", "theme"));

        // A fixed timestamp lets the typed round trip be compared for exact equality.
        var read = new DateTime(2024, 1, 2, 3, 4, 5);
        // User names carry the run key so this user has no stored value from earlier runs.
        fx.As("alice" + key);
        await fx.Get<ICurrentUserSettingsService>().SetValueAsync<DateTime?>("last-read", read);
        Assert.Equal(read, await fx.Get<ICurrentUserSettingsService>().GetValueAsync<DateTime?>("last-read"));
        fx.As("bob" + key);
        // Per-user values are isolated: bob does not see the value alice wrote.
        Assert.Null(await fx.Get<ICurrentUserSettingsService>().GetValueAsync<DateTime?>("last-read"));
    }

    [Fact]
    public async Task Redis_and_Couchbase_stores_keep_plain_and_typed_values()
    {
        // Each action plugs a different store into the builder returned by AddSettings; the same
        // write and read checks then run against each.
        foreach (var setStore in new Action<SettingsServiceBuilder>[]
                 {
                     b => b.SetRedisStore(new RedisSettingsStoreOptions { ConnectionString = "127.0.0.1:6379,abortConnect=false" }),
                     b => b.SetCouchbaseStore(new CouchbaseSettingsStoreOptions { Bucket = "settings", UserName = "u", Password = "p" }),
                 })
        {
            var services = new ServiceCollection().AddLogging();
            setStore(services.AddSettings());
            await using var provider = services.BuildServiceProvider();
            var key = LibraryFixture.NewId();
            // Writes in one scope and reads in another, so values must outlive the scope that
            // stored them.
            using (var scope = provider.CreateScope())
            {
                var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
                await settings.SetValueAsync(key, "v1");
                await settings.SetValueAsync(key, "v2");
                await settings.SetValueAsync(key + "o", new Dictionary<string, int> { ["A"] = 1 });
            }
            using (var scope = provider.CreateScope())
            {
                var settings = scope.ServiceProvider.GetRequiredService<ISettingsService>();
                Assert.Equal("v2", await settings.GetValueAsync(key));
                // Indexing throws if the read returns null, so this also asserts the dictionary
                // came back.
                Assert.Equal(1, (await settings.GetValueAsync<Dictionary<string, int>>(key + "o"))["A"]);
                Assert.Null(await settings.GetValueAsync(key + "none"));
            }
        }
    }

    [Fact]
    public void Redis_store_is_one_connection_for_every_scope()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddSettings().SetRedisStore(new RedisSettingsStoreOptions { ConnectionString = "127.0.0.1:6379" });
        using var provider = services.BuildServiceProvider();
        using var first = provider.CreateScope();
        using var second = provider.CreateScope();

        // Two scopes must get the very same store object, so the Redis store is registered with a
        // lifetime wider than scoped.
        Assert.Same(first.ServiceProvider.GetRequiredService<ISettingsStore>(), second.ServiceProvider.GetRequiredService<ISettingsStore>());
    }
}
