// Stand-in for the SequentialGuid library (not served here): time-ordered GUIDs.
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace SequentialGuid;

public sealed class SequentialGuidGenerator
{
    private long _lastTicks;

    public static SequentialGuidGenerator Instance { get; } = new();

    /// <summary>UTC ticks (strictly increasing in this process) then 8 random bytes, so both the value and its string sort by creation time.</summary>
    public Guid NewGuid()
    {
        long last, ticks;
        do
        {
            last = Interlocked.Read(ref _lastTicks);
            ticks = Math.Max(DateTime.UtcNow.Ticks, last + 1);
        }
        while (Interlocked.CompareExchange(ref _lastTicks, ticks, last) != last);

        Span<byte> bytes = stackalloc byte[16];
        BinaryPrimitives.WriteInt64BigEndian(bytes, ticks);
        RandomNumberGenerator.Fill(bytes[8..]);
        return new Guid(bytes, bigEndian: true);
    }
}
