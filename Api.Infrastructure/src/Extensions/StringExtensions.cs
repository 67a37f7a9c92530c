using System;
using System.Globalization;

namespace Api.Infrastructure.Extensions;

/// <summary>
/// Conversions of configuration and claim text. The OrDefault forms give the default on null or
/// unreadable text; the others follow Convert, so null gives zero and bad text throws.
/// </summary>
public static class StringExtensions
{
    public static bool ToBooleanOrDefault(this string value, bool def = false)
    {
        return bool.TryParse(value, out var result) ? result : def;
    }

    public static int ToInt32OrDefault(this string value, int def = 0)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : def;
    }

    public static float ToFloatOrDefault(this string value, float def = 0)
    {
        return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : def;
    }

    public static DateTime ToDateTimeOrDefault(this string value, DateTime def = default)
    {
        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result) ? result : def;
    }

    public static short ToInt16(this string value)
    {
        return Convert.ToInt16(value, CultureInfo.InvariantCulture);
    }

    public static long ToInt64(this string value)
    {
        return Convert.ToInt64(value, CultureInfo.InvariantCulture);
    }

    public static decimal ToDecimal(this string value)
    {
        return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }

    public static string SafeTrim(this string value)
    {
        return value?.Trim();
    }

    public static bool IsEqualCaseInsensitive(this string value, string other)
    {
        return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Removes every occurrence of the text.
    /// </summary>
    public static string Remove(this string value, string text)
    {
        return value?.Replace(text, string.Empty);
    }
}
