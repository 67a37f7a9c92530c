/*
 * Lets through only requests whose remote address exactly matches an entry in the configured allow
 * list; all others get 403 and go no further.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Net;

namespace Api.Infrastructure.Security.Features.Core.IpRestriction
{
  public class IpRestrictionMiddleware
  {
    private readonly RequestDelegate _next;
    private readonly ILogger<IpRestrictionMiddleware> _logger;
    private readonly byte[][] _safelist;

    public IpRestrictionMiddleware(RequestDelegate next, ILogger<IpRestrictionMiddleware> logger, string[] allowedIps)
    {
      // Entries are parsed once, when the pipeline is built, and an unparsable entry makes
      // IPAddress.Parse throw there.
      _safelist = new byte[allowedIps.Length][];

      for (int i = 0; i < allowedIps.Length; i++)
      {
        var ip = IPAddress.Parse(allowedIps[i]);
        _safelist[i] = ip.GetAddressBytes();
      }

      _next = next;
      _logger = logger;
    }

    public async Task Invoke(HttpContext context)
    {
      // get remote ip address
      var remoteIp = context.Connection.RemoteIpAddress;
      _logger.LogDebug("Request from Remote IP address: {RemoteIp}", remoteIp);

      byte[] bytes = (remoteIp.IsIPv4MappedToIPv6 ? remoteIp.MapToIPv4() : remoteIp).GetAddressBytes();
      var badIp = true;
      foreach (var address in _safelist)
      {
        if (address.SequenceEqual(bytes))
        {
          badIp = false;
          break;
        }
      }

      if (badIp)
      {
        _logger.LogWarning("Forbidden Request from Remote IP address: {RemoteIp}", remoteIp);
        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        return;
      }

      await _next.Invoke(context);
    }
  }
}
