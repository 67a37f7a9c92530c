/*
 * Registers and serves OpenAPI documentation with Swashbuckle. AddAppDocumentation sets up one
 * "v1" document with its operation and schema filters and an OAuth2 authorization code scheme.
 * UseAppDocumentation exposes the JSON document and the Swagger UI page that loads it.
 */
using Api.Infrastructure.Documentation.Filters;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using System;

namespace Api.Infrastructure.Documentation;

public static class DocumentationStartupExtensions
{
    /// <summary>
    /// Binds ApiDocumentationOptions from the "ApiDocumentation" section, registers the document
    /// filters and the "OAuth2" scheme (authorization code at "ApiDocumentation:Authority").
    /// </summary>
    public static IServiceCollection AddAppDocumentation(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection("ApiDocumentation");
        services.Configure<ApiDocumentationOptions>(section);
        // Trailing slashes are trimmed so the appended "/connect/..." paths get a single slash;
        // without an Authority setting, a localhost default is used.
        var authority = section["Authority"]?.TrimEnd('/') ?? "http://localhost";

        services.AddSwaggerGen(o =>
        {
            o.SwaggerDoc("v1", new OpenApiInfo { Title = section["Title"] ?? "API", Version = "v1" });
            o.OperationFilter<ApiDocumentationMetadataFilter>();
            o.OperationFilter<SwaggerAuthorizeCheckOperationFilter>();
            o.OperationFilter<XmlCommentsEscapeFilter>();
            o.SchemaFilter<FileSourceSchemaFilter>();
            o.AddSecurityDefinition("OAuth2", new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.OAuth2,
                Flows = new OpenApiOAuthFlows
                {
                    AuthorizationCode = new OpenApiOAuthFlow
                    {
                        AuthorizationUrl = new Uri(authority + "/connect/authorize"),
                        TokenUrl = new Uri(authority + "/connect/token")
                    }
                }
            });
        });
        // Lets Swashbuckle derive schemas from Newtonsoft.Json settings instead of
        // System.Text.Json.
        services.AddSwaggerGenNewtonsoftSupport();

        return services;
    }

    public static IApplicationBuilder UseAppDocumentation(this IApplicationBuilder app)
    {
        app.UseSwagger();
        // The path is relative to the UI page, so with the default routes it resolves to the v1
        // document that UseSwagger serves.
        app.UseSwaggerUI(o => o.SwaggerEndpoint("v1/swagger.json", "v1"));

        return app;
    }
}
