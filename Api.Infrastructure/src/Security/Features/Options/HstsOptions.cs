/*
 * Single on/off switch for HTTP Strict Transport Security.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class HstsOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }
}
