/*
 * Gives Unix epoch milliseconds for now or for a DateTime; a DateTime that is not UTC is read as
 * local time.
 */
namespace Caldato.Client.Cartable.App.Infrastructure.Helpers;

public static class Utils
{
    public static long Moment => new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
    public static long Epoch(this DateTime dt) => new DateTimeOffset(dt).ToUnixTimeMilliseconds();
}
