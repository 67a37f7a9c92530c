/*
 * Bundles a typed result with the status code, success flag and response headers, as filled by the
 * Detailed request helpers.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Api.Infrastructure.HttpClient;

public class HttpClientTypedResponse<T>
{
    public T? Result { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public bool IsSucceed { get; set; }
    public HttpResponseHeaders ResponseHeaders { get; set; }
}
