using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Api.Infrastructure.Startup;

/// <summary>
/// The service registration container interface
/// </summary>
public interface IServiceRegistration
{
    /// <summary>
    /// Registers services to be added as part of the startup of the
    /// Application. This method is called before the application
    /// is build by the CreateBuilder so it is possible to get
    /// values from the appsettings
    /// </summary>
    /// <param name="services">The service container</param>
    /// <param name="configuration">The configuration container</param>
    /// <param name="host">The host service container</param>
    void Register(IServiceCollection services, IConfiguration configuration, IHostEnvironment host);
}
