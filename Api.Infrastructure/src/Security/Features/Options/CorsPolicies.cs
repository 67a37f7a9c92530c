/*
 * Stores CORS policies keyed by policy name, plus a separate Default property.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class CorsPolicies : Dictionary<string, CorsPolicy>
{
    [JsonPropertyName("Default")]
    public CorsPolicy? Default { get; set; }
}
