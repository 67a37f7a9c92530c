/*
 * Reads values for the current request from the user's claims, the saved authentication token and
 * the request URL. A private Get finds the first claim of a given type and returns its value, or
 * null when the context or the claim is absent. GetClientId and GetClaims build on Get. The claim
 * readers log any failure and rethrow it as a plain Exception whose message is
 * "TokenParseException".
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Api.Infrastructure.Extensions;

public static class HttpContextExtensions
{
    private static object? Get(this HttpContext context, string key)
    {
        var claim = context?.User.Claims?.FirstOrDefault(c => c.Type == key);
        return claim?.Value.ToString();
    }

    public static async Task<string> GetClientId(this HttpContext context, ILogger? logger = null)
    {
        try
        {
            // With no client_id claim, Get returns null, so ToString throws and the catch block
            // logs the error and rethrows.
            return context.Get("client_id").ToString();
        }
        catch (Exception e)
        {
            logger?.LogError("HttpContextExtensions.GetClientId threw an exception:" + e.Message);
            throw new Exception(nameof(TokenParseException));
        }
    }

    public static async Task<string?> AccessToken(this HttpContext context)
    {
        return context is not null ? await context.GetTokenAsync("access_token") : null;
    }

    public static async Task<Dictionary<string, object>?> GetClaims(this HttpContext context)
    {
        // The "Claims" claim must hold a JSON object, whose text is deserialized into a
        // string-keyed dictionary; null is returned when the context or that claim is missing.
        return context is not null && context.Get("Claims") is not null ?
                JsonConvert.DeserializeObject<Dictionary<string, object>>(context.Get("Claims").ToString()) : null;
    }

    public static async Task<object?> GetClaim(this HttpContext context, string claimKey, ILogger? logger = null)
    {
        try
        {
            return
                context?.User.Claims?
                    .FirstOrDefault(c => c.Type == claimKey && c.Type.Remove("client_") == claimKey)?
                        .Value.ToString();
        }
        catch (Exception e)
        {
            logger?.LogError("HttpContextExtensions.GetClaim threw an exception:" + e.Message);
            throw new Exception(nameof(TokenParseException));
        }
    }

    public static string ContextUrl(this HttpContext context)
    {
        var contextUrl = new Uri($"{context.Request.Scheme}://{context.Request.Host}{context.Request.Path.ToString()}");

        // Request.Host includes the port when one is set, and GetLeftPart(UriPartial.Path) keeps
        // only the scheme, authority and path.
        return contextUrl?.GetLeftPart(UriPartial.Path) ?? "";
    }
}
