using Newtonsoft.Json.Linq;

namespace Api.Infrastructure.Documentation.Model;

/// <summary>
/// A named example; Value may be any JSON value.
/// </summary>
public class ApiExample
{
    public string Name { get; set; }

    public JToken Value { get; set; }
}
