using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching.Memory;

namespace Api.Infrastructure.Security.Auth.Providers
{
  /// <summary>
  /// Keeps state server-side in memory and sends only a 32-character key, so the state only works
  /// on the instance that created it and is lost on restart.
  /// </summary>
  public class CacheStateDataFormat : ISecureDataFormat<AuthenticationProperties>
  {
    private readonly IMemoryCache _cache;
    private readonly string _cachePrefix = "OAuthState:";
    private readonly TimeSpan _expiration = TimeSpan.FromMinutes(10); // Expire after 10 minutes

    public CacheStateDataFormat(IMemoryCache cache)
    {
      _cache = cache;
    }

    public string Protect(AuthenticationProperties data)
    {
      // Generates a unique key
      var key = Guid.NewGuid().ToString("N");

      // Serialize the authentication properties
      var serializedData = JsonSerializer.Serialize(data.Items);

      // Store it in the cache
      _cache.Set(_cachePrefix + key, serializedData, _expiration);

      // Return the short key
      return key;
    }

    public string Protect(AuthenticationProperties data, string purpose)
    {
      // We ignore purpose for simplicity, as the cache store is limited
      return Protect(data);
    }

    public AuthenticationProperties Unprotect(string protectedText)
    {
      if (string.IsNullOrEmpty(protectedText))
        return null;

      // Retrieve from the cache
      if (_cache.TryGetValue(_cachePrefix + protectedText, out string serializedData))
      {
        // Deserialize the authentication properties
        var authProperties = new AuthenticationProperties(JsonSerializer.Deserialize<IDictionary<string, string>>(serializedData));

        // Remove it from the cache after retrieval
        _cache.Remove(_cachePrefix + protectedText);

        return authProperties;
      }

      return null;
    }

    public AuthenticationProperties Unprotect(string protectedText, string purpose)
    {
      // We ignore purpose for simplicity
      return Unprotect(protectedText);
    }
  }
}
