/*
 * Redis connection string, plus a password that replaces any given in it.
 */
namespace Api.Infrastructure.CoreServices.Settings.Store.Redis;

public class RedisSettingsStoreOptions
{
  public string ConnectionString { get; set; }
  public string Password { get; set; }
}
