/*
 * Chooses the backing store for the settings services by registering one ISettingsStore
 * implementation, and for some stores its options, on the builder's service collection; each
 * method returns the builder so calls can chain. These use Add rather than TryAdd, so calling two
 * of the methods leaves two stores registered, and the built-in container resolves a single
 * ISettingsStore to the one registered last.
 */
using Api.Infrastructure.CoreServices.Settings.Store;
using Api.Infrastructure.CoreServices.Settings.Store.Couchbase;
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms;
using Api.Infrastructure.CoreServices.Settings.Store.Redis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Api.Infrastructure.CoreServices.Settings;

public static class SettingsServiceBuilderExtensions
{
  public static SettingsServiceBuilder SetDbContextStore(
    this SettingsServiceBuilder builder,
    Action<DbContextOptionsBuilder> dbContextOptions)
  {
    var services = builder.Services;
    services.AddDbContext<SettingDbContext>(dbContextOptions);
    services.AddScoped<ISettingsStore, EfSettingsStore>();
    return builder;
  }

  public static SettingsServiceBuilder SetStore<T>(this SettingsServiceBuilder builder)
    where T : class, ISettingsStore
  {
    var services = builder.Services;
    services.AddScoped<ISettingsStore, T>();
    return builder;
  }

  public static SettingsServiceBuilder SetRedisStore(this SettingsServiceBuilder builder,
    RedisSettingsStoreOptions options)
  {
    var services = builder.Services;
    // Singleton, so the store's one Redis connection, opened in its constructor, is reused for the
    // application's lifetime.
    services.AddSingleton<ISettingsStore, RedisSettingsStore>();
    services.AddSingleton<IOptions<RedisSettingsStoreOptions>>(new OptionsWrapper<RedisSettingsStoreOptions>(options));
    return builder;
  }

  public static SettingsServiceBuilder SetCouchbaseStore(this SettingsServiceBuilder builder,
    CouchbaseSettingsStoreOptions options)
  {
    var services = builder.Services;
    services.AddScoped<ISettingsStore, CouchbaseSettingsStore>();
    services.AddSingleton<IOptions<CouchbaseSettingsStoreOptions>>(new OptionsWrapper<CouchbaseSettingsStoreOptions>(options));
    return builder;
  }
}
