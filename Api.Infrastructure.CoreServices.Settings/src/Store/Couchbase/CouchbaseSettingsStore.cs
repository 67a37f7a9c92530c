/*
 * Keeps settings as documents in a Couchbase collection, one document per key. Every get and set
 * goes through GetCollection, which connects to the cluster and opens the configured bucket, scope
 * and collection anew for that call. GetValue(string) routes through GetValue<string>, so a
 * missing key returns null there too.
 */
using Couchbase;
using Microsoft.Extensions.Options;

namespace Api.Infrastructure.CoreServices.Settings.Store.Couchbase;

public class CouchbaseSettingsStore : ISettingsStore
{
  private readonly IOptions<CouchbaseSettingsStoreOptions> _options;

  public CouchbaseSettingsStore(IOptions<CouchbaseSettingsStoreOptions> options)
  {
    _options = options;
  }

  public async Task<string> GetValue(string key)
  {
    return await GetValue<string>(key);
  }

  private async Task<global::Couchbase.KeyValue.ICouchbaseCollection> GetCollection()
  {
    string schemeSuffix = _options.Value.IsSecure ? "s" : string.Empty;
    var cluster = await Cluster.ConnectAsync($"couchbase{schemeSuffix}://{_options.Value.Host}", _options.Value.UserName, _options.Value.Password);
    var bucket = await cluster.BucketAsync(_options.Value.Bucket);
    var scope = await bucket.ScopeAsync(_options.Value.Scope);
    return await scope.CollectionAsync(_options.Value.Collection);
  }
  public async Task SetValue(string key, string value)
  {
    // Upsert creates the document or replaces an existing one.
    await (await GetCollection()).UpsertAsync(key, value);
  }

  public async Task<T> GetValue<T>(string key)
  {
    // A key never set gives default, as in the other stores.
    try
    {
      var collection = await GetCollection();
      var result = await collection.GetAsync(key);
      return result.ContentAs<T>();
    }
    catch (global::Couchbase.Core.Exceptions.KeyValue.DocumentNotFoundException)
    {
      return default!;
    }
  }

  public async Task SetValue<T>(string key, T value)
  {
    await (await GetCollection()).UpsertAsync(key, value);
  }
}
