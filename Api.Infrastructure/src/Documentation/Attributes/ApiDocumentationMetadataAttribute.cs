/*
 * Attribute holding documentation metadata: resource name, success response type and status code,
 * other status codes, summary, description and security scheme and scopes.
 */
using System;

namespace Api.Infrastructure.Documentation.Attributes;

public class ApiDocumentationMetadataAttribute : Attribute
{
    public ApiDocumentationMetadataAttribute()
    {
    }

    /// <summary>
    /// Unlike the parameterless constructor, which leaves ResourceName null, this one rejects a
    /// null resourceName.
    /// </summary>
    public ApiDocumentationMetadataAttribute(string resourceName, System.Type successResponseType = null)
    {
        ResourceName = resourceName ?? throw new ArgumentNullException(nameof(resourceName));
        SuccessResponseType = successResponseType;
    }

    public string ResourceName { get; }

    public Type SuccessResponseType { get; }

    public int[] OtherResponsesStatusCodes { get; set; }

    public string Summary { get; set; }

    public string Description { get; set; }

    public string SecuritySchemeName { get; set; }

    public string[] SecurityScopes { get; set; }

    /// <summary>
    /// Defaults to 200 when not set.
    /// </summary>
    public int SucceedResponseStatusCode { get; set; } = StatusCodes.Status200OK;
}
