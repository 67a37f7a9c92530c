/*
 * Builds 26-character base32 ids from 16 bytes: 8 bytes of big-endian UTC ticks, then 8 random
 * bytes from the platform cryptographic generator.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Api.Infrastructure.Helpers;

public static class UniqueIdGenerator
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// 26 base32 characters: the UTC ticks first, then 64 random bits.
    /// </summary>
    public static string GenerateBase32()
    {
        var bytes = new byte[16];
        BinaryPrimitives.WriteInt64BigEndian(bytes, DateTime.UtcNow.Ticks);
        RandomNumberGenerator.Fill(bytes.AsSpan(8));

        var result = new StringBuilder(26);
        int buffer = 0, bits = 0;
        foreach (var b in bytes)
        {
            // At most 4 bits are left over after each inner loop, so only the low 12 bits of
            // buffer matter. Higher bits that remain or overflow are removed by the & 31 mask.
            buffer = (buffer << 8) | b;
            bits += 8;
            while (bits >= 5)
            {
                result.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }

        // 128 bits give 25 full characters and leave 3 bits. Shifting those 3 bits left by 2 pads
        // them with zeros, which makes the 26th character.
        return result.Append(Alphabet[(buffer << (5 - bits)) & 31]).ToString();
    }
}
