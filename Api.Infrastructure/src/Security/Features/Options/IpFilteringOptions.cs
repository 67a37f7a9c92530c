/*
 * Holds the IP filtering switch and optional allow lists; startup turns null lists into empty
 * ones.
 */
namespace Api.Infrastructure.Security.Features.Options;

public class IpFilteringOptions
{
    public bool IsEnabled { get; set; }

    public List<string>? AllowedIps { get; set; }
    public List<string>? AllowedCountries { get; set; }
}
