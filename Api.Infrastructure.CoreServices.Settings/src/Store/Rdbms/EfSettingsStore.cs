/*
 * Keeps settings as key/value rows through SettingDbContext. The typed overloads convert through
 * the ToJson and FromJson extensions and reuse the string overloads.
 */
using Api.Infrastructure.CoreServices.Settings.Store.Rdbms.Models;
using Api.Infrastructure.Extensions;
using Microsoft.EntityFrameworkCore;

namespace Api.Infrastructure.CoreServices.Settings.Store.Rdbms;

public class EfSettingsStore : ISettingsStore
{
  private readonly SettingDbContext _settingDbContext;

  public EfSettingsStore(SettingDbContext settingDbContext)
  {
    _settingDbContext = settingDbContext;
  }

  public Task<string> GetValue(string key)
  {
    // Reads untracked, as nothing is changed; a missing key yields null.
    var result = _settingDbContext.Settings.AsNoTracking().FirstOrDefault(x => x.Key == key);
    return Task.FromResult(result?.Value);
  }

  public Task SetValue(string key, string value)
  {
    // This query tracks the row, so assigning Value below is detected by SaveChangesAsync as an
    // update; a new key is added and inserted instead.
    var setting = _settingDbContext.Settings.FirstOrDefault(x => x.Key == key);
    if (setting == null)
    {
      setting = new Setting()
      {
        Key = key
      };
      _settingDbContext.Settings.Add(setting);
    }

    setting.Value = value;

    return _settingDbContext.SaveChangesAsync();
  }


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
