/*
 * Single on/off switch for redirecting plain HTTP requests to HTTPS.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class HttpsRedirectionOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }
}
