/*
 * Null and emptiness checks, plus a cast helper and Newtonsoft.Json helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Api.Infrastructure.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Strings that contain only whitespace count as having no value.
    /// </summary>
    public static bool HasValue(this string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    public static bool HasValue(this JToken value)
    {
        // JSON null and undefined tokens count as no value, the same as a null reference.
        return value != null && value.Type is not (JTokenType.None or JTokenType.Null or JTokenType.Undefined);
    }

    public static bool HasValue<T>(this IEnumerable<T> value)
    {
        // Any stops at the first element, so a lazy sequence is only started, not read to the end.
        return value != null && value.Any();
    }

    public static bool HasValue(this object value)
    {
        return value != null;
    }

    public static T As<T>(this object value)
    {
        // A direct cast, so a wrong type throws InvalidCastException, and a boxed value type must
        // be unboxed to its exact type.
        return (T)value;
    }

    /// <summary>
    /// Property names stay as declared (PascalCase).
    /// </summary>
    public static string ToJson(this object value)
    {
        return JsonConvert.SerializeObject(value);
    }

    public static T FromJson<T>(this string value)
    {
        // A null string gives default(T) instead of an exception.
        return value == null ? default : JsonConvert.DeserializeObject<T>(value);
    }
}

public class TokenParseException : System.Exception
{
}
