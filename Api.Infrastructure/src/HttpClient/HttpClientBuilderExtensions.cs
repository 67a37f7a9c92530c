/*
 * Configures a client pipeline: handler lifetime, a SocketsHttpHandler with an optional proxy,
 * request/response logging, correlation, then policy handlers. Handlers added earlier wrap those
 * added later. As a result, the timeout covers all retry attempts together, and the circuit
 * breaker, being innermost, sees each single attempt. For example, with RetryCount 3 and
 * RetryDelayInMs 500, up to four attempts separated by 500 ms waits must all fit within
 * TimeoutInSeconds.
 */
using Api.Infrastructure.Apm.DataDog;
using Correlate.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using Serilog.HttpClient;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;

namespace Api.Infrastructure.HttpClient
{
    public static class HttpClientBuilderExtensions
    {
        public static IHttpClientBuilder ConfigureAppPolicies(this IHttpClientBuilder builder, HttpClientPolicyConfiguration policyConfigs = null)
        {
            // Callers passing no configuration get HttpClientFactory.DefaultPolicy.
            if (policyConfigs == null)
                policyConfigs = HttpClientFactory.DefaultPolicy;

            var timeoutPolicy = Policy.TimeoutAsync<HttpResponseMessage>(TimeSpan.FromSeconds(policyConfigs.TimeoutInSeconds));

            // Transient errors are network failures, 5xx responses and 408, each retried after the
            // same fixed delay.
            var retryPolicy = HttpPolicyExtensions
                .HandleTransientHttpError()
                // or handle 404s too
                .OrResult(r => r.StatusCode == HttpStatusCode.NotFound)
                .WaitAndRetryAsync(policyConfigs.RetryCount, _ => TimeSpan.FromMilliseconds(policyConfigs.RetryDelayInMs));

            // Passes requests through untouched, used where retrying is switched off.
            var noOpPolicy = Policy.NoOpAsync().AsAsyncPolicy<HttpResponseMessage>();

            builder
                .SetHandlerLifetime(TimeSpan.FromMinutes(policyConfigs.HandlerLifetimeInMinutes))
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    var handler = new SocketsHttpHandler();
                    if (!string.IsNullOrWhiteSpace(policyConfigs.ProxyAddress))
                    {
                        handler.Proxy = new WebProxy(policyConfigs.ProxyAddress);
                    }
                    return handler;
                })
                .LogRequestResponse(p =>
                {
                    p.LogMode = policyConfigs.HttpLogMode;
                    p.RequestHeaderLogMode = policyConfigs.RequestDetailsLogMode;
                    p.RequestBodyLogMode = policyConfigs.RequestDetailsLogMode;
                    p.ResponseHeaderLogMode = policyConfigs.ResponseDetailsLogMode;
                    p.ResponseBodyLogMode = policyConfigs.ResponseDetailsLogMode;
                })
                .CorrelateRequests()
                .AddPolicyHandler(timeoutPolicy);

            if (policyConfigs.AddDataDogTrace)
            {
                builder.AddDataDogTrace();
            }

            // With RetryCount 0, no retry handler is added at all.
            if (policyConfigs.RetryCount > 0)
            {
                builder.AddPolicyHandler(request =>
                {
                    // When the flag is set, only GET requests are repeated; a POST goes out once.
                    if (policyConfigs.RetryOnlyOnGetRequests && request.Method != HttpMethod.Get)
                    {
                        return noOpPolicy;
                    }

                    return retryPolicy;
                });
            }

            if (policyConfigs.CircuitBreakerEnabled)
            {
                // Opens after the configured number of consecutive transient failures and rejects
                // calls for the break duration. A 404 does not count toward it.
                var circuitBreakerPolicy = HttpPolicyExtensions
                    .HandleTransientHttpError()
                    .CircuitBreakerAsync(policyConfigs.CircuitBreakerMaxAttemptBeforeBreak, TimeSpan.FromSeconds(policyConfigs.CircuitBreakerBreakDurationInSeconds));

                builder.AddPolicyHandler(circuitBreakerPolicy);
            }

            return builder;
        }
    }
}
