/*
 * Fills in a Swashbuckle OpenAPI operation from an ApiDocumentationMetadataAttribute and from
 * optional JSON, Markdown and HTML files named after the attribute's ResourceName under the
 * configured content folder. Apply finds the attribute, loads the JSON into an
 * ApiOperationDescription, and then applies attribute values. After that it applies the file
 * values, so values from files overwrite attribute values set earlier. Responses, security and
 * default error responses go through TryAdd helpers inherited from BaseOperationFilter. The step
 * order matters: the HTML file beats the Markdown file, which beats both description sources
 * before it.
 */
using System.IO;
using System.Linq;
using Api.Infrastructure.Documentation.Attributes;
using Api.Infrastructure.Documentation.Extensions;
using Api.Infrastructure.Documentation.Model;
using Api.Infrastructure.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Api.Infrastructure.Documentation.Filters
{
    /// <summary>
    /// Runs once per operation during document generation and changes the passed operation in
    /// place.
    /// </summary>
    public class ApiDocumentationMetadataFilter : BaseOperationFilter
    {
        /// <summary>
        /// Gives ContentPath, the root folder against which every resource and description file
        /// name here is resolved.
        /// </summary>
        private readonly ApiDocumentationOptions _options;

        /// <summary>
        /// Reads options.Value once here and also hands the options to the base class.
        /// </summary>
        public ApiDocumentationMetadataFilter(IOptions<ApiDocumentationOptions> options) : base(options)
        {
            _options = options.Value;
        }

        public override void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // A class-level attribute wins over a method-level one, and inherited attributes
            // count; with several, the first returned is used.
            var attribute = context.MethodInfo?.DeclaringType?.GetCustomAttributes(true).OfType<ApiDocumentationMetadataAttribute>().FirstOrDefault() ??
                            context.MethodInfo?.GetCustomAttributes(true).OfType<ApiDocumentationMetadataAttribute>().FirstOrDefault();
            // Operations without the attribute are left exactly as generated.
            if (attribute == null)
            {
                return;
            }

            ApiOperationDescription data = null;
            // For example, ResourceName "GetUser" with the default ContentPath reads
            // "Documentation/Api/GetUser.json"; with no name or no file, data stays null and only
            // attribute values apply.
            if (!string.IsNullOrWhiteSpace(attribute.ResourceName))
            {
                var filePath = Path.Combine(_options.ContentPath, attribute.ResourceName + ".json");
                if (File.Exists(filePath))
                {
                    data = JsonConvert.DeserializeObject<ApiOperationDescription>(File.ReadAllText(filePath));
                }
            }

            // The example list wins; the single SucceedResponseExample is wrapped as an unnamed
            // example only when the list is missing or empty.
            var succeedResponseExamples = data?.SucceedResponseExamples ?? new();
            if (data?.SucceedResponseExample != null && !succeedResponseExamples.Any())
            {
                succeedResponseExamples.Add(new ApiExample
                {
                    Value = data.SucceedResponseExample
                });
            }

            // Blank values never clear generated text; the summary may be replaced again from the
            // JSON further down.
            if (!string.IsNullOrWhiteSpace(attribute.Summary))
            {
                operation.Summary = attribute.Summary;
            }

            if (!string.IsNullOrWhiteSpace(attribute.Description))
            {
                operation.Description = attribute.Description;
            }

            // Security from the attribute is added only when it lists at least one scope.
            if (attribute.SecurityScopes != null && attribute.SecurityScopes.Any())
            {
                TryAddSecurity(attribute.SecuritySchemeName, attribute.SecurityScopes, operation);
            }

            // A status code in the JSON overrides the attribute's, for example 201 instead of 200.
            var succeedResponseStatus = data?.SucceedResponseStatusCode ?? attribute.SucceedResponseStatusCode;

            // The generated "200" entry and any entry already under the chosen code are removed
            // first, so the success response is rebuilt from this metadata even when the chosen
            // code is not 200.
            if (operation.Responses.ContainsKey("200"))
            {
                operation.Responses.Remove("200");
            }

            if (operation.Responses.ContainsKey(succeedResponseStatus.ToString()))
            {
                operation.Responses.Remove(succeedResponseStatus.ToString());
            }

            TryAddSucceedResponse(attribute.SuccessResponseType, succeedResponseExamples.ToArray(), operation, context, succeedResponseStatus);

            // Only these eight codes map to a default response; any other code in the list is
            // ignored.
            if (attribute.OtherResponsesStatusCodes != null)
            {
                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status400BadRequest))
                {
                    TryAddDefault400Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status401Unauthorized))
                {
                    TryAddDefault401Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status403Forbidden))
                {
                    TryAddDefault403Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status404NotFound))
                {
                    TryAddDefault404Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status422UnprocessableEntity))
                {
                    TryAddDefault422Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status429TooManyRequests))
                {
                    TryAddDefault429Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status500InternalServerError))
                {
                    TryAddDefault500Response(operation, context);
                }

                if (attribute.OtherResponsesStatusCodes.Contains(StatusCodes.Status503ServiceUnavailable))
                {
                    TryAddDefault503Response(operation, context);
                }
            }

            // Codes from the JSON are added alongside the attribute's, so the result is the union
            // of both lists.
            if (data?.OtherResponses != null)
            {
                if (data.OtherResponses.Contains(StatusCodes.Status400BadRequest))
                {
                    TryAddDefault400Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status401Unauthorized))
                {
                    TryAddDefault401Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status403Forbidden))
                {
                    TryAddDefault403Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status404NotFound))
                {
                    TryAddDefault404Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status422UnprocessableEntity))
                {
                    TryAddDefault422Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status429TooManyRequests))
                {
                    TryAddDefault429Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status500InternalServerError))
                {
                    TryAddDefault500Response(operation, context);
                }

                if (data.OtherResponses.Contains(StatusCodes.Status503ServiceUnavailable))
                {
                    TryAddDefault503Response(operation, context);
                }
            }

            // The JSON summary is applied after the attribute summary and therefore wins.
            if (!string.IsNullOrWhiteSpace(data?.Summary))
            {
                operation.Summary = data.Summary;
            }

            // Keys are matched to generated parameters by exact name; keys with no matching
            // parameter are skipped.
            if (data?.Parameters != null)
            {
                foreach (var apiOperationParameter in data.Parameters)
                {
                    var parameter = operation.Parameters.FirstOrDefault(x => x.Name == apiOperationParameter.Key);
                    if (parameter != null)
                    {
                        if (!string.IsNullOrWhiteSpace(apiOperationParameter.Value.Description))
                        {
                            // The description is first tried as a file path under ContentPath, for
                            // example "params/id.md"; if no such file exists, the text itself is
                            // used.
                            var filePath = Path.Combine(_options.ContentPath, apiOperationParameter.Value.Description);
                            parameter.Description = File.Exists(filePath) ? File.ReadAllText(filePath) : apiOperationParameter.Value.Description;
                        }

                        if (apiOperationParameter.Value.Default.HasValue())
                        {
                            parameter.Schema.Default = apiOperationParameter.Value.Default.ToOpenApiAny();
                        }

                        if (apiOperationParameter.Value.Example.HasValue())
                        {
                            // The example is set on both the schema and the parameter, so it
                            // appears at either level.
                            parameter.Schema.Example = apiOperationParameter.Value.Example.ToOpenApiAny();
                            parameter.Example = apiOperationParameter.Value.Example.ToOpenApiAny();
                        }

                        if (apiOperationParameter.Value.Examples.HasValue())
                        {
                            parameter.Examples = apiOperationParameter.Value.Examples.CreateOpenApiExamples();
                        }
                    }
                }
            }

            // JSON request-body data is used only when the generated operation already has a body
            // with at least one media type; otherwise it is dropped.
            if (data?.RequestBody != null)
            {
                if (operation.RequestBody?.Content != null && operation.RequestBody.Content.Any())
                {
                    if (!string.IsNullOrWhiteSpace(data.RequestBody.Description))
                    {
                        var filePath = Path.Combine(_options.ContentPath, data.RequestBody.Description);
                        operation.RequestBody.Description = File.Exists(filePath) ? File.ReadAllText(filePath) : data.RequestBody.Description;
                    }

                    // Every media type gets the same example and examples.
                    foreach (var openApiMediaType in operation.RequestBody.Content)
                    {
                        if (data.RequestBody.Example.HasValue())
                        {
                            openApiMediaType.Value.Example = data.RequestBody.Example.ToOpenApiAny();
                        }

                        if (data.RequestBody.Examples.HasValue())
                        {
                            openApiMediaType.Value.Examples = data.RequestBody.Examples.CreateOpenApiExamples();
                        }
                    }
                }
            }

            // JSON security entries are added after any added from the attribute.
            if (data?.Security != null)
            {
                foreach (var apiOperationSecurity in data.Security)
                {
                    TryAddSecurity(apiOperationSecurity.SchemeName, apiOperationSecurity.Scopes, operation);
                }
            }

            // The Markdown file replaces every earlier description, and the HTML file checked next
            // replaces that, so HTML wins when both exist.
            var descriptionPathMarkdown = Path.Combine(_options.ContentPath, attribute.ResourceName + ".md");
            if (File.Exists(descriptionPathMarkdown))
            {
                operation.Description = File.ReadAllText(descriptionPathMarkdown);
            }

            var descriptionPathHtml = Path.Combine(_options.ContentPath, attribute.ResourceName + ".html");
            if (File.Exists(descriptionPathHtml))
            {
                operation.Description = File.ReadAllText(descriptionPathHtml);
            }
        }
    }
}
