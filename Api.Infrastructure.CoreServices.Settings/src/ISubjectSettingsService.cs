/*
 * Reads and writes settings that belong to one subject, named by a type and an id, plus a setting
 * key.
 */
namespace Api.Infrastructure.CoreServices.Settings;

public interface ISubjectSettingsService
{
  Task<string> GetValueAsync(string subjectType, string subjectId, string key);

  Task SetValueAsync(string subjectType, string subjectId, string key, string value);

  Task<T> GetValueAsync<T>(string subjectType, string subjectId, string key);

  Task SetValueAsync<T>(string subjectType, string subjectId, string key, T value);
}
