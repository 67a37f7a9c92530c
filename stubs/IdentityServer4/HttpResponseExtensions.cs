// Stand-in for the IdentityServer4 server package's response helper (that package does not run on this runtime).
using Microsoft.AspNetCore.Http;

namespace IdentityServer4.Extensions;

public static class HttpResponseExtensions
{
    public static Task WriteHtmlAsync(this HttpResponse response, string html)
    {
        response.ContentType = "text/html; charset=UTF-8";
        return response.WriteAsync(html);
    }
}
