/*
 * Turns named ApiExample entries into the OpenAPI example map used for parameter and request-body
 * examples.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Infrastructure.Documentation.Extensions;
using Api.Infrastructure.Documentation.Model;
using Microsoft.OpenApi.Models;

namespace Api.Infrastructure.Documentation.Filters
{
    public static class ApiExampleExtensions
    {
        public static Dictionary<string, OpenApiExample> CreateOpenApiExamples(this IEnumerable<ApiExample> apiExamples)
        {
            // Returns null rather than an empty map when there is nothing to convert.
            if (apiExamples == null || !apiExamples.Any())
            {
                return default;
            }

            var apiExamplesResult = new Dictionary<string, OpenApiExample>();

            foreach (var apiExample in apiExamples)
            {
                // Entries with a blank name are skipped, and a repeated name makes Dictionary.Add
                // throw, so names must be unique.
                if (!string.IsNullOrWhiteSpace(apiExample.Name))
                {
                    var openApiExample = new OpenApiExample
                                         {
                                             Value = apiExample.Value.ToOpenApiAny()
                                         };

                    apiExamplesResult.Add(apiExample.Name, openApiExample);
                }
            }

            return apiExamplesResult;
        }
    }
}
