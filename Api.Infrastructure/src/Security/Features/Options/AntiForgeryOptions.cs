/*
 * Holds the anti-forgery switch and the request header name that carries the token.
 */
namespace Api.Infrastructure.Security.Features.Options;

public class AntiForgeryOptions
{
    public bool IsEnabled { get; set; }

    public string HeaderName { get; set; } = "X-AntiForgery-Token";
}
