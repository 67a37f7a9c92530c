/*
 * A name-keyed dictionary of SchemaDocument entries that adds no members of its own.
 */
using System.Collections.Generic;

namespace Api.Infrastructure.Documentation.Model;

public class Schemas : Dictionary<string, SchemaDocument>
{
}
