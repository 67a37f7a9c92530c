/*
 * Problem-details error body: every constructor but the empty one sets IsError, and the serialized
 * JSON puts IsError first and leaves out ValidationErrors when it is null.
 */
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;

namespace Caldato.Client.Cartable.App.App.Models;

public class AppApiProblemDetails : ProblemDetails
{
    public AppApiProblemDetails(int statusCode)
    {
        IsError = true;
        Status = statusCode;
        Type = $"https://httpstatuses.com/{statusCode}";
        Title = ReasonPhrases.GetReasonPhrase(statusCode);
    }

    /// <summary>
    /// The given details are kept only in Details, which Newtonsoft skips, so Status, Type and
    /// Title stay unset.
    /// </summary>
    public AppApiProblemDetails(ProblemDetails details)
    {
        IsError = true;
        Details = details;
    }

    public AppApiProblemDetails()
    {
    }

    [JsonProperty(Order = -2)]
    public bool IsError { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = 1)]
    public IEnumerable<ValidationError> ValidationErrors { get; set; }

    [JsonIgnore]
    public ProblemDetails Details { get; set; }
}
