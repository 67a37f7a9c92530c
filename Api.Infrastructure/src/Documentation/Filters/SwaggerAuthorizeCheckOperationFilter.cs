/*
 * Marks operations that require authorization in the generated document. When AuthorizeAttribute
 * is found on the action method or its declaring type, including inherited attributes, the filter
 * adds default 401 and 403 responses and sets a single OAuth2 security requirement with no scopes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;
using System.Linq;

namespace Api.Infrastructure.Documentation.Filters;

public class SwaggerAuthorizeCheckOperationFilter : BaseOperationFilter
{

    public SwaggerAuthorizeCheckOperationFilter(IOptions<ApiDocumentationOptions> options) : base(options)
    {

    }


    public override void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        bool hasAuthorize = context.MethodInfo.DeclaringType.GetCustomAttributes(true)
         .OfType<AuthorizeAttribute>().Any() || context.MethodInfo.GetCustomAttributes(true)
         .OfType<AuthorizeAttribute>().Any();

        if (!hasAuthorize)
        {
            return;
        }

        TryAddDefault401Response(operation, context);
        TryAddDefault403Response(operation, context);

        // Security is replaced rather than merged, so any requirements set by earlier filters or
        // by TryAddSecurity are discarded for this operation.
        operation.Security = new List<OpenApiSecurityRequirement>()
        {
            new OpenApiSecurityRequirement
            {
                [new OpenApiSecurityScheme
                {
                    Reference = new OpenApiReference{ Id = "OAuth2", Type = ReferenceType.SecurityScheme },
                    Scheme = "OAuth2",
                    Name = "OAuth2",
                    In = ParameterLocation.Header
                }] = new List<string>()
            }
        };
    }
}
