/*
 * Registers the settings services with TryAdd, so registrations the application made earlier win,
 * and returns a builder. No store is registered here, so one of the builder's Set…Store methods
 * must follow, or resolving SettingsService fails.
 */
using Api.Infrastructure.Security.Auth;
using Api.Infrastructure.Security.Auth.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Api.Infrastructure.CoreServices.Settings;

public static class StartupExtensions
{
  public static SettingsServiceBuilder AddSettings(this IServiceCollection services)
  {
    services.AddHttpContextAccessor();
    services.TryAddScoped<ICurrentUserInfoAccessor, CurrentUserInfoAccessor>();

    services.TryAddScoped<ISettingsService, SettingsService>();
    services.TryAddScoped<ICurrentUserSettingsService, CurrentUserSettingsService>();
    services.TryAddScoped<ISubjectSettingsService, SubjectSettingsService>();

    return new SettingsServiceBuilder(services);
  }
}
