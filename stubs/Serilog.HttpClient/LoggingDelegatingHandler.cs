// Stand-in for the Serilog.HttpClient library (not served here): logs outgoing HttpClient requests and responses through Serilog.
using System.Diagnostics;
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Events;

namespace Serilog.HttpClient;

public enum LogMode
{
    LogNone,
    LogFailures,
    LogAll
}

/// <summary>LogMode decides whether an exchange is logged at all; the others whether each detail goes with it.</summary>
public class RequestLoggingOptions
{
    public LogMode LogMode { get; set; } = LogMode.LogAll;
    public LogMode RequestHeaderLogMode { get; set; } = LogMode.LogAll;
    public LogMode RequestBodyLogMode { get; set; } = LogMode.LogAll;
    public LogMode ResponseHeaderLogMode { get; set; } = LogMode.LogAll;
    public LogMode ResponseBodyLogMode { get; set; } = LogMode.LogAll;
}

public class LoggingDelegatingHandler : DelegatingHandler
{
    private readonly RequestLoggingOptions _options;

    public LoggingDelegatingHandler(RequestLoggingOptions options)
    {
        _options = options ?? new RequestLoggingOptions();
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (_options.LogMode == LogMode.LogNone)
        {
            return await base.SendAsync(request, cancellationToken);
        }

        // Read before sending: afterwards a one-shot request stream is gone.
        var requestBody = _options.RequestBodyLogMode != LogMode.LogNone && request.Content != null
            ? await request.Content.ReadAsStringAsync(cancellationToken)
            : null;
        var watch = Stopwatch.StartNew();
        HttpResponseMessage response;
        try
        {
            response = await base.SendAsync(request, cancellationToken);
        }
        catch (Exception exception)
        {
            await WriteAsync(request, requestBody, null, watch.Elapsed, exception);
            throw;
        }

        await WriteAsync(request, requestBody, response, watch.Elapsed, null);
        return response;
    }

    private async Task WriteAsync(HttpRequestMessage request, string requestBody, HttpResponseMessage response, TimeSpan elapsed, Exception exception)
    {
        var failed = response?.IsSuccessStatusCode != true;
        bool Include(LogMode mode) => mode == LogMode.LogAll || (mode == LogMode.LogFailures && failed);
        if (!Include(_options.LogMode))
        {
            return;
        }

        var logger = Log.ForContext<LoggingDelegatingHandler>();
        if (Include(_options.RequestHeaderLogMode))
        {
            logger = logger.ForContext("RequestHeaders", Headers(request.Headers, request.Content?.Headers), true);
        }
        if (Include(_options.RequestBodyLogMode))
        {
            logger = logger.ForContext("RequestBody", requestBody);
        }
        if (response != null && Include(_options.ResponseHeaderLogMode))
        {
            logger = logger.ForContext("ResponseHeaders", Headers(response.Headers, response.Content.Headers), true);
        }
        if (response != null && Include(_options.ResponseBodyLogMode))
        {
            logger = logger.ForContext("ResponseBody", await response.Content.ReadAsStringAsync());
        }

        logger.Write(exception != null ? LogEventLevel.Error : failed ? LogEventLevel.Warning : LogEventLevel.Information, exception,
            "HTTP Client {RequestMethod} {RequestUri} responded {StatusCode} in {Elapsed:0.0000} ms",
            request.Method.Method, request.RequestUri, (int?)response?.StatusCode, elapsed.TotalMilliseconds);
    }

    private static Dictionary<string, string> Headers(HttpHeaders headers, HttpHeaders contentHeaders) =>
        headers.Concat(contentHeaders ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>())
            .ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
}

public static class LoggingHttpClientBuilderExtensions
{
    public static IHttpClientBuilder LogRequestResponse(this IHttpClientBuilder builder, Action<RequestLoggingOptions> configure = null)
    {
        var options = new RequestLoggingOptions();
        configure?.Invoke(options);
        return builder.AddHttpMessageHandler(() => new LoggingDelegatingHandler(options));
    }
}
