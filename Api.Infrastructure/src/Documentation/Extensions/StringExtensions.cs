/*
 * Turns a string example into an OpenAPI value according to its schema.
 */
using System;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Api.Infrastructure.Documentation.Extensions;

public static class StringExtensions
{
    public static IOpenApiAny? ToOpenApiAny(this string? value, OpenApiSchema schema)
    {
        // Null, empty or whitespace input gives no example at all.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (schema.Type == "string")
        {
            if (schema.Format == "date-time")
            {
                // DateTimeOffset.Parse throws FormatException for text it cannot read.
                return new OpenApiDateTime(DateTimeOffset.Parse(value));
            }
            return new OpenApiString(value);
        }

        // Non-string schemas read the text as JSON, so "42" for an integer schema becomes a
        // number.
        return OpenApiAnyFactory.CreateFromJson(value);
    }
}
