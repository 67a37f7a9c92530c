/*
 * Carries the service collection from AddSettings to the store-choosing extension methods, which
 * read it through the internal property.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Api.Infrastructure.CoreServices.Settings;

public class SettingsServiceBuilder
{
  public SettingsServiceBuilder(IServiceCollection services)
  {
    Services = services;
  }

  internal IServiceCollection Services { get; }
}
