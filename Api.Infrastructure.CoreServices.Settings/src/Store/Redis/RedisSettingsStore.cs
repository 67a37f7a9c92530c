/*
 * Keeps each setting as a Redis string under its key, with typed values passed through the ToJson
 * and FromJson extensions. The constructor connects once, using the parsed connection string with
 * the configured password applied on top, and keeps the default database for all reads and writes.
 */
using Api.Infrastructure.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using StackExchange.Redis;

namespace Api.Infrastructure.CoreServices.Settings.Store.Redis;

public class RedisSettingsStore : ISettingsStore
{
  private readonly ConnectionMultiplexer _connection;
  private readonly IDatabase _database;
  private readonly ILogger<RedisSettingsStore> _logger;
  private readonly IServer _server;

  public RedisSettingsStore(IOptions<RedisSettingsStoreOptions> options, ILogger<RedisSettingsStore> logger)
  {
    _logger = logger;
    var configurationOptions = ConfigurationOptions.Parse(options.Value.ConnectionString);
    configurationOptions.Password = options.Value.Password;
    // Connects synchronously in the constructor; the store is registered as a singleton, so the
    // application shares one connection.
    _connection = ConnectionMultiplexer.Connect(configurationOptions);
    _database = _connection.GetDatabase();
    _server = _connection.GetServer(configurationOptions.EndPoints[0]);
  }

  public async Task<string> GetValue(string key)
  {
    // A missing key gives a null RedisValue, which converts to a null string on return.
    var result = await _database.StringGetAsync(key);
    return result;
  }

  /// <summary>
  /// Overwrites any existing value for the key.
  /// </summary>
  public Task SetValue(string key, string value) =>
    _database.StringSetAsync(key, value);

  public async Task<T> GetValue<T>(string key)
  {
    var result = await GetValue(key);
    return result.FromJson<T>();
  }

  public async Task SetValue<T>(string key, T value)
  {
    await SetValue(key, value.ToJson());
  }
}
