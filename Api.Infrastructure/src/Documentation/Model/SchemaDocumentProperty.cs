/*
 * Documentation for one schema property. Example is a JToken, so it can hold any JSON value, while
 * the other values are plain strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Api.Infrastructure.Documentation.Model;

public class SchemaDocumentProperty
{
    public string Title { get; set; }

    public string Description { get; set; }

    public JToken Example { get; set; }

    public string Default { get; set; }

    public string Pattern { get; set; }

    public List<string> Enum { get; set; }

    public bool Exclude { get; set; }
}
