using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Datadog.Trace;
using Serilog;

namespace Api.Infrastructure.Apm.DataDog;

/// <summary>
/// The data dog http tracing delegation handler
/// </summary>
public class DataDogTraceDelegatingHandler : DelegatingHandler
{
    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Creates the http client with inner handler
    /// </summary>
    /// <param name="httpMessageHandler">The http client handler</param>
    /// <param name="forHttpClientFactory">For http client factory handler, if true, inner handler is set</param>
    public DataDogTraceDelegatingHandler(HttpMessageHandler httpMessageHandler = null,
        bool forHttpClientFactory = false)
    {
        _logger = Log.Logger.ForContext<DataDogTraceDelegatingHandler>();

        if (!forHttpClientFactory)
        {
            InnerHandler = httpMessageHandler ?? new SocketsHttpHandler();
        }
    }

    /// <summary>
    /// The send asynchronous
    /// </summary>
    /// <param name="request">Http request message</param>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <returns>Http response message</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // One active span covers each outgoing call. The using disposes it on both the success and
        // the failure path.
        using var span = Tracer.Instance.StartActive("HttpClient");

        // The resource name is the full request URI, query included. A request without a URI is
        // recorded as "/".
        span.Span.ResourceName = request.RequestUri?.ToString() ?? "/";
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        catch (System.Exception exception)
        {
            // Only exceptions mark the span as failed. Error status codes still return normally.
            span.Span.Error = true;
            span.Span.SetException(exception);
            span.Span.Finish();
            throw;
        }
    }
}
