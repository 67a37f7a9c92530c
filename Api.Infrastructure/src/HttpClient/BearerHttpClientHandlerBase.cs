/*
 * Attaches an OAuth bearer token to outgoing requests. The token is fetched with IdentityModel's
 * HttpClient extensions and cached under TokenCacheKey. Subclasses supply the cache key and the
 * token request, and the request's concrete type picks the grant used. The cache and the lock are
 * static, so every subclass and instance shares them: different keys keep separate tokens, but one
 * lock serializes every fetch. RenewCredentials clears the entry and fetches a fresh token.
 */
using IdentityModel.Client;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Api.Infrastructure.HttpClient
{
    public abstract class BearerHttpClientHandlerBase : HttpClientAuthenticationHandlerBase
    {
        private readonly ILogger _logger;
        private static ConcurrentDictionary<string, string> _tokenCache = new ConcurrentDictionary<string, string>();
        private static object _tokenFetchLockObject = new object();

        protected abstract string TokenCacheKey { get; }

        protected abstract TokenRequest GetTokenRequest();

        protected BearerHttpClientHandlerBase(ILogger logger) : base(logger)
        {
            _logger = logger;
        }

        protected override void SetCredentials(HttpRequestMessage message)
        {
            var token = GetAuthenticationToken() ;
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        private string GetAuthenticationToken()
        {
            // Fast path without locking: a cached, non-blank token is returned directly.
            if (_tokenCache.ContainsKey(TokenCacheKey) && !string.IsNullOrWhiteSpace(_tokenCache[TokenCacheKey]))
            {
                return _tokenCache[TokenCacheKey];
            }

            lock (_tokenFetchLockObject)
            {
                // Checked again inside the lock because another thread may have stored a token
                // while this one waited.
                if (_tokenCache.ContainsKey(TokenCacheKey) && !string.IsNullOrWhiteSpace(_tokenCache[TokenCacheKey]))
                {
                    return _tokenCache[TokenCacheKey];
                }

                // Blocks until the async fetch finishes. A failure surfaces here wrapped in an
                // AggregateException, and nothing is cached.
                _tokenCache[TokenCacheKey] = Task.Run(() => GetNewAuthenticationToken()).Result;
            }

            return _tokenCache[TokenCacheKey];
        }

        protected override void RenewCredentials(HttpRequestMessage httpRequestMessage)
        {
            // Null counts as missing in both checks, so the next call fetches a new token. For
            // example, an expired token is dropped and then replaced at once.
            _tokenCache[TokenCacheKey] = null;
            GetAuthenticationToken();
        }

        private async Task<string> GetNewAuthenticationToken()
        {
            _logger.Information("Trying to get new auth token");

            using var httpClient = GetHttpClient();
            TokenResponse response = null;
            var tokenRequest = GetTokenRequest();
            if (tokenRequest is ClientCredentialsTokenRequest ccTokenRequest)
            {
                response = await httpClient.RequestClientCredentialsTokenAsync(ccTokenRequest);
            }
            else if (tokenRequest is PasswordTokenRequest pTokenRequest)
            {
                response = await httpClient.RequestPasswordTokenAsync(pTokenRequest);
            }
            else if (tokenRequest is RefreshTokenRequest rTokenRequest)
            {
                response = await httpClient.RequestRefreshTokenAsync(rTokenRequest);
            }
            else
            {
                // Also reached when GetTokenRequest returns null; the type name in the message is
                // then empty.
                throw new NotSupportedException("request type not supported: " + tokenRequest?.GetType()?.FullName);
            }

            // A response without an access token is rejected, so blank tokens are never cached.
            if (response == null || string.IsNullOrWhiteSpace(response.AccessToken))
            {
                throw new InvalidOperationException("empty token");
            }

            return response.AccessToken;
        }

        /// <summary>
        /// Virtual so a subclass can supply its own client. The caller disposes it after each
        /// fetch.
        /// </summary>
        protected virtual System.Net.Http.HttpClient GetHttpClient()
        {
            return HttpClientFactory.Create();
        }
    }
}
