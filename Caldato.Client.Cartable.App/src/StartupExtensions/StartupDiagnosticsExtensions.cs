/*
 * Sets up logging, tracing and correlation. The service registrations add Correlate and a
 * Serilog-backed ILogger. The pipeline methods add the developer exception page, correlation,
 * AutoWrapper response wrapping with masked request and response logging, and a middleware that
 * stamps each request's correlation id on its logs and response. When the pipeline is built,
 * Datadog trace capture is hooked so that traces are logged through Serilog. An endpoint accepts
 * client traces as newline-delimited JSON.
 */
using AutoWrapper;

using Correlate;
using Correlate.AspNetCore;
using Correlate.DependencyInjection;

using Datadog.Trace;
using Datadog.Trace.Agent;
using Datadog.Trace.ClrProfiler;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

using Serilog;
using Serilog.Context;
using Serilog.Events;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using LoggerConfiguration = Serilog.LoggerConfiguration;

namespace Caldato.Client.Cartable.App.StartupExtensions;

public static class StartupDiagnosticsExtensions
{
    /// <summary>
    /// Add application-layer diagnostics services to the specified <see cref="IServiceCollection" />
    /// </summary>
    /// <param name="services">Services.</param>
    public static IServiceCollection AddAppDiagnostics(this IServiceCollection services)
    {
        // Correlate takes the incoming id from the X-Correlation-ID header; the middleware in
        // UseAppResponseAndExceptionWrapper reads it back through ICorrelationContextAccessor.
        services.AddCorrelate(options => options.RequestHeaders = new string[] { "X-Correlation-ID" });
        // This is the non-generic ILogger that the client diagnostics endpoint resolves: a single
        // logger named Logger, created after a Serilog provider is added to the factory, with
        // dispose false so that provider does not dispose the Serilog logger.
        services.AddSingleton(sp => sp.GetRequiredService<ILoggerFactory>().AddSerilog(logger: null, dispose: false).CreateLogger("Logger"));

        return services;
    }


    /// <summary>
    /// Use application-layer diagnostics services to the specified <see cref="IApplicationBuilder" />
    /// </summary>
    public static IApplicationBuilder UseAppDiagnostics(this IApplicationBuilder app, IHostEnvironment env)
    {
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        app.UseCorrelate();
        // Runs once while the pipeline is built, not per request, so the capture hooks are in
        // place before any request is served.
        CheckProfiler();

        return app;
    }


    /// <summary>
    /// Check profiler configuration in local environment
    /// </summary>
    private static void CheckProfiler()
    {
        var environmentVariables = Environment.NewLine;
        var isEnvVarSet = false;

        // Datadog (DD_) and CLR profiler (CORECLR_) variables are logged with their values, one
        // per line after a leading newline.
        foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
        {
            if (variable.Key.ToString().StartsWith("DD_") || variable.Key.ToString().StartsWith("CORECLR_"))
            {
                environmentVariables += $"{variable.Key}={variable.Value}{Environment.NewLine}";
                isEnvVarSet = true;
            }
        }

        // Without profiler variables only the names of the others are listed; their values may be
        // secrets.
        if (!isEnvVarSet)
        {
            foreach (System.Collections.DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                environmentVariables += $"{variable.Key}{Environment.NewLine}";
            }
        }

        var profilerStatus = Instrumentation.ProfilerAttached;

        Log.Information($"Datadog profiler status: {profilerStatus}{environmentVariables}");

        // Replaces the Datadog capture hooks globally; the previous CaptureTrace is kept so that
        // traces still reach it after filtering.
        ApmCaptureService.Logger = Log.Logger;
        var defaultCaptureAction = ApmCaptureService.CaptureTrace;
        ApmCaptureService.CaptureTrace = e =>
        {
            // A batch with a null array is dropped. So is any batch in which some span's resource
            // name ends in services/collector, which keeps the collector's own traffic out of the
            // captured traces.
            if (e.Array != null)
            {
                if (!e.Array.Any(x => x?.ResourceName?.EndsWith("services/collector") == true))
                {
                    defaultCaptureAction(e);
                }
            }
        };

        ApmCaptureService.CaptureLogEntry = e =>
        {
            var trace = e;
            // A root with exactly one child named aspnet_core_mvc.request is skipped, so the
            // logged tree starts at the MVC request span.
            if (e.Children.Count == 1 && e.Children[0].OperationName == "aspnet_core_mvc.request")
            {
                trace = e.Children[0];
            }

            try
            {
                var objectToLog = FormatSpanForLog(trace);
                Log.Information("{@Trace} captured", objectToLog);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to capture {@Trace}", e);
                throw;
            }
        };
    }

    /// <summary>
    /// Recursively projects a span into an anonymous object of timing, names and children, dropping
    /// null children. An empty child list becomes null, so a leaf looks the same whether its
    /// Children was empty or null.
    /// </summary>
    private static object FormatSpanForLog(Datadog.Trace.Agent.SpanLogEntry e)
    {
        var children = e.Children
            ?.Where(x => x is not null)
            .Select(FormatSpanForLog)
            .ToList();

        if (children is not null && !children.Any())
        {
            children = null;
        }

        return new
        {
            StartTime = e.StartTime,
            OperationName = e.OperationName,
            Duration = e.Duration,
            ResourceName = e.ResourceName,
            Children = children
        };
    }


    public static IApplicationBuilder UseAppResponseAndExceptionWrapper(this IApplicationBuilder app)
    {
        // This constant switches on every request and response logging option below, while IsDebug
        // for the wrapper itself stays false.
        const bool isDebug = true;

        app
            .UseApiResponseAndExceptionWrapper(new AutoWrapperOptions
            {
                IsDebug = false,
                UseApiProblemDetailsException = true,
                LogRequestDataOnException = isDebug,
                UseCustomSchema = false,
                EnableResponseLogging = isDebug,
                EnableExceptionLogging = isDebug,
                ShowApiVersion = true,
                ApiVersion = "1.0",
                WrapWhenApiPathStartsWith = "/api",
                IsApiOnly = false,
                ShouldLogRequestHeader = isDebug,
                ShouldLogRequestData = isDebug,
                LogRequestHeaderOnException = isDebug,
                ShouldLogResponseHeader = isDebug,
                ShouldLogResponseData = isDebug,
                LogResponseHeaderOnException = isDebug,
                LogResponseDataOnException = isDebug,
                RequestBodyTextLengthLogLimit = 5000,
                ResponseBodyTextLengthLogLimit = 5000,
                MaskFormat = "***",
                MaskedProperties =
                {
                    "*password*",
                    "*token*",
                    "*clientsecret*",
                    "*secret*",
                    "*authorization*",
                    "*client_secret*"
                }
            });

        app.Use(async (context, next) =>
        {
            var correlationAccessor = app.ApplicationServices.GetRequiredService<ICorrelationContextAccessor>();
            // Without a Correlate context a new GUID is used, so every response carries an id.
            var correlationId = correlationAccessor.CorrelationContext?.CorrelationId ?? Guid.NewGuid().ToString();

            var diagnosticContext = app.ApplicationServices.GetRequiredService<IDiagnosticContext>();
            diagnosticContext.Set("X-Correlation-Id", correlationId);
            context.Response.Headers.Add("X-Correlation-Id", correlationId);

            // The pushed property is attached to every log event written while the rest of the
            // pipeline runs, and is removed when next returns.
            using (LogContext.PushProperty("X-Correlation-Id", correlationId))
            {
                await next();
            }
        });

        return app;
    }


    /// <summary>
    /// Map application-layer diagnostics endpoints to the specified <see cref="IEndpointRouteBuilder" />
    /// </summary>
    public static IEndpointRouteBuilder MapAppDiagnostics(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapPost("/diagnostics/client", async context =>
        {
            // A null ContentLength, as with a chunked body, does not match this pattern, so such
            // requests are answered OK without being read.
            if (context.Request.ContentLength is > 0)
            {
                // The reader leaves the body stream open when it is disposed; -1 selects the
                // default buffer size.
                using var reader = new StreamReader(context.Request.Body, System.Text.Encoding.UTF8, true, -1, true);
                context.Request.EnableBuffering();

                string body = await reader.ReadToEndAsync();
                context.Request.Body.Position = 0;

                var logger = context.RequestServices.GetRequiredService<ILogger>();

                // Each non-empty line must be a complete JSON value. A line such as {"a":1} is
                // logged as one structured event, and a line that fails to parse throws out of the
                // handler.
                var reportStatements = body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var statement in reportStatements)
                {
                    var token = JToken.Parse(statement);
                    logger.LogInformation("Client trace captured: {@Trace}", token);
                }
            }

            context.Response.StatusCode = StatusCodes.Status200OK;
            await context.Response.WriteAsync("OK");
        });

        return endpoints;
    }


    public static IHostBuilder ConfigureAppLogging(this IHostBuilder host)
    {
        // Four optional files are layered, with later ones overriding keys from earlier ones, so
        // each environment-specific file wins over the shared file before it.
        host.ConfigureAppConfiguration((h, c) =>
               {
                   c
                       .AddJsonFile("appsettings.log.json", optional: true)
                       .AddJsonFile("appsettings.log." + h.HostingEnvironment.EnvironmentName + ".json", optional: true)
                       .AddJsonFile("appsettings.logs.json", optional: true)
                       .AddJsonFile("appsettings.logs." + h.HostingEnvironment.EnvironmentName + ".json", optional: true);
               })
            .UseSerilogPlus(null);

        return host;
    }
}
