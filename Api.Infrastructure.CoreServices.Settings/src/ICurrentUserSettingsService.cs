namespace Api.Infrastructure.CoreServices.Settings;

/// <summary>
/// Settings of the signed-in user, with the same members as the flat settings service.
/// </summary>
public interface ICurrentUserSettingsService : ISettingsService
{
}
