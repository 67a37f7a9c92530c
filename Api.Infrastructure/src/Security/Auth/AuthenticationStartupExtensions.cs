using Api.Infrastructure.Security.Auth.Core;
using Api.Infrastructure.Security.Auth.Permissions;
using Api.Infrastructure.Security.Auth.Providers;
using IdentityModel;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Logging;
using Polly;

namespace Api.Infrastructure.Security.Auth
{
  public static class AuthenticationStartupExtensions
  {
    /// <summary>
    /// Adds authentication for the specified <paramref name="options"/>.
    /// After registration you want to use the extension
    /// <see cref="UseAppAuthenticationCore"/>.
    /// </summary>
    /// <param name="services">Service Collection</param>
    /// <param name="options">Authentication options</param>
    /// <returns>Service Collection</returns>
    public static IServiceCollection AddAppAuthenticationCore(this IServiceCollection services, AuthenticationOptions options)
    {
      // Process-wide static, so it affects all IdentityModel logging, not just these providers.
      IdentityModelEventSource.ShowPII = options.ShowPII;

      var enabledAuthenticationProviders = options.AuthenticationProviders.Where(x => x.IsEnabled).ToList();

      var defaultScheme = options.DefaultScheme;
      if (string.IsNullOrWhiteSpace(defaultScheme) && enabledAuthenticationProviders.Any())
      {
        // Without an explicit default the first enabled provider in list order becomes the default
        // scheme.
        defaultScheme = enabledAuthenticationProviders.First().Name;
      }

      var authenticationBuilder = services.AddAuthentication(x =>
      {
        if (!string.IsNullOrWhiteSpace(defaultScheme))
        {
          x.DefaultScheme = defaultScheme;
        }

        if (!string.IsNullOrWhiteSpace(options.DefaultChallengeScheme))
        {
          x.DefaultChallengeScheme = options.DefaultChallengeScheme;
        }

        if (!string.IsNullOrWhiteSpace(options.DefaultSignInScheme))
        {
          x.DefaultSignInScheme = options.DefaultSignInScheme;
        }

        if (!string.IsNullOrWhiteSpace(options.DefaultSignOutScheme))
        {
          x.DefaultSignOutScheme = options.DefaultSignOutScheme;
        }

        if (!string.IsNullOrWhiteSpace(options.DefaultAuthenticationScheme))
        {
          x.DefaultAuthenticateScheme = options.DefaultAuthenticationScheme;
        }
      });

      // build all the available authentication options
      foreach (var item in enabledAuthenticationProviders)
      {
        // Providers add their schemes to the shared builder in list order; duplicate scheme names
        // throw when added.
        item.Build(authenticationBuilder);
      }

      // call the post configuration action
      options.PostConfiguration?.Invoke(authenticationBuilder);

      // enables client access to credentials (IdentityModel.AspNetCore.AccessTokenManagement)
      // https://docs.duendesoftware.com/identitymodel.aspnetcore/access-token-management/management
      services.AddAccessTokenManagement(e => { })
        .ConfigureBackchannelHttpClient()
        .AddTransientHttpErrorPolicy(policy => policy.WaitAndRetryAsync(new[]
        {
          TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3)
        }));

      // https://docs.microsoft.com/en-us/aspnet/core/security/authorization/policies?view=aspnetcore-3.1
      // https://code-maze.com/authorization-aspnet-core-jwt-tokens/
      services.AddAuthorization();

      // register IAuthZ and all extensions and injections
      services.AddPermissions();

      return services;
    }

    /// <summary>
    /// After you register authentication
    /// you use this otherwise the providers won't work
    /// </summary>
    /// <param name="app">Application builder</param>
    /// <returns>Application builder</returns>
    public static IApplicationBuilder UseAppAuthenticationCore(this IApplicationBuilder app)
    {
      app.UseAuthentication();
      return app;
    }
  }
}
