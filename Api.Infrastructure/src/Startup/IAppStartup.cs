using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Api.Infrastructure.Startup;

/// <summary>
/// The startup run occurs after host builder has create the configuration and service providers
/// </summary>
public interface IAppStartup
{
    /// <summary>
    /// Bootstrap initialiazer method
    /// </summary>
    /// <param name="services">Service providers</param>
    /// <param name="configuration">Configuration settings</param>
    /// <param name="host">Host env</param>
    /// <returns>awaitable task</returns>
    Task Init(IServiceProvider services, IConfiguration configuration, IHostEnvironment host);
}
