/*
 * Scans the assembly holding Startup for concrete implementations of two interfaces.
 * IServiceRegistration types are created and asked to register their services right away.
 * IAppStartup types are only added to the container as singletons, to be resolved later.
 */
using Api.Infrastructure.Startup;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Caldato.Client.Cartable.App.Infrastructure.Startup;

public static class ServiceRegistrationExtension
{
    public static void AddServicesInAssembly(this IServiceCollection services, IConfiguration configuration, IHostEnvironment host)
    {
        var serviceRegistrations = typeof(Caldato.Client.Cartable.App.Startup).Assembly
            .DefinedTypes
            .Where(x => typeof(IServiceRegistration).IsAssignableFrom(x)
                        && !x.IsInterface
                        && !x.IsAbstract)
            .Select(Activator.CreateInstance)
            .Cast<IServiceRegistration>()
            .ToList();

        serviceRegistrations.ForEach(registration => registration.Register(services, configuration, host));

        //Register all services implementing IAppStartup
        var appStartupInterfaceType = typeof(IAppStartup);
        var appStartupTypes = typeof(Caldato.Client.Cartable.App.Startup).Assembly
            .DefinedTypes
            .Where(x => appStartupInterfaceType.IsAssignableFrom(x)
                        && !x.IsInterface
                        && !x.IsAbstract)
            .ToList();

        foreach (var appStartupType in appStartupTypes)
        {
            // Each type is added under the same interface, so resolving IEnumerable<IAppStartup>
            // yields all of them, while resolving a single IAppStartup gives the last one added.
            services.AddSingleton(appStartupInterfaceType, appStartupType);
        }
    }
}
