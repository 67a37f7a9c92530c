/*
 * Gets an OAuth client-credentials access token from the auth server. The token endpoint comes
 * from the cached discovery document, and the request carries the current user's id in an
 * X-User-Id header. Any discovery or token error is logged and raised as HttpRequestException, so
 * callers get either a token string or an exception.
 */
using System.Security.Claims;
using IdentityModel.Client;
using Microsoft.AspNetCore.Http;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo;

public class AuthServerConnect
{
    private readonly HttpClient _httpClient;
    private readonly IDiscoveryCache _discoveryCache;
    private readonly Serilog.ILogger _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly Microsoft.Extensions.Configuration.IConfiguration _config;

    public AuthServerConnect(HttpClient httpClient, Microsoft.Extensions.Configuration.IConfiguration config, IDiscoveryCache discoveryCache,
        Serilog.ILogger logger, IHttpContextAccessor httpContextAccessor)
    {
        _httpClient = httpClient;
        _config = config;
        _discoveryCache = discoveryCache;
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task<string> RequestClientCredentialsTokenAsync(string clientId, string clientSecret)
    {
        var disco = await _discoveryCache.GetAsync();
        // Discovery must succeed before a token request can be built, because it supplies the
        // token endpoint address.
        if (disco.IsError)
        {
            _logger.Error($"ErrorType: {disco.ErrorType} Error: {disco.Error}");
            throw new HttpRequestException("Something went wrong while connecting to the AuthServer Token Endpoint.");
        }

        var request = new ClientCredentialsTokenRequest
        {
            Address = disco.TokenEndpoint,
            ClientId = clientId,
            ClientSecret = clientSecret,
            Scope = ""
        };

        // The header value is null when there is no HTTP context, no user, or no NameIdentifier
        // claim.
        request.Headers.Add("X-User-Id", _httpContextAccessor.HttpContext?.User?.FindFirstValue(ClaimTypes.NameIdentifier));

        var tokenResponse = await _httpClient.RequestClientCredentialsTokenAsync(request);
        if (!tokenResponse.IsError) 
            return tokenResponse.AccessToken;
        
        _logger.Error($"ErrorType: {tokenResponse.ErrorType} Error: {tokenResponse.Error}");
        throw new HttpRequestException("Something went wrong while requesting Token to the AuthServer.");
    }

}
