/*
 * Reads and writes settings by a flat string key, either raw or typed.
 */
namespace Api.Infrastructure.CoreServices.Settings;

public interface ISettingsService
{
  Task<string> GetValueAsync(string key);

  Task SetValueAsync(string key, string value);

  Task<T> GetValueAsync<T>(string key);

  Task SetValueAsync<T>(string key, T value);
}
