/*
 * Builds a standalone HttpClient whose handler chain runs, from outer to inner: the Polly timeout
 * (optionally wrapping a circuit breaker), the retry policy, Serilog request logging, an optional
 * DataDog trace handler, and a SocketsHttpHandler. Settings come from
 * HttpClientPolicyConfiguration, either passed in or taken from the process-wide DefaultPolicy.
 * Every call builds new handlers, so circuit breaker state is never shared between clients.
 */
using System.Net;
using Api.Infrastructure.Apm.DataDog;
using Polly;
using Polly.Extensions.Http;
using Serilog.HttpClient;

namespace Api.Infrastructure.HttpClient;

public static class HttpClientFactory
{
    /// <summary>
    /// Static and mutable, so SetDefaultPolicy changes what every later Create call without
    /// explicit settings uses. Clients that were already built keep their own settings.
    /// </summary>
    public static HttpClientPolicyConfiguration DefaultPolicy { get; private set; } = new();

    public static void SetDefaultPolicy(this HttpClientPolicyConfiguration policy)
    {
        DefaultPolicy = policy;
    }

    public static System.Net.Http.HttpClient Create(HttpClientPolicyConfiguration? policyConfigs = null, Action<System.Net.Http.HttpClient>? configureClient = null)
    {
        if (policyConfigs == null)
        {
            policyConfigs = DefaultPolicy;
        }

        // Used as the retry policy for requests that must not be retried.
        IAsyncPolicy<HttpResponseMessage> noOpPolicy = Policy.NoOpAsync().AsAsyncPolicy<HttpResponseMessage>();
        // The timeout sits outermost, so it bounds the whole call including every retry and retry
        // delay. With the defaults that is one retry after 1000 ms inside a 100 second limit.
        IAsyncPolicy<HttpResponseMessage> timeoutPolicy = Policy.TimeoutAsync<HttpResponseMessage>(TimeSpan.FromSeconds(policyConfigs.TimeoutInSeconds));

        // Retries network failures, 5xx and 408 responses, and additionally 404. The delay is
        // fixed rather than growing with each attempt.
        var retryPolicy = HttpPolicyExtensions.HandleTransientHttpError()
            .OrResult(r => r.StatusCode == HttpStatusCode.NotFound)
            .WaitAndRetryAsync(policyConfigs.RetryCount, _ => TimeSpan.FromMilliseconds(policyConfigs.RetryDelayInMs));

        // The policy is chosen per request. With RetryOnlyOnGetRequests set, POST, PUT and other
        // methods get the no-op policy and are sent once.
        var retryPolicyWrap = new Microsoft.Extensions.Http.PolicyHttpMessageHandler(request =>
        {
            if (policyConfigs.RetryOnlyOnGetRequests)
            {
                if (request.Method == HttpMethod.Get)
                {
                    return retryPolicy;       
                }
                   
                return noOpPolicy;
            }

            return retryPolicy;
        });
        
        
        if (policyConfigs.CircuitBreakerEnabled)
        {        
            var circuitBreakerPolicy = HttpPolicyExtensions.HandleTransientHttpError().CircuitBreakerAsync(policyConfigs.CircuitBreakerMaxAttemptBeforeBreak, TimeSpan.FromSeconds(policyConfigs.CircuitBreakerBreakDurationInSeconds));
            // The breaker is wrapped inside the timeout but outside the retry handler. It
            // therefore counts the final outcome of each call after retries, and opens after
            // CircuitBreakerMaxAttemptBeforeBreak consecutive transient failures.
            timeoutPolicy = timeoutPolicy.WrapAsync(circuitBreakerPolicy);          
        }
        
        var timeoutPolicyWrap = new Microsoft.Extensions.Http.PolicyHttpMessageHandler(timeoutPolicy);            
        
        var primaryHandler = new SocketsHttpHandler();

        if (!string.IsNullOrWhiteSpace(policyConfigs.ProxyAddress))
        {                        
            primaryHandler.Proxy =  new WebProxy(policyConfigs.ProxyAddress);
        }      
        
        // When this is set, the callback returns true for every server certificate, so TLS
        // validation failures never stop the request.
        if (policyConfigs.IgnoreCertificateValidationErrors)
        {
            primaryHandler.SslOptions = new System.Net.Security.SslClientAuthenticationOptions()
            {
                RemoteCertificateValidationCallback = (_, _, _, _) => true
            };
        }

        // One log mode drives both headers and body on the request side, and another drives both
        // on the response side.
        var logOptions = new RequestLoggingOptions()
        {
            LogMode = policyConfigs.HttpLogMode,
            RequestHeaderLogMode = policyConfigs.RequestDetailsLogMode,
            RequestBodyLogMode = policyConfigs.RequestDetailsLogMode,
            ResponseHeaderLogMode = policyConfigs.ResponseDetailsLogMode,
            ResponseBodyLogMode = policyConfigs.ResponseDetailsLogMode
        };
        var logHandler = new LoggingDelegatingHandler(logOptions);

        // With RetryCount at zero the retry handler is left out of the chain entirely. The timeout
        // then hands straight to logging.
        if (policyConfigs.RetryCount > 0)
        {
            timeoutPolicyWrap.InnerHandler = retryPolicyWrap;
            retryPolicyWrap.InnerHandler = logHandler;
        }
        else
        {
            timeoutPolicyWrap.InnerHandler = logHandler;
        }


        // Logging sits inside the retry handler, so each retry attempt is logged as its own
        // request.
        if (policyConfigs.AddDataDogTrace)
        {
            logHandler.InnerHandler = new DataDogTraceDelegatingHandler(primaryHandler);
        }
        else
        {
            logHandler.InnerHandler = primaryHandler;   
        }

        // The client owns the outermost handler, so disposing the client disposes the whole chain.
        var httpClient = new System.Net.Http.HttpClient(timeoutPolicyWrap);

        if (configureClient != null)
        {
            configureClient(httpClient);
        }
        return httpClient;
    }
}

/// <summary>
/// Settings consumed by HttpClientFactory.Create. With the defaults, retries apply only to GET
/// requests and all request and response details are logged.
/// </summary>
public class HttpClientPolicyConfiguration
{
    public bool AddDataDogTrace { get; init; }
    public bool CircuitBreakerEnabled { get; init; }
    public string ProxyAddress { get; set; }
    public bool RetryOnlyOnGetRequests { get; set; } = true;
    public bool IgnoreCertificateValidationErrors { get; init; }
    public LogMode HttpLogMode { get; init; } = LogMode.LogAll;
    public LogMode RequestDetailsLogMode { get; init; } = LogMode.LogAll;
    public LogMode ResponseDetailsLogMode { get; init; } = LogMode.LogAll;
    public int RetryCount { get; init; } = 1;
    public int RetryDelayInMs { get; init; } = 1000;
    public int TimeoutInSeconds { get; init; } = 100;
    public int CircuitBreakerBreakDurationInSeconds { get; init; } = 3;
    public int CircuitBreakerMaxAttemptBeforeBreak { get; init; } = 30;
    public int HandlerLifetimeInMinutes { get; init; } = 120;
}
