/*
 * Shared helpers for Swashbuckle operation filters that fill in an OpenAPI operation's responses
 * and security requirements. Subclasses implement Apply and call the TryAdd helpers. Each response
 * helper first checks operation.Responses for its status key and returns unchanged if the key is
 * there, so whichever filter or helper adds a code first wins. Every default error response uses
 * the GenericApiResponse schema and takes its example body from a JSON file named after the status
 * code under the configured DefaultResponsesPath. TryAddSecurity either merges scopes into a
 * matching existing requirement or adds a new header-located one.
 */
using Api.Infrastructure.Documentation.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Api.Infrastructure.Documentation.Filters;

public abstract class BaseOperationFilter : IOperationFilter
{
    private readonly ApiDocumentationOptions _options;

    protected BaseOperationFilter(IOptions<ApiDocumentationOptions> options)
    {
        // A null options Value falls back to a default ApiDocumentationOptions, so later
        // Path.Combine calls read that object's DefaultResponsesPath instead of dereferencing
        // null.
        _options = options.Value ?? new ApiDocumentationOptions();
    }

    public abstract void Apply(OpenApiOperation operation, OperationFilterContext context);

    /// <summary>
    /// استخراج مثال پاسخ از پوشه‌های قرارداد
    /// </summary>
    /// <param name="statusCode"></param>
    /// <returns></returns>
    protected IOpenApiAny? GetDefaultResponseExample(int statusCode)
    {
        
        // The file name is the bare status code, e.g. 404 becomes DefaultResponsesPath/404.json,
        // and the file is read again on every call rather than cached.
        string filePath = Path.Combine(_options.DefaultResponsesPath, $"{statusCode}.json");
        if (File.Exists(filePath))
        {
            return OpenApiAnyFactory.CreateFromJson(File.ReadAllText(filePath));
        }
        // A missing file yields null, which the error helpers assign to Example, leaving that
        // response documented with a schema but no example.
        return null;
    }

    /// <summary>
    /// اضافه کردن پاسخ‌های کد 200 و 201
    /// </summary>
    protected void TryAddSucceedResponse(
        Type? responseType,
        ApiExample[] examples,
        OpenApiOperation operation,
        OperationFilterContext context,
        int statusCode = StatusCodes.Status200OK)
    {
        // اگر قبلاً کد موردنظر اضافه شده، از ادامه عملیات جلوگیری می‌کنیم
        if (operation.Responses.ContainsKey(statusCode.ToString()))
        {
            return;
        }

        // اگر مدل پاسخ وجود داشته باشد
        if (responseType != null)
        {
            // GenerateSchema is given the shared SchemaRepository, so the response type is
            // registered alongside the document's other schemas.
            var responseSchema = context.SchemaGenerator.GenerateSchema(responseType, context.SchemaRepository);
            var mediaType = new OpenApiMediaType { Schema = responseSchema };

            // اضافه کردن مثال‌ها به media type
            var exampleDictionary = examples.CreateOpenApiExamples();
            // CreateOpenApiExamples may return null; null or an empty result means no example is
            // attached and only the schema is documented.
            if (exampleDictionary != null && exampleDictionary.Any())
            {
                // اگر تنها یک مثال وجود دارد، از ویژگی Example استفاده می‌شود
                if (exampleDictionary.Count() == 1)
                {
                    // The single-example case uses the first array element's Value, converted to
                    // text and parsed as JSON, not the dictionary entry; e.g. one example whose
                    // Value is the text {"id":1} sets Example to an object with id 1.
                    mediaType.Example = OpenApiAnyFactory.CreateFromJson(examples[0]?.Value?.ToString());
                }
                else
                {
                    // اگر چند مثال باشد، از ویژگی Examples استفاده می‌کنیم
                    mediaType.Examples = exampleDictionary;
                }
            }

            // The key is the status code as text, e.g. 201 becomes "201", matching the ContainsKey
            // guard above; the content type here is application/json.
            operation.Responses.Add(statusCode.ToString(), new OpenApiResponse
            {
                Description = "درخواست موفق",
                Content = new Dictionary<string, OpenApiMediaType>
                {
                    ["application/json"] = mediaType
                }
            });
        }
        else
        {
            // در صورتی که مدل پاسخ وجود ندارد، پاسخ را بدون محتوا ارسال می‌کنیم
            operation.Responses.Add(statusCode.ToString(), new OpenApiResponse { Description = "درخواست موفق" });
        }
    }


    /// <summary>
    /// اضافه کردن پاسخ‌های کد 400
    /// </summary>
    protected void TryAddDefault400Response(OpenApiOperation operation, OperationFilterContext context)
    {

        // Every default error helper below uses this same guard-then-add pattern, so an existing
        // 400 entry, whether from attributes or another filter, is kept untouched.
        if (operation.Responses.ContainsKey("400"))
        {
            return;
        }

        // The default error responses describe the body with GenericApiResponse rather than the
        // action's own return type.
        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("400", new OpenApiResponse
        {
            Description = "درخواست نادرست",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status400BadRequest)
                }
            }
        });
    }


    /// <summary>
    /// اضافه کردن پاسخ‌های کد 401
    /// </summary>
    protected void TryAddDefault401Response(OpenApiOperation operation, OperationFilterContext context)
    {

        // SwaggerAuthorizeCheckOperationFilter calls this helper and the 403 helper for actions
        // that carry AuthorizeAttribute.
        if (operation.Responses.ContainsKey("401"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("401", new OpenApiResponse
        {
            Description = "عدم احراز هویت",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status401Unauthorized)
                }
            }
        });
    }

    /// <summary>
    /// اضافه کردن پاسخ‌های کد 403
    /// </summary>
    protected void TryAddDefault403Response(OpenApiOperation operation, OperationFilterContext context)
    {

        if (operation.Responses.ContainsKey("403"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("403", new OpenApiResponse
        {
            Description = "دسترسی غیرمجاز",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status403Forbidden)
                }
            }
        });
    }



    /// <summary>
    /// اضافه کردن پاسخ‌های کد 404
    /// </summary>
    protected void TryAddDefault404Response(OpenApiOperation operation, OperationFilterContext context)
    {

        if (operation.Responses.ContainsKey("404"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("404", new OpenApiResponse
        {
            Description = "یافت نشد",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status404NotFound)
                }
            }
        });
    }



    /// <summary>
    /// اضافه کردن پاسخ‌های کد 422
    /// </summary>
    protected void TryAddDefault422Response(OpenApiOperation operation, OperationFilterContext context)
    {
        if (operation.Responses.ContainsKey("422"))
        {
            return;
        }
        // The 422 entry loads its example from 422.json under DefaultResponsesPath.
        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("422", new OpenApiResponse
        {
            Description = "درخواست نادرست",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status422UnprocessableEntity)
                }
            }
        });
    }


    /// <summary>
    /// اضافه کردن پاسخ‌های کد 429
    /// </summary>
    protected void TryAddDefault429Response(OpenApiOperation operation, OperationFilterContext context)
    {

        if (operation.Responses.ContainsKey("429"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("429", new OpenApiResponse
        {
            Description = "درخواست های متوالی به سیستم",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status429TooManyRequests)
                }
            }
        });
    }

    /// <summary>
    /// اضافه کردن پاسخ‌های کد 500
    /// </summary>
    protected void TryAddDefault500Response(OpenApiOperation operation, OperationFilterContext context)
    {
        if (operation.Responses.ContainsKey("500"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("500", new OpenApiResponse
        {
            Description = "خطای سرور",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status500InternalServerError)
                }
            }
        });
    }


    /// <summary>
    /// اضافه کردن پاسخ‌های کد 503
    /// </summary>
    protected void TryAddDefault503Response(OpenApiOperation operation, OperationFilterContext context)
    {

        if (operation.Responses.ContainsKey("503"))
        {
            return;
        }

        var schema = context.SchemaGenerator.GenerateSchema(typeof(GenericApiResponse), context.SchemaRepository);
        operation.Responses.Add("503", new OpenApiResponse
        {
            Description = "سرویس در دسترس نمی باشد",
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new OpenApiMediaType
                {
                    Schema = schema,
                    Example = GetDefaultResponseExample(StatusCodes.Status503ServiceUnavailable)
                }
            }
        });
    }

    /// <summary>
    /// Precondition: operation.Security must be non-null, since it is searched and added to
    /// directly.
    /// </summary>
    protected void TryAddSecurity(string schemeName, string[] scopes, OpenApiOperation operation)
    {
        // A null scopes array is treated as empty, so a matching requirement is only located, or a
        // new one is created with no scopes.
        if (scopes == null)
        {
            scopes = Array.Empty<string>();
        }

        OpenApiSecurityRequirement security = null;
        if (string.IsNullOrWhiteSpace(schemeName))
        {
            // With no scheme name, the merge target is the first requirement that holds any scheme
            // at all.
            security = operation.Security.FirstOrDefault(x => x.Keys.Any());
        }
        else
        {
            // With a name, the match is on the scheme object's Name, not its Reference Id.
            security = operation.Security.FirstOrDefault(x => x.Keys.Any(p => p.Name == schemeName));
        }


        if (security == null)
        {
            // With no name and no existing requirement there is nothing to attach scopes to, so
            // the operation is left unchanged.
            if (!string.IsNullOrWhiteSpace(schemeName))
            {
                var newSecurity = new OpenApiSecurityRequirement
                {
                    [new OpenApiSecurityScheme
                    {
                        // The new scheme refers to a security scheme by the given name, so the
                        // document's components need a scheme with that Id for the reference to
                        // resolve.
                        Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = schemeName },
                        Scheme = schemeName,
                        Name = schemeName,
                        In = ParameterLocation.Header
                    }] = new List<string>(scopes)
                };
                operation.Security.Add(newSecurity);
            }
        }
        else
        {
            IList<string> securityScopes;
            if (string.IsNullOrWhiteSpace(schemeName))
            {
                // Scopes go to the first scheme of the requirement found above.
                securityScopes = security.First().Value;
            }
            else
            {
                // First cannot fail here, because the requirement was chosen for containing a
                // scheme with this Name.
                securityScopes = security.First(x => x.Key.Name == schemeName).Value;
            }

            // Scopes are merged into the existing list in place, skipping duplicates; e.g. an
            // existing [read] plus [read, write] gives [read, write].
            foreach (var item in scopes)
            {
                if (!securityScopes.Contains(item))
                {
                    securityScopes.Add(item);
                }
            }
        }
    }

}
