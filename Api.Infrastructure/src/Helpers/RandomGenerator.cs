/*
 * Produces uniformly distributed integers in a half-open range from a cryptographic random source,
 * drawing four bytes per attempt and discarding draws that would bias the result.
 */
using System.Security.Cryptography;

namespace Api.Infrastructure.Helpers;

public class RandomGenerator
{
    private readonly RNGCryptoServiceProvider _csp;

    public RandomGenerator()
    {
        _csp = new RNGCryptoServiceProvider();
    }

    public int Next(int minValue, int maxExclusiveValue)
    {
        if (minValue >= maxExclusiveValue)
        {
            throw new ArgumentOutOfRangeException("minValue must be lower than maxExclusiveValue");
        }

        // The range is computed in long, so a range from int.MinValue to int.MaxValue does not
        // overflow.
        long diff = (long)maxExclusiveValue - minValue;
        // This is the largest multiple of diff that does not exceed uint.MaxValue. For the range 0
        // to 10 it is 4294967290, so the six highest draws are redrawn and every remainder stays
        // equally likely.
        long upperBound = uint.MaxValue / diff * diff;

        uint ui;
        do
        {
            ui = GetRandomUInt();
        } while (ui >= upperBound);
        return (int)(minValue + (ui % diff));
    }

    private uint GetRandomUInt()
    {
        return BitConverter.ToUInt32(GenerateRandomBytes(4), 0);
    }

    private byte[] GenerateRandomBytes(int bytesNumber)
    {
        byte[] buffer = new byte[bytesNumber];
        _csp.GetBytes(buffer);
        return buffer;
    }
}
