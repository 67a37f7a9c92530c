/*
 * Blocks requests whose remote address does not resolve to one of the configured country codes.
 * Blocked requests get a 403 with no body and the pipeline stops; allowed requests continue to the
 * next middleware.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Api.Infrastructure.Security.Features.Core.IpRestriction
{
  public class CountryRestrictionMiddleware
  {
    private readonly RequestDelegate _next;
    private readonly ILogger<IpRestrictionMiddleware> _logger;
    private readonly ICountryIpRepository _countryIpRepository;
    private readonly string[] _countries;

    public CountryRestrictionMiddleware(RequestDelegate next, ILogger<IpRestrictionMiddleware> logger, ICountryIpRepository countryIpRepository, string[] countries)
    {
      _next = next;
      _logger = logger;
      _countryIpRepository = countryIpRepository;
      // The country list comes from the extra argument passed to UseMiddleware at startup.
      _countries = countries;
    }

    public async Task Invoke(HttpContext context)
    {
      // get remote ip address
      var remoteIp = context.Connection.RemoteIpAddress;
      _logger.LogDebug("Checking {@Country} restriction for {Ip}", _countries, remoteIp);

      // allow if it is not in a blocked country
      var isAllowed = _countryIpRepository.IpIsInCountries(remoteIp, _countries);
      // With DefaultCountryIpRepository, an address in no known range yields no country, so it is
      // rejected as well.
      if (!isAllowed)
      {
        var ipCountry = _countryIpRepository.GetIpCountry(remoteIp);
        _logger.LogWarning("{Ip} belongs to {@Country} where is not allowed", remoteIp, ipCountry);
        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        return;
      }

      //Continue Processing
      await _next.Invoke(context);
    }
  }
}
