/*
 * Typed JSON helpers for GET, POST and PUT on HttpClient. Each builds a request message, copies
 * the caller's headers onto it, sends it, and then either returns the deserialized body or wraps
 * it with status and headers. Passing unwrap reads the body as a string and hands it to
 * AutoWrapper's Unwrapper instead of plain JSON deserialization. The plain variants throw on a
 * non-success status by default. The Detailed variants default to not throwing and report the
 * status instead.
 */
using System.Net.Http.Json;
using AutoWrapper.Server;

namespace Api.Infrastructure.HttpClient;

public static class HttpClientExtensions
{
    /// <summary>
    /// Returns the body of a GET deserialized as TResponse. With throwOnUnsuccessfullResult left
    /// true, a non-2xx status raises HttpRequestException before any body is read.
    /// </summary>
    public static async Task<TResponse> GetTypedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = true)
    {
        // A null header map becomes empty, so the copy loop below always has something to iterate.
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        foreach (var header in headers)
        {
            // Headers go onto the request header collection, which rejects content headers such as
            // Content-Type. Adding a name already present also adds a second value rather than
            // replacing the first.
            message.Headers.Add(header.Key, header.Value);
        }

        var response = await httpClient.SendAsync(message);

        // When this is false, an error response still reaches deserialization. An error body that
        // is empty or not JSON then surfaces as a parsing exception instead of a status error.
        if (throwOnUnsuccessfullResult == true)
        {
            response.EnsureSuccessStatusCode();
        }

        // Unwrap takes the raw body text rather than a stream, so the whole body is buffered
        // before it is parsed.
        if (unwrap == true)
        {
            return Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
        }

        // A JSON null body yields the default of TResponse. An empty body throws instead.
        return await response.Content.ReadFromJsonAsync<TResponse>();
    }

    /// <summary>
    /// Sends request as a JSON body via POST. The status handling and unwrap behave the same as in
    /// GetTypedAsync.
    /// </summary>
    public static async Task<TResponse> PostTypedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, object request, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = true)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        var message = new HttpRequestMessage(HttpMethod.Post, uri);
        foreach (var header in headers)
        {
            message.Headers.Add(header.Key, header.Value);
        }

        // The request object is serialized into JsonContent, which sets an application/json
        // content type. The header loop above cannot set that content type.
        message.Content = JsonContent.Create(request);
        var response = await httpClient.SendAsync(message);

        if (throwOnUnsuccessfullResult == true)
        {
            response.EnsureSuccessStatusCode();
        }

        if (unwrap == true)
        {
            return Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
        }

        return await response.Content.ReadFromJsonAsync<TResponse>();
    }
    
    /// <summary>
    /// Sends request as a JSON body via PUT, and otherwise mirrors PostTypedAsync.
    /// </summary>
    public static async Task<TResponse> PutTypedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, object request, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = true)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        var message = new HttpRequestMessage(HttpMethod.Put, uri);
        foreach (var header in headers)
        {
            message.Headers.Add(header.Key, header.Value);
        }

        message.Content = JsonContent.Create(request);
        var response = await httpClient.SendAsync(message);

        if (throwOnUnsuccessfullResult == true)
        {
            response.EnsureSuccessStatusCode();
        }

        if (unwrap == true)
        {
            return Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
        }

        return await response.Content.ReadFromJsonAsync<TResponse>();
    }

    /// <summary>
    /// Performs a GET and returns the body together with the status code, success flag and response
    /// headers. It does not throw on error statuses unless asked to, so callers can branch on
    /// StatusCode.
    /// </summary>
    public static async Task<HttpClientTypedResponse<TResponse>> GetTypedDetailedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = false)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }
        
        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        foreach (var header in headers)
        {
            message.Headers.Add(header.Key, header.Value);
        }

        var response = await httpClient.SendAsync(message);
        // When enabled, a failing status throws here, and the caller never receives the wrapped
        // response.
        if (throwOnUnsuccessfullResult)
        {
            response.EnsureSuccessStatusCode();
        }

        // Result starts as the default of TResponse and stays there when the body of an error
        // response cannot be parsed.
        TResponse? resp = default;
        try
        {
            if (unwrap == true)
            {
                resp = Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                resp = await response.Content.ReadFromJsonAsync<TResponse>();
            }
        }
        catch (Exception) when (!response.IsSuccessStatusCode)
        {
            // An error answer whose body is empty or not JSON leaves Result empty; StatusCode and
            // IsSucceed still report it.
        }

        // StatusCode, IsSucceed and ResponseHeaders come from the response even when Result is
        // empty. Pagination helpers read those headers.
        return new HttpClientTypedResponse<TResponse>()
        {
            Result = resp,
            StatusCode = response.StatusCode,
            IsSucceed = response.IsSuccessStatusCode,
            ResponseHeaders = response.Headers
        };
    }

    /// <summary>
    /// POST counterpart of GetTypedDetailedAsync. A parse failure is swallowed only when the status
    /// is unsuccessful. On a 2xx response it still propagates.
    /// </summary>
    public static async Task<HttpClientTypedResponse<TResponse>> PostTypedDetailedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, object request, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = false)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        var message = new HttpRequestMessage(HttpMethod.Post, uri);
        foreach (var header in headers)
        {
            message.Headers.Add(header.Key, header.Value);
        }

        message.Content = JsonContent.Create(request);
        var response = await httpClient.SendAsync(message);
        if (throwOnUnsuccessfullResult == true)
        {
            response.EnsureSuccessStatusCode();
        }

        TResponse? resp = default;
        try
        {
            if (unwrap == true)
            {
                resp = Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                resp = await response.Content.ReadFromJsonAsync<TResponse>();
            }
        }
        catch (Exception) when (!response.IsSuccessStatusCode)
        {
            // An error answer whose body is empty or not JSON leaves Result empty; StatusCode and
            // IsSucceed still report it.
        }
        
        return new HttpClientTypedResponse<TResponse>()
        {
            Result = resp,
            StatusCode = response.StatusCode,
            IsSucceed = response.IsSuccessStatusCode,
            ResponseHeaders = response.Headers
        };
    }
    
    /// <summary>
    /// PUT counterpart of GetTypedDetailedAsync, with the same swallowing rule for bodies that
    /// cannot be parsed.
    /// </summary>
    public static async Task<HttpClientTypedResponse<TResponse>> PutTypedDetailedAsync<TResponse>(this System.Net.Http.HttpClient httpClient,
        string uri, object request, Dictionary<string, string>? headers = null, bool unwrap = false, bool throwOnUnsuccessfullResult = false)
    {
        if (headers == null)
        {
            headers = new Dictionary<string, string>();
        }

        var message = new HttpRequestMessage(HttpMethod.Put, uri);
        foreach (var header in headers)
        {
            message.Headers.Add(header.Key, header.Value);
        }

        message.Content = JsonContent.Create(request);
        var response = await httpClient.SendAsync(message);
        if (throwOnUnsuccessfullResult == true)
        {
            response.EnsureSuccessStatusCode();
        }

        TResponse? resp = default;
        try
        {
            if (unwrap == true)
            {
                resp = Unwrapper.Unwrap<TResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                resp = await response.Content.ReadFromJsonAsync<TResponse>();
            }
        }
        catch (Exception) when (!response.IsSuccessStatusCode)
        {
            // An error answer whose body is empty or not JSON leaves Result empty; StatusCode and
            // IsSucceed still report it.
        }
        
        return new HttpClientTypedResponse<TResponse>()
        {
            Result = resp,
            StatusCode = response.StatusCode,
            IsSucceed = response.IsSuccessStatusCode,
            ResponseHeaders = response.Headers
        };
    }
}
