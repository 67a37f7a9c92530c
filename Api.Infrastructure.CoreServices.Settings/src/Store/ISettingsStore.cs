/*
 * Storage backend contract: raw string or typed values by flat key.
 */
namespace Api.Infrastructure.CoreServices.Settings.Store;

public interface ISettingsStore
{
  Task<string> GetValue(string key);

  Task SetValue(string key, string value);

  Task<T> GetValue<T>(string key);

  Task SetValue<T>(string key,T value);
}
