// Stand-in for the AutoWrapper library (not served here): response envelope, problem-details exception and helpers.
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json.Linq;

namespace AutoWrapper.Wrappers
{
    /// <summary>
    /// The library's ApiResponse also has constructors taking a message and API version and carries
    /// IsError and ResponseException; in this stub Message and Version are set only through their
    /// setters.
    /// </summary>
    public class ApiResponse
    {
        public ApiResponse(object result = null, int statusCode = 200)
        {
            Result = result;
            StatusCode = statusCode;
        }

        public string Version { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class ValidationError
    {
        public ValidationError(string name, string reason)
        {
            Name = name;
            Reason = reason;
        }

        public string Name { get; }
        public string Reason { get; }
    }

    public class ApiProblemDetailsException : Exception
    {
        public ApiProblemDetailsException(int statusCode)
            : this(ReasonPhrases.GetReasonPhrase(statusCode), statusCode)
        {
        }

        public ApiProblemDetailsException(string message, int statusCode)
            : this(new ProblemDetails { Title = message, Status = statusCode })
        {
        }

        public ApiProblemDetailsException(ModelStateDictionary modelState, int statusCode)
            : this(new ValidationProblem
            {
                Title = ReasonPhrases.GetReasonPhrase(statusCode),
                Status = statusCode,
                ValidationErrors = modelState
                    .SelectMany(e => e.Value.Errors.Select(x => new ValidationError(e.Key, x.ErrorMessage)))
                    .ToList()
            })
        {
        }

        public ApiProblemDetailsException(ProblemDetails details)
            : base(details.Detail ?? details.Title)
        {
            Problem = details;
        }

        internal ProblemDetails Problem { get; }

        private class ValidationProblem : ProblemDetails
        {
            public IEnumerable<ValidationError> ValidationErrors { get; set; }
        }
    }
}

namespace AutoWrapper.Filters
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AutoWrapIgnoreAttribute : Attribute
    {
    }
}

namespace AutoWrapper.Server
{
    public static class Unwrapper
    {
        /// <summary>Returns the envelope's result deserialized, or default when there is none.</summary>
        public static T Unwrap<T>(string json)
        {
            var result = JObject.Parse(json).GetValue("result", StringComparison.OrdinalIgnoreCase);
            return result == null ? default : result.ToObject<T>();
        }
    }
}
