/*
 * Describes one CORS policy. Each allow-any flag, when true, overrides its matching list. Startup
 * skips any policy that sets both AllowCredentials and AllowAnyOrigin.
 */
using System.Text.Json.Serialization;

namespace Api.Infrastructure.Security.Features.Options;

public class CorsPolicy
{
    [JsonPropertyName(nameof(AllowCredentials))]
    public bool AllowCredentials { get; set; }

    [JsonPropertyName(nameof(AllowAnyHeader))]
    public bool AllowAnyHeader { get; set; }

    /// <summary>
    /// Startup treats a null list here, or in the other two lists, as empty.
    /// </summary>
    [JsonPropertyName(nameof(AllowedHeaders))]
    public string[] AllowedHeaders { get; set; }

    [JsonPropertyName(nameof(AllowAnyMethod))]
    public bool AllowAnyMethod { get; set; }

    [JsonPropertyName(nameof(AllowedMethods))]
    public string[] AllowedMethods { get; set; }

    [JsonPropertyName(nameof(AllowAnyOrigin))]
    public bool AllowAnyOrigin { get; set; }

    [JsonPropertyName(nameof(AllowedOrigins))]
    public string[] AllowedOrigins { get; set; }
}
