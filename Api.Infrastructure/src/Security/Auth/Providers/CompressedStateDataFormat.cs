/*
 * Turns authentication properties into a string and back. Protect serializes the Items dictionary
 * to JSON, gzips the UTF-8 bytes, encrypts them with a data protector and Base64-encodes the
 * result; Unprotect runs those steps in reverse. The protector's purpose is fixed when the
 * instance is built, so the purpose arguments passed to the overloads are not used.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.DataProtection;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace Api.Infrastructure.Security.Auth.Providers
{
  public class CompressedStateDataFormat : ISecureDataFormat<AuthenticationProperties>
  {
    private readonly IDataProtector _protector;

    public CompressedStateDataFormat(IDataProtectionProvider dataProtectionProvider, string purpose)
    {
      _protector = dataProtectionProvider.CreateProtector(purpose);
    }

    public string Protect(AuthenticationProperties data) => Protect(data, null);

    public string Protect(AuthenticationProperties data, string purpose)
    {
      // Only Items are carried; the Parameters bag of AuthenticationProperties is not serialized.
      var json = JsonSerializer.Serialize(data.Items);
      var compressed = Compress(Encoding.UTF8.GetBytes(json));
      return Convert.ToBase64String(_protector.Protect(compressed));
    }

    public AuthenticationProperties Unprotect(string protectedText) => Unprotect(protectedText, null);

    public AuthenticationProperties Unprotect(string protectedText, string purpose)
    {
      // Any failure here is caught and reported as null rather than thrown: malformed Base64, a
      // payload the protector rejects, bad gzip data or JSON that is not a string map.
      try
      {
        var protectedData = Convert.FromBase64String(protectedText);
        var decompressed = Decompress(_protector.Unprotect(protectedData));
        var json = Encoding.UTF8.GetString(decompressed);
        var items = JsonSerializer.Deserialize<IDictionary<string, string>>(json);
        var properties = new AuthenticationProperties();
        foreach (var item in items)
        {
          properties.Items[item.Key] = item.Value;
        }

        return properties;
      }
      catch
      {
        return null;
      }
    }

    private static byte[] Compress(byte[] input)
    {
      using var memoryStream = new MemoryStream();
      // The gzip stream is disposed in its own block before ToArray, so its remaining data and
      // footer reach the memory stream.
      using (var gzipStream = new GZipStream(memoryStream, CompressionLevel.Optimal))
      {
        gzipStream.Write(input, 0, input.Length);
      }

      return memoryStream.ToArray();
    }

    private static byte[] Decompress(byte[] input)
    {
      using var memoryStream = new MemoryStream(input);
      using var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress);
      using var output = new MemoryStream();
      gzipStream.CopyTo(output);
      return output.ToArray();
    }
  }
}
