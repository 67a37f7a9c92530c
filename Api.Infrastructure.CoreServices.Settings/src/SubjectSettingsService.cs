/*
 * Turns a subject and a key into one flat key and forwards to ISettingsService, so subject
 * settings share the store with plain ones.
 */
namespace Api.Infrastructure.CoreServices.Settings;

public class SubjectSettingsService : ISubjectSettingsService
{
  private readonly ISettingsService _settingsService;

  public SubjectSettingsService(ISettingsService settingsService)
  {
    _settingsService = settingsService;
  }

  /// <summary>
  /// Subject type "user", id "alice" and key "theme" give the key "user:alice:theme". The typed
  /// overloads build it the same way, so both reach one entry.
  /// </summary>
  public Task<string> GetValueAsync(string subjectType, string subjectId, string key) =>
    _settingsService.GetValueAsync($"{subjectType}:{subjectId}:{key}");

  public Task SetValueAsync(string subjectType, string subjectId, string key, string value) =>
    _settingsService.SetValueAsync($"{subjectType}:{subjectId}:{key}", value);

  public Task<T> GetValueAsync<T>(string subjectType, string subjectId, string key) =>
    _settingsService.GetValueAsync<T>($"{subjectType}:{subjectId}:{key}");

  public Task SetValueAsync<T>(string subjectType, string subjectId, string key, T value) =>
    _settingsService.SetValueAsync($"{subjectType}:{subjectId}:{key}", value);
}
