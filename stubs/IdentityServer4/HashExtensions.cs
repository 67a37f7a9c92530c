// Stand-in for IdentityServer4's secret hashing helper (not in the served IdentityServer4.Storage 3.0.0).
using System.Security.Cryptography;
using System.Text;

namespace IdentityServer4.Models;

public static class HashExtensions
{
    /// <summary>
    /// Base64 of the SHA-256 of the UTF-8 text; empty for null or empty text.
    /// </summary>
    public static string Sha256(this string input)
    {
        return string.IsNullOrEmpty(input) ? string.Empty : Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
    }
}
