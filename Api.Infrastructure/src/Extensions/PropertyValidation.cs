/*
 * Validation predicates for bank accounts and IBANs, deposit numbers, restricted character sets,
 * dates and the credit/debit direction. IsValidBankAccount combines HasValidBankCode with
 * IsValidIban, which normalises the value and then runs the mod-97 check used for IBANs. Most of
 * the other checks are single regular expressions.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Api.Infrastructure.Extensions;

public static class PropertyValidation
{
    /// <summary>
    /// Only the default DateTime value is rejected; every other date passes.
    /// </summary>
    public static bool IsValidDateTime(DateTime date)
    {
        return date != default(DateTime);
    }

    public static bool MatchBankCode(string? bankAccount, string? code)
    {
        // A null value, or one shorter than seven characters, returns false. Characters 4–6 follow
        // the country code and the two check digits.
        return bankAccount?.Length >= 7 && bankAccount.Substring(0,2).ToUpper() == "IR" && bankAccount.Substring(4, 3) == code;
    }

    public static bool IsValidBankAccount(string? bankAccount)
    {
        return HasValidBankCode(bankAccount) && IsValidIban(bankAccount);
    }

    private static bool HasValidBankCode(string? bankAccount)
    {
        return true;
    }

    public static bool IsValidDepositNumber(string? accountNumber)
    {
        // Four hyphen-separated digit groups of 3–5, 2–5, 4–8 and 1–4 digits, such as
        // "123-45-6789-1".
        return Regex.IsMatch(accountNumber, @"^\d{3,5}-\d{2,5}-\d{4,8}-\d{1,4}$");
    }

    public static bool IsSafeMultiCultureString(string? value)
    {
        // Allows Latin letters, digits, the Arabic Unicode block U+0600–U+06FF, whitespace and the
        // characters | _ . -; the + requires at least one character.
        return Regex.IsMatch(value, @"^[a-zA-Z0-9\u0600-\u06FF\s|_.-]+$");
    }

    public static bool IsSafeEnglishString(string? value)
    {
        // The * quantifier lets an empty string pass, unlike IsSafeMultiCultureString.
        return Regex.IsMatch(value, @"^[A-Za-z0-9|_\.\-]*$");
    }

    public static bool IsValidIban(string? bankAccount)
    {
        if (string.IsNullOrEmpty(bankAccount))
        {
            return false;
        }

        bankAccount = bankAccount.Trim();

        // After trimming, only an optional case-insensitive "IR" followed by exactly 24 digits is
        // accepted.
        if (!Regex.IsMatch(bankAccount, "^(?i)(IR)?[0-9]{24}$"))
        {
            return false;
        }

        bankAccount = bankAccount.ToUpper();

        if (!bankAccount.StartsWith("IR"))
            bankAccount = "IR" + bankAccount;

        // Moves the country code and the check digits to the end, as the mod-97 check requires.
        var iban = $"{bankAccount.Substring(4, bankAccount.Length - 4)}{bankAccount.Substring(0, 4)}";

        var builder = new StringBuilder();

        foreach (char c in iban)
        {
            int v;

            if (char.IsLetter(c))
            {
                v = c - 'A' + 10;
            }
            else
            {
                v = int.Parse(c.ToString());
            }

            builder.Append(v);
        }

        var digits = builder.ToString();

        // Reducing one digit at a time keeps remainder below 970, so the long digit string never
        // overflows an int. For the digits 1, 8, 2, 7, remainder goes 1, 18, 85, 81.
        var remainder = int.Parse(digits.Substring(0, 1));

        for (var j = 1; j < digits.Length; j++)
        {
            var digit = int.Parse(digits.Substring(j, 1));
            remainder *= 10;
            remainder += digit;
            remainder %= 97;
        }

        // A valid IBAN leaves a remainder of exactly 1.
        return remainder == 1;
    }

    public static bool IsValidIsoDateTime(this DateTime date)
    {
        return DateTime.TryParseExact(
            date.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
            "yyyy-MM-ddTHH:mm:ss.fff",
            CultureInfo.InvariantCulture, DateTimeStyles.None,
            out DateTime _);
    }

    public static bool IsValidCrdb(this string value)
    {
        return value.IsEqualCaseInsensitive("credit") || value.IsEqualCaseInsensitive("debit");
    }

    private static string[] _banks =
    {
        "055",
        "054",
        "057",
        "021",
        "018",
        "051",
        "020",
        "013",
        "056",
        "015",
        "058",
        "019",
        "011",
        "053",
        "016",
        "010",
        "014",
        "012",
        "017",
        "075",
        "051",
        "064",
        "052",
        "070",
        "062",
        "069",
        "063",
        "022",
        "065",
        "078",
        "066",
        "059",
        "061",
        "011",
        "060",
        "092",
        "095",
        "080"
    };
}
