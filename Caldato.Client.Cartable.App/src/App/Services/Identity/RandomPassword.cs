using System.Security.Cryptography;

namespace Caldato.Client.Cartable.App.App.Services.Identity;

public static class RandomPassword
{
    // One class each of the kinds ASP.NET Identity's default password options require.
    private static readonly string[] CharacterClasses = { "abcdefghijkmnopqrstuvwxyz", "ABCDEFGHJKLMNPQRSTUVWXYZ", "23456789", "!@#$%*?-_" };

    /// <summary>
    /// A password of the given length (at least four) with a character of every class, the rest
    /// drawn from all of them, in random order.
    /// </summary>
    public static string Generate(int length)
    {
        var chars = CharacterClasses.Select(x => RandomNumberGenerator.GetItems<char>(x, 1)[0])
            .Concat(RandomNumberGenerator.GetItems<char>(string.Concat(CharacterClasses), length - CharacterClasses.Length))
            .ToArray();
        RandomNumberGenerator.Shuffle<char>(chars);
        return new string(chars);
    }
}
