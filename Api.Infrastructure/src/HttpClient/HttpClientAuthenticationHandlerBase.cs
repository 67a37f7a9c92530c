/*
 * Applies credentials from the subclass to each outgoing request and passes it down the handler
 * chain. On a 401 or 403 it disposes that response, asks the subclass to renew, applies
 * credentials again and resends the same request object. SendAsync is sealed, so subclasses change
 * only how credentials are set and renewed, not this order.
 */
using Serilog;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Api.Infrastructure.HttpClient
{
    /// <summary>
    /// Sets credentials, and on 401 or 403 renews them and resends the same request once.
    /// </summary>
    public abstract class HttpClientAuthenticationHandlerBase : DelegatingHandler
    {
        private readonly ILogger _logger;

        protected HttpClientAuthenticationHandlerBase(ILogger logger)
        {
            _logger = logger;
        }

        protected sealed override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            SetCredentials(request);
            var httpResponseMessage = await base.SendAsync(request, cancellationToken);

            if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized || httpResponseMessage.StatusCode == HttpStatusCode.Forbidden)
            {
                _logger.Information("unauthorized request, trying to re-authenticate");
                httpResponseMessage.Dispose();
                // Renewal must come before SetCredentials, or the retry would carry the rejected
                // credentials again.
                RenewCredentials(request);
                SetCredentials(request);
                // The second response is returned as is, even when it fails again.
                httpResponseMessage = await base.SendAsync(request, cancellationToken);
            }

            return httpResponseMessage;
        }

        /// <summary>
        /// Runs before both sends, so it should replace any header already on the message.
        /// </summary>
        protected abstract void SetCredentials(HttpRequestMessage message);

        protected abstract void RenewCredentials(HttpRequestMessage httpRequestMessage);
    }
}
