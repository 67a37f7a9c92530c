/*
 * Resolves an IP address's country and tests membership among given countries.
 */
using System.Net;

namespace Api.Infrastructure.Security.Features.Core.IpRestriction;

public interface ICountryIpRepository
{
    bool IpIsInCountries(IPAddress ip, params string[] countries);
    string GetIpCountry(IPAddress ip);
}
