// Stand-in for the AutoWrapper library (not served here): wraps API responses and turns exceptions into problem details.
using System.Text.Json;
using AutoWrapper.Filters;
using AutoWrapper.Wrappers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace AutoWrapper;

/// <summary>
/// This stub reads only IsApiOnly, the path prefix, IsDebug, the version settings and the two
/// Enable logging switches; UseApiProblemDetailsException, UseCustomSchema, masking and the request
/// and response data logging options are never used here, whereas the library acts on them.
/// </summary>
public class AutoWrapperOptions
{
    public bool IsDebug { get; set; }
    public bool UseApiProblemDetailsException { get; set; }
    public bool UseCustomSchema { get; set; }
    public bool ShowApiVersion { get; set; }
    public string ApiVersion { get; set; } = "1.0.0.0";
    public string WrapWhenApiPathStartsWith { get; set; } = "/api";
    public bool IsApiOnly { get; set; } = true;
    public bool EnableResponseLogging { get; set; } = true;
    public bool EnableExceptionLogging { get; set; } = true;
    public bool LogRequestDataOnException { get; set; }
    public bool ShouldLogRequestHeader { get; set; }
    public bool ShouldLogRequestData { get; set; }
    public bool LogRequestHeaderOnException { get; set; }
    public bool ShouldLogResponseHeader { get; set; }
    public bool ShouldLogResponseData { get; set; }
    public bool LogResponseHeaderOnException { get; set; }
    public bool LogResponseDataOnException { get; set; }
    public int RequestBodyTextLengthLogLimit { get; set; }
    public int ResponseBodyTextLengthLogLimit { get; set; }
    public string MaskFormat { get; set; }
    public List<string> MaskedProperties { get; } = new();
}

public static class AutoWrapperExtension
{
    private static readonly HashSet<string> EnvelopeKeys = new(StringComparer.OrdinalIgnoreCase) { "version", "statusCode", "message", "result" };

    private static readonly Newtonsoft.Json.JsonSerializer ProblemSerializer = Newtonsoft.Json.JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore
    });

    public static IApplicationBuilder UseApiResponseAndExceptionWrapper(this IApplicationBuilder builder, AutoWrapperOptions options = null)
    {
        options ??= new AutoWrapperOptions();
        var logger = builder.ApplicationServices.GetRequiredService<ILoggerFactory>().CreateLogger("AutoWrapper");

        return builder.Use(async (context, next) =>
        {
            var wrap = (options.IsApiOnly || context.Request.Path.StartsWithSegments(options.WrapWhenApiPathStartsWith, StringComparison.OrdinalIgnoreCase))
                       && context.GetEndpoint()?.Metadata.GetMetadata<AutoWrapIgnoreAttribute>() == null;
            var body = context.Response.Body;
            using var buffer = new MemoryStream();
            if (wrap)
            {
                context.Response.Body = buffer;
            }

            try
            {
                await next();
            }
            catch (Exception ex) when (wrap || !context.Response.HasStarted)
            {
                context.Response.Body = body;
                var problem = ex as ApiProblemDetailsException;
                if (problem == null && options.EnableExceptionLogging)
                {
                    logger.LogError(ex, "Unhandled exception on {Method} {Path}", context.Request.Method, context.Request.Path);
                }

                // Every exception becomes a problem-details body here, whatever
                // UseApiProblemDetailsException says; with that option off, the library answers
                // with its own envelope carrying isError and responseException instead.
                var details = problem?.Problem ?? new ProblemDetails
                {
                    Status = StatusCodes.Status500InternalServerError,
                    Title = ReasonPhrases.GetReasonPhrase(StatusCodes.Status500InternalServerError),
                    Detail = options.IsDebug ? ex.ToString() : null
                };
                var json = JObject.FromObject(details, ProblemSerializer);
                json["isError"] ??= true;
                json["status"] = details.Status ?? StatusCodes.Status500InternalServerError;
                if (json["extensions"] is JObject { Count: 0 })
                {
                    json.Remove("extensions");
                }

                context.Response.StatusCode = (int)json["status"];
                context.Response.ContentType = "application/problem+json";
                context.Response.ContentLength = null;
                await context.Response.WriteAsync(json.ToString(Formatting.None));
                return;
            }
            finally
            {
                context.Response.Body = body;
            }

            if (wrap)
            {
                await WriteWrappedAsync(context, buffer, options);
                if (options.EnableResponseLogging)
                {
                    logger.LogInformation("{Method} {Path} responded {StatusCode}", context.Request.Method, context.Request.Path, context.Response.StatusCode);
                }
            }
        });
    }

    private static async Task WriteWrappedAsync(HttpContext context, MemoryStream buffer, AutoWrapperOptions options)
    {
        var response = context.Response;
        buffer.Position = 0;
        var isJson = response.ContentType?.Contains("json", StringComparison.OrdinalIgnoreCase) == true;
        // Responses outside 2xx are copied out unchanged here, while the library wraps error
        // status codes in an error response of its own.
        if (response.StatusCode is < 200 or > 299 or 204 || (buffer.Length > 0 && !isJson))
        {
            await buffer.CopyToAsync(response.Body);
            return;
        }

        var status = response.StatusCode;
        string message = null;
        string result = null;
        if (buffer.Length > 0)
        {
            using var doc = JsonDocument.Parse(buffer.ToArray());
            var root = doc.RootElement;
            // An ApiResponse returned by an action is already an envelope: take its parts.
            if (root.ValueKind == JsonValueKind.Object
                && root.EnumerateObject().All(p => EnvelopeKeys.Contains(p.Name))
                && root.EnumerateObject().Any(p => p.NameEquals("statusCode") && p.Value.ValueKind == JsonValueKind.Number))
            {
                foreach (var p in root.EnumerateObject())
                {
                    if (p.NameEquals("statusCode")) status = p.Value.GetInt32();
                    else if (p.NameEquals("message")) message = p.Value.GetString();
                    else if (p.NameEquals("result")) result = p.Value.GetRawText();
                }
            }
            else
            {
                result = root.GetRawText();
            }
        }

        using var output = new MemoryStream();
        using (var writer = new Utf8JsonWriter(output))
        {
            writer.WriteStartObject();
            if (options.ShowApiVersion)
            {
                writer.WriteString("version", options.ApiVersion);
            }
            writer.WriteNumber("statusCode", status);
            writer.WriteString("message", message ?? $"{context.Request.Method} Request successful.");
            if (result != null)
            {
                writer.WritePropertyName("result");
                writer.WriteRawValue(result, skipInputValidation: true);
            }
            writer.WriteEndObject();
        }

        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength = output.Length;
        output.Position = 0;
        await output.CopyToAsync(response.Body);
    }
}
