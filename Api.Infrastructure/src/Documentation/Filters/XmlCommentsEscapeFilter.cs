using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Api.Infrastructure.Documentation.Filters;

public class XmlCommentsEscapeFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // XML doc comments arrive with "&" escaped as "&amp;"; this restores the plain character
        // in descriptions and summaries.
        operation.Description = operation.Description?.Replace("&amp;", "&");
        operation.Summary = operation.Summary?.Replace("&amp;", "&");
    }
}
