using System;
using Microsoft.OpenApi.Any;
using Newtonsoft.Json.Linq;
using Swashbuckle.AspNetCore.SwaggerGen;
using Api.Infrastructure.Extensions;

namespace Api.Infrastructure.Documentation.Extensions;

public static class JTokenExtensions
{
    public static IOpenApiAny? ToOpenApiAny(this JToken? value)
    {
        if (value == null)
        {
            return null;
        }
        
        // JTokenType.Integer and Float go through ToString and back, so a value outside the Int32
        // or float range becomes whatever the OrDefault helper returns. Object, array and the
        // other compound or special kinds are re-read from their JSON text by OpenApiAnyFactory;
        // Guid, Uri and TimeSpan become strings. None, Null and Undefined give no example at all.
        return value.Type switch
        {
            JTokenType.None => null,
            JTokenType.Null => null,
            JTokenType.Array => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Constructor => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Object => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Property => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Raw => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Integer => new OpenApiInteger(value.ToString().ToInt32OrDefault()),
            JTokenType.Float => new OpenApiFloat(value.ToString().ToFloatOrDefault()),
            JTokenType.String => new OpenApiString(value.ToString()),
            JTokenType.Boolean => new OpenApiBoolean(value.ToString().ToBooleanOrDefault()),
            JTokenType.Comment => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Undefined => null,
            JTokenType.Date => new OpenApiDateTime(new DateTimeOffset(value.ToString().ToDateTimeOrDefault())),
            JTokenType.Bytes => OpenApiAnyFactory.CreateFromJson(value.ToString()),
            JTokenType.Guid => new OpenApiString(value.ToString()),
            JTokenType.Uri => new OpenApiString(value.ToString()),
            JTokenType.TimeSpan => new OpenApiString(value.ToString()),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
