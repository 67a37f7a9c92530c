/*
 * Holds the CORS settings: an on/off switch, a set of named policies, and the name of the default
 * policy applied at startup.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class CorsOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }

    [JsonPropertyName(nameof(DefaultPolicyName))]
    public string? DefaultPolicyName { get; set; }

    [JsonPropertyName(nameof(Policies))]
    public CorsPolicies Policies { get; set; }
}
