/*
 * Holds the folder paths, relative by default, where documentation content files are looked up.
 */
namespace Api.Infrastructure.Documentation.Filters;

public class ApiDocumentationOptions
{
    public string ContentPath { get; set; } = "Documentation/Api";
    public string DefaultResponsesPath { get; set; } = "Documentation/DefaultResponses";
}
