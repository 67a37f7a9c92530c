/*
 * Reads paging metadata that a server returns as JSON in a response header.
 */
using System.Text.Json;

namespace Api.Infrastructure.HttpClient;

public static class HttpClientTypedResponseExtensions
{
    /// <summary>
    /// Returns null when the header is missing or its first value is blank. Only the first value is
    /// parsed.
    /// </summary>
    public static ResultPaginationInfo? GetResponsePaginationInfo<T>(this HttpClientTypedResponse<T> httpClientTypedResponse, string paginationHeaderName = "X-Pagination")
    {
        if (!httpClientTypedResponse.ResponseHeaders.TryGetValues(paginationHeaderName, out var values))
        {
            return null;
        }

        var pagination = values.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(pagination))
        {
            return null;
        }
        
        // Deserialization uses default options, which are case-sensitive, so the JSON property
        // names must match PageNumber, PageSize and TotalRecords exactly.
        return JsonSerializer.Deserialize<ResultPaginationInfo>(pagination!);
    }
}
