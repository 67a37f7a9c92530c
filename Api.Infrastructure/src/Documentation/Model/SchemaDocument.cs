/*
 * Documentation text and constraints for one schema, with a nested description per property keyed
 * by property name.
 */
using System.Collections.Generic;

namespace Api.Infrastructure.Documentation.Model;

public class SchemaDocument
{
    public string Title { get; set; }

    public string Description { get; set; }

    public string Example { get; set; }

    public string Default { get; set; }

    public string Pattern { get; set; }

    public List<string> Enum { get; set; }

    /// <summary>
    /// A public field, unlike the other members, and starts empty so it is not null unless set.
    /// </summary>
    public Dictionary<string, SchemaDocumentProperty> Properties = new();
}
