/*
 * Scopes settings to the signed-in user: each call first asks the current-user accessor for the
 * user, then forwards to the subject settings service with subject type "user" and the user's name
 * as subject id. With SubjectSettingsService behind that interface, every key becomes
 * "user:{UserName}:{key}". Nothing is cached between calls, so the user is looked up again each
 * time.
 */
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;

namespace Api.Infrastructure.CoreServices.Settings;

public class CurrentUserSettingsService : ICurrentUserSettingsService, ISettingsService
{
  private readonly ISubjectSettingsService _subjectSettingsService;
  private readonly ICurrentUserInfoAccessor _currentUserInfoAccessor;

  public CurrentUserSettingsService(ISubjectSettingsService subjectSettingsService, ICurrentUserInfoAccessor currentUserInfoAccessor)
  {
    _subjectSettingsService = subjectSettingsService;
    _currentUserInfoAccessor = currentUserInfoAccessor;
  }

  public async Task<string> GetValueAsync(string key)
  {
    // The user lookup has to finish before the subject key can be built, which is why the two
    // awaits run one after the other.
    var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
    return await _subjectSettingsService.GetValueAsync("user", userInfo.UserName, key);
  }

  public async Task SetValueAsync(string key, string value)
  {
    var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
    await _subjectSettingsService.SetValueAsync("user", userInfo.UserName, key, value);
  }

  public async Task<T> GetValueAsync<T>(string key)
  {
    var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
    return await _subjectSettingsService.GetValueAsync<T>("user", userInfo.UserName, key);
  }

  public async Task SetValueAsync<T>(string key, T value)
  {
    var userInfo = await _currentUserInfoAccessor.GetCurrentUserInfoAsync();
    await _subjectSettingsService.SetValueAsync("user", userInfo.UserName, key, value);
  }
}
