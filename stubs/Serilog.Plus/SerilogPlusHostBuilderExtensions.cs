// Stand-in for the Serilog.Plus library (not served here): host logging set up from configuration through Serilog.AspNetCore.
using Microsoft.Extensions.Hosting;

namespace Serilog;

public static class SerilogPlusHostBuilderExtensions
{
    /// <summary>
    /// Reads the logger from the configuration's "Serilog" section, then applies <paramref name="configureLogger" />
    /// when given; registers the logger, <see cref="IDiagnosticContext" /> and sets <see cref="Log.Logger" />.
    /// </summary>
    public static IHostBuilder UseSerilogPlus(this IHostBuilder builder, Action<HostBuilderContext, LoggerConfiguration> configureLogger)
    {
        return builder.UseSerilog((context, configuration) =>
        {
            configuration.ReadFrom.Configuration(context.Configuration);
            configureLogger?.Invoke(context, configuration);
        });
    }
}
