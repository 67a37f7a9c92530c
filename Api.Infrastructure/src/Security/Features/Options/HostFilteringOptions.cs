/*
 * Holds the host filtering switch and the host names requests may address.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class HostFilteringOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }

    [JsonPropertyName(nameof(AllowedHosts))]
    public List<string> AllowedHosts { get; set; }
}
