/*
 * Holds content security policy settings from CspOptions plus an on/off switch with a pinned JSON
 * name.
 */
using System.Text.Json.Serialization;
using Api.Infrastructure.Security.Features.Core.ContentSecurityPolicy;

namespace Api.Infrastructure.Security.Features.Options;

public class ContentSecurityPolicyOptions : CspOptions
{
    [JsonPropertyName(nameof(IsEnabled))]
    public bool IsEnabled { get; set; }
}
