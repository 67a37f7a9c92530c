/*
 * Passes each read and write straight to the registered settings store and logs around it. Reads
 * log the key and the value found at Debug. Writes log at Debug before the store call and at
 * Information after it, so an Information entry appears only when the store call completed without
 * throwing.
 */
using Api.Infrastructure.CoreServices.Settings.Store;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.CoreServices.Settings;

public class SettingsService : ISettingsService
{
  private readonly ISettingsStore _settingsStore;
  private readonly ILogger<SettingsService> _logger;

  public SettingsService(ISettingsStore settingsStore, ILogger<SettingsService> logger)
  {
    _settingsStore = settingsStore;
    _logger = logger;
  }

  public async Task<string> GetValueAsync(string key)
  {
    var result = await _settingsStore.GetValue(key);
    _logger.LogDebug("Setting retrieved for {Key}: {Value}", key, result);
    return result;
  }

  public async Task SetValueAsync(string key, string value)
  {
    _logger.LogDebug("Updating setting for {Key}: {Value}", key, value);
    await _settingsStore.SetValue(key, value);
    _logger.LogInformation("Setting updated for {Key}: {Value}", key, value);
  }

  public async Task<T> GetValueAsync<T>(string key)
  {
    var result = await _settingsStore.GetValue<T>(key);
    // The @ prefix lets structured loggers that support it capture the object's properties, not
    // just its string form.
    _logger.LogDebug("Setting retrieved for {Key}: {@Value}", key, result);
    return result;
  }

  public async Task SetValueAsync<T>(string key, T value)
  {
    _logger.LogDebug("Updating setting for {Key}: {@Value}", key, value);
    await _settingsStore.SetValue(key, value);
    _logger.LogInformation("Setting updated for {Key}: {@Value}", key, value);
  }
}
