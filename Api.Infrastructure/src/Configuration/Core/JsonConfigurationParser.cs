/*
 * Flattens a JSON object into a case-insensitive dictionary keyed by colon-joined paths, as
 * Microsoft configuration expects. A stack holds the current path: entering a property or array
 * index pushes the parent path plus the new segment, and leaving pops it. For example,
 * {"Db":{"Hosts":["a","b"]},"Empty":{}} yields "Db:Hosts:0"="a", "Db:Hosts:1"="b" and
 * "Empty"=null. Because results accumulate in instance fields, each parse needs a fresh instance,
 * which the static helpers create.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Configuration.Core;

/// <summary>
/// The Json Configuration parser
/// </summary>
public sealed class JsonConfigurationParser
{
    /// <summary>
    /// Json document options
    /// </summary>
    public static JsonDocumentOptions JsonDocumentOptions { get; }

    static JsonConfigurationParser()
    {
        JsonDocumentOptions = new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };


        JsonSerializerOptions = new JsonSerializerOptions
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
    }

    /// <summary>
    /// Json serializer options
    /// </summary>
    public static JsonSerializerOptions JsonSerializerOptions { get; }

    /// <summary>
    /// Returned directly from Parse; parsing a second document with the same instance adds to it
    /// and can hit the duplicate check.
    /// </summary>
    private readonly Dictionary<string, string> _data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly Stack<string> _paths = new Stack<string>();

    /// <summary>
    /// Parses the specified Json document
    /// </summary>
    /// <param name="json">the json document</param>
    /// <returns>Collection of key value pairs</returns>
    public static IDictionary<string, string> FromJsonString(string json)
    {
        return new JsonConfigurationParser().Parse(json);
    }

    /// <summary>
    /// Parses the specified Json document
    /// </summary>
    /// <param name="json">the json document</param>
    /// <returns>Collection of key value pairs</returns>
    public static IDictionary<string, string> FromJsonDocument(JsonDocument json)
    {
        return new JsonConfigurationParser().Parse(json);
    }

    /// <summary>
    /// Parses the specified Json document
    /// </summary>
    /// <param name="json">the json document</param>
    /// <returns>Collection of key value pairs</returns>
    public IDictionary<string, string> Parse(string json)
    {
        // The document is disposed after flattening, which is fine because only copied strings are
        // kept.
        using var doc = JsonDocument.Parse(json, JsonDocumentOptions);
        return Parse(doc);
    }

    /// <summary>
    /// Parses the specified Json document
    /// </summary>
    /// <param name="json">the json document</param>
    /// <returns>Collection of key value pairs</returns>
    public IDictionary<string, string> Parse(JsonDocument json)
    {
        // Only an object root can supply named keys; a root array or scalar throws
        // FormatException.
        if (json.RootElement.ValueKind != JsonValueKind.Object)
        {
            throw new FormatException(
                "Error_InvalidTopLevelJSONElement: " + json.RootElement.ValueKind);
        }

        VisitElement(json.RootElement);
        return _data;
    }

    private void VisitElement(JsonElement element)
    {
        var isEmpty = true;

        foreach (JsonProperty property in element.EnumerateObject())
        {
            isEmpty = false;
            EnterContext(property.Name);
            VisitValue(property.Value);
            ExitContext();
        }

        // Records an empty nested object as a null value so its key still exists; an empty root
        // records nothing because the path stack is empty.
        if (isEmpty && _paths.Count > 0)
        {
            _data[_paths.Peek()] = null;
        }
    }

    private void VisitValue(JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                VisitElement(value);
                break;
            case JsonValueKind.Array:
                {
                    var index = 0;

                    // Elements become numbered segments, so ["x","y"] under "Tags" gives "Tags:0"
                    // and "Tags:1"; an empty array adds no key.
                    foreach (JsonElement arrayElement in value.EnumerateArray())
                    {
                        EnterContext(index.ToString());
                        VisitValue(arrayElement);
                        ExitContext();
                        index++;
                    }
                }
                break;
            case JsonValueKind.String:
            case JsonValueKind.Number:
            case JsonValueKind.True:
            case JsonValueKind.False:
            case JsonValueKind.Null:
                var key = _paths.Peek();
                // Keys differing only in case, such as "Name" and "name", collide here and throw
                // FormatException.
                if (_data.ContainsKey(key))
                {
                    throw new FormatException($"Error_KeyIsDuplicated: {key}");
                }

                _data[key] = value.ToString();
                break;
            default:
                throw new FormatException($"Error_UnsupportedJSONToken: {value.ValueKind}");
        }
    }

    /// <summary>
    /// The first segment is pushed as is; later ones join the parent with
    /// ConfigurationPath.KeyDelimiter, so "Db" then "Host" gives "Db:Host".
    /// </summary>
    private void EnterContext(string context)
        => _paths.Push(_paths.Count > 0 ?
            _paths.Peek() + ConfigurationPath.KeyDelimiter + context :
            context);

    private void ExitContext() => _paths.Pop();
}
