/*
 * Reconstructs the externally visible base URL of the current request.
 */
using Microsoft.AspNetCore.Http;

namespace Api.Infrastructure.HttpClient;

public static class HttpRequestExtensions
{
    public static Uri GetApplicationBaseUrl(this HttpRequest req, string? basePath = null)
    {
        if (basePath == null)
        {
            basePath = string.Empty;
        }

        string originalHost = req.Host.Value;
        if (!string.IsNullOrWhiteSpace(basePath) && basePath.StartsWith("/"))
        {
            basePath = basePath.Remove(0, 1);
        }
        // A forwarded host from a proxy takes precedence over the Host header. The scheme still
        // comes from the request itself.
        if (req.Headers.ContainsKey("X-Forwarded-Host"))
        {
            originalHost = req.Headers["X-Forwarded-Host"];
        }
        
        return new Uri($"{req.Scheme}://{originalHost}/{basePath}");      
    }
}
