// Stand-in for the Persian.Plus library (not served here): a date and time read in the Persian (Solar Hijri) calendar.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Persian.Plus.DateTime;

public class PersianDateTime
{
    private static readonly PersianCalendar Calendar = new();
    private readonly System.DateTime _dateTime;

    public PersianDateTime(System.DateTime dateTime)
    {
        _dateTime = dateTime;
    }

    /// <summary>Custom format: runs of y, M, d, H, m, s become the Persian year, month, day and the time, zero-padded to the run's length.</summary>
    public string ToString(string format, IFormatProvider formatProvider) =>
        Regex.Replace(format, "y+|M+|d+|H+|m+|s+", t => (t.Value[0] switch
        {
            'y' => Calendar.GetYear(_dateTime),
            'M' => Calendar.GetMonth(_dateTime),
            'd' => Calendar.GetDayOfMonth(_dateTime),
            'H' => _dateTime.Hour,
            'm' => _dateTime.Minute,
            _ => _dateTime.Second
        }).ToString(new string('0', t.Length), formatProvider ?? CultureInfo.InvariantCulture));
}
