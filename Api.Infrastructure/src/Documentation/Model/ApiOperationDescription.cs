/*
 * Plain data classes read from a per-operation JSON file that gives the operation's summary,
 * responses, parameters, request body and security. The JToken fields keep example and default
 * values as raw JSON of any shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Api.Infrastructure.Documentation.Model;

/// <summary>
/// The JSON file "{ResourceName}.json" under ContentPath that describes one operation.
/// </summary>
public class ApiOperationDescription
{
    public string Summary { get; set; }

    /// <summary>
    /// Nullable, so a file without this field leaves the status code unset.
    /// </summary>
    public int? SucceedResponseStatusCode { get; set; }

    public JToken SucceedResponseExample { get; set; }

    /// <summary>
    /// A description can give a single example, a list of examples, or both.
    /// </summary>
    public List<ApiExample> SucceedResponseExamples { get; set; }

    public List<int> OtherResponses { get; set; }

    public Dictionary<string, ApiOperationParameter> Parameters { get; set; }

    public ApiOperationRequestBody RequestBody { get; set; }

    public List<ApiOperationSecurity> Security { get; set; }
}

public class ApiOperationParameter
{
    public string Description { get; set; }

    public JToken Default { get; set; }

    public JToken Example { get; set; }

    public List<ApiExample> Examples { get; set; }
}

public class ApiOperationRequestBody
{
    public string Description { get; set; }

    public JToken Example { get; set; }

    public List<ApiExample> Examples { get; set; }
}

public class ApiOperationSecurity
{
    public string SchemeName { get; set; }

    public string[] Scopes { get; set; }
}
