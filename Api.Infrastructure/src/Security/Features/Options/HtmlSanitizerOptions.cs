using System.Collections.Generic;
using AngleSharp.Css.Dom;

namespace Api.Infrastructure.Security.Features.Options;

/// <summary>
/// A null list keeps the sanitizer's default set for that kind.
/// </summary>
public class HtmlSanitizerOptions
{
    public List<string>? AllowedTags { get; set; }

    public List<string>? AllowedSchemes { get; set; }

    public List<string>? AllowedAttributes { get; set; }

    public List<string>? UriAttributes { get; set; }

    public List<string>? AllowedCssProperties { get; set; }

    public List<CssRuleType>? AllowedAtRules { get; set; }

    public List<string>? AllowedCssClasses { get; set; }
}
