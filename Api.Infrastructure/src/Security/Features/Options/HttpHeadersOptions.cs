/*
 * Single on/off switch read into EnableHttpHeaders at startup.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class HttpHeadersOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }
}
