// Stand-in for the Persian.Plus library (not served here): Iranian IBAN, national code, mobile number and Persian text checks.
using System.Text.RegularExpressions;

namespace Persian.Extensions
{
    public static class PersianTextExtensions
    {
        private const string PersianLetters = "\u0621-\u063A\u0641-\u064A\u067E\u0686\u0698\u06A9\u06AF\u06CC";
        private static readonly Regex Letters = new($"^[{PersianLetters}\u200C ]+$");
        private static readonly Regex Phrase = new($"^[{PersianLetters}a-zA-Z0-9\u06F0-\u06F9\u0660-\u0669\u200C\\s.,\u060C\u061B:;!?\u061F()\\-_/]*$");

        /// <summary>Persian letters, spaces and zero-width non-joiners only.</summary>
        public static bool IsPersianLetters(this string value) => value != null && Letters.IsMatch(value);

        /// <summary>Persian or English letters, digits of either script, spaces and common punctuation.</summary>
        public static bool IsPersianOrEnglishPhrase(this string value) => value != null && Phrase.IsMatch(value);

        /// <summary>Ten digits, not all alike, whose last digit is the weighted mod-11 check digit of the first nine.</summary>
        public static bool IsValidIranianNationalCode(this string code)
        {
            if (code == null || code.Length != 10 || !code.All(char.IsAsciiDigit) || code.Distinct().Count() == 1)
            {
                return false;
            }

            var sum = 0;
            for (var i = 0; i < 9; i++)
            {
                sum += (code[i] - '0') * (10 - i);
            }
            var remainder = sum % 11;
            return code[9] - '0' == (remainder < 2 ? remainder : 11 - remainder);
        }
    }
}

namespace Persian.Plus.Extensions
{
    public static class IranianIbanExtensions
    {
        /// <summary>"IR" (optional) and 24 digits passing the ISO 13616 mod-97 check.</summary>
        public static bool IsValidIranianIbanNumber(this string iban)
        {
            var digits = iban?.StartsWith("IR", StringComparison.Ordinal) == true ? iban[2..] : iban;
            if (digits == null || digits.Length != 24 || !digits.All(char.IsAsciiDigit))
            {
                return false;
            }

            var remainder = 0;
            foreach (var c in digits[2..] + "1827" + digits[..2])
            {
                remainder = (remainder * 10 + c - '0') % 97;
            }
            return remainder == 1;
        }
    }

    public static class IranianMobileNumberExtensions
    {
        private static readonly Regex Mobile = new(@"^(?:0098|98|0)?(9[0-9]{9})$");

        /// <summary>Brings +98 / 0098 / 98 / 9… forms, in any digit script, to 09xxxxxxxxx; other input comes back as given.</summary>
        public static string CoerceIranianMobileNumber(this string number)
        {
            if (number == null)
            {
                return null;
            }

            var digits = new string(number.Where(char.IsDigit).Select(c => (char)('0' + (int)char.GetNumericValue(c))).ToArray());
            var match = Mobile.Match(digits);
            return match.Success ? "0" + match.Groups[1].Value : number;
        }
    }
}
