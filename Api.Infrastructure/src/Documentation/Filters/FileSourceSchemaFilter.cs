/*
 * Overlays hand-written documentation from a _Schemas.json file onto generated schemas, keyed by
 * each type's schema id. The file is read once into a static cache shared by all instances. For
 * each object schema, the matching entry may set title, description, example, default, pattern and
 * enum, and per property it may remove the property or set the same fields. Description values are
 * first treated as a path under ContentPath and are used as literal text only when no such file
 * exists.
 */
using Api.Infrastructure.Documentation.Extensions;
using Api.Infrastructure.Documentation.Model;
using Api.Infrastructure.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.IO;
using System.Linq;

namespace Api.Infrastructure.Documentation.Filters;

public class FileSourceSchemaFilter : ISchemaFilter
{
    private readonly ApiDocumentationOptions _options;

    /// <summary>
    /// Static cache shared by every instance; it is filled using the ContentPath of the first
    /// instance that asks and is never reloaded, so edits to _Schemas.json are not picked up while
    /// the process runs.
    /// </summary>
    private static Schemas _schemas;
    private static object lockObject = new object();

    public FileSourceSchemaFilter(IOptions<ApiDocumentationOptions> options)
    {
        _options = options.Value;
    }

    public void Apply(OpenApiSchema schema, SchemaFilterContext context)
    {
        
        // Schemas without Properties, such as primitives, are left as generated.
        if (schema?.Properties == null)
        {
            return;
        }

        Schemas schemas = GetSchemas();

        if (context.Type != null)
        {
            // تلاش می کنیم اسکیمای شیء را از روی تایپ کانتکس پیدا کنیم و در صورت وجود اسکیمای مورد نظر را برمی گردانیم
            context.SchemaRepository.TryLookupByType(context.Type, out OpenApiSchema contextSchema);

            // اگر اسکیمای موردنظر نال نباشد
            if (contextSchema != null)
            {
                // The repository lookup yields a reference schema, and its Id is the key into
                // _Schemas.json; types without an entry keep their generated schema.
                string schemaId = contextSchema.Reference.Id;

                if (!schemas.ContainsKey(schemaId))
                {
                    return;
                }

                SchemaDocument document = schemas[schemaId];

                if (!string.IsNullOrWhiteSpace(document.Title))
                {
                    schema.Title = document.Title;
                }

                if (!string.IsNullOrWhiteSpace(document.Description))
                {
                    
                    string descriptionPath = Path.Combine(_options.ContentPath, document.Description);
                    // E.g. a Description of order.md reads ContentPath/order.md if that file
                    // exists; otherwise the text order.md itself becomes the description.
                    schema.Description = File.Exists(descriptionPath) ? File.ReadAllText(descriptionPath) : document.Description;
                }

                // Example and Default are assigned whether or not the entry sets them.
                schema.Example = document.Example.ToOpenApiAny(schema);
                schema.Default = document.Default.ToOpenApiAny(schema);

                if (!string.IsNullOrWhiteSpace(document.Pattern))
                {
                    schema.Pattern = document.Pattern;
                }

                if (document.Enum != null)
                {
                    // Enum values are emitted as strings and replace any generated enum list.
                    schema.Enum = document.Enum.Select(x => (IOpenApiAny)new OpenApiString(x)).ToList();
                }

                foreach (var property in schema.Properties)
                {
                    if (document.Properties.ContainsKey(property.Key))
                    {
                        // An Exclude of true removes the property from the document; a null entry
                        // counts as not excluded.
                        if (document.Properties[property.Key]?.Exclude ?? false)
                        {
                            schema.Properties.Remove(property.Key);
                            continue;
                        }

                        // The property's fields are overlaid only when HasValue reports the entry
                        // as set.
                        if (document.Properties[property.Key]?.HasValue() ?? false)
                        {
                            if (!string.IsNullOrWhiteSpace(document.Properties[property.Key].Title))
                            {
                                property.Value.Title = document.Properties[property.Key].Title;
                            }

                            if (!string.IsNullOrWhiteSpace(document.Properties[property.Key].Description))
                            {
                                
                                string descriptionPath = Path.Combine(_options.ContentPath, document.Properties[property.Key].Description);
                                property.Value.Description = File.Exists(descriptionPath) ? File.ReadAllText(descriptionPath) : document.Properties[property.Key].Description;
                            }

                            property.Value.Example = document.Properties[property.Key].Example.ToOpenApiAny();
                            property.Value.Default = document.Properties[property.Key].Default.ToOpenApiAny(property.Value);

                            if (!string.IsNullOrWhiteSpace(document.Properties[property.Key].Pattern))
                            {
                                property.Value.Pattern = document.Properties[property.Key].Pattern;
                            }

                            if (document.Properties[property.Key].Enum != null)
                            {
                                property.Value.Enum = document.Properties[property.Key].Enum.Select(x => (IOpenApiAny)new OpenApiString(x)).ToList();
                            }
                        }
                    }
                }
            }
        }
    }


    private Schemas GetSchemas()
    {
        if (_schemas != null)
        {
            return _schemas;
        }
        // Double-checked locking: the second null check inside the lock stops two threads that
        // both saw null from each reading the file.
        lock (lockObject)
        {
            if (_schemas != null)
            {
                return _schemas;
            }

            string filePath = Path.Combine(_options.ContentPath, "_Schemas.json");

            if (File.Exists(filePath))
            {
                // A file that deserializes to null falls back to an empty Schemas, so every lookup
                // simply misses.
                _schemas = JsonConvert.DeserializeObject<Schemas>(File.ReadAllText(filePath)) ?? new Schemas();
            }
            else
            {
                _schemas = new Schemas();
            }
        }

        return _schemas;
    }
}
