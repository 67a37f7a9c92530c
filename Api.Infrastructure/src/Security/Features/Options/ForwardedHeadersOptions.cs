/*
 * Holds the forwarded-headers switch. AllowAll makes startup accept forwarded values from any
 * proxy.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class ForwardedHeadersOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }

    [JsonPropertyName(nameof(AllowAll))]
    public bool AllowAll { get; set; }
}
