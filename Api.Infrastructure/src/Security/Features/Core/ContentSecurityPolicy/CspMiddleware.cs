/*
 * Adds Content-Security-Policy and X-Content-Security-Policy headers, built from the configured
 * CspOptions, to each response whose path does not contain redoc or swagger. It then always passes
 * the request on.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy
{
  public sealed class CspMiddleware
  {
    private readonly RequestDelegate _next;
    private readonly CspOptions _options;

    public CspMiddleware(RequestDelegate next, IOptions<CspOptions> options)
    {
      _next = next;
      _options = options.Value ?? new CspOptions();
    }

    public Task Invoke(HttpContext context)
    {
      // The header is rebuilt on each request, and each interpolated item is rendered through its
      // own ToString.
      var header = $"default-src {_options.Default};base-uri 'self';";
      header += $"script-src {_options.Script} ;";
      header += $"img-src {_options.Image} ;";
      header += $"style-src {_options.Style} ;";
      header += $"font-src {_options.Font} ;";
      header += $"worker-src {_options.Worker} ;";
      header += $"object-src {_options.Object} ;";
      header += $"frame-src {_options.Frame} ;";
      header += $"frame-ancestors {_options.FrameAncestors} ;";
      header += $"connect-src {_options.Connect} ;";
      header += $"sandbox {_options.Sandbox} ;";

      if (context.Request.Path.Value != null)
      {
        // Contains is case-sensitive and matches anywhere in the path.
        if (!context.Request.Path.Value.Contains("redoc") && !context.Request.Path.Value.Contains("swagger"))
        {
          // A header already set earlier in the pipeline is left untouched, so the earlier value
          // wins.
          if (!context.Response.Headers.ContainsKey("Content-Security-Policy"))
            context.Response.Headers.Add("Content-Security-Policy", header);
          if (!context.Response.Headers.ContainsKey("X-Content-Security-Policy"))
            context.Response.Headers.Add("X-Content-Security-Policy", header);
        }
      }

      return _next.Invoke(context);
    }
  }
}
