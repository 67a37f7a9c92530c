/*
 * IsInternal strips trailing zeros from characters 4–7 and compares them with
 * BankOptions:BankCode, so "0570" matches "057". CoalesceIban uppercases and prefixes "IR" only to
 * a 24-character value lacking it.
 */
using Microsoft.Extensions.Configuration;

namespace Api.Infrastructure.Extensions;

public static class IbanExtensions
{
    public static bool IsInternal(this string value, IConfiguration configuration)
    {
        return value.Substring(4, 4).TrimEnd('0') == configuration["BankOptions:BankCode"];
    }

    public static string CoalesceIban(this string iban)
    {
        iban = iban.ToUpper();

        if(iban.Length == 24 && !iban.StartsWith("IR"))
        {
            iban= "IR" + iban;
        }

        return iban;
    }
}
