// Stand-in for the deposit (account information) API: one deposit per IBAN, its figures derived from the IBAN's digits.
using System.Text.RegularExpressions;

namespace OutsideServices;

public static class DepositApi
{
    public static void MapDepositApi(this WebApplication app)
    {
        app.MapGet("/api/v1/DepositApi/deposit/{iban}", (string iban) =>
        {
            iban = iban.Trim().ToUpperInvariant();
            if (!Regex.IsMatch(iban, "^IR[0-9]{24}$"))
                return Results.Problem($"{iban} is not an Iranian IBAN", statusCode: 400);

            // IR, two check digits, the bank's three digits, then the account: its last 13 digits make the deposit number.
            var account = long.Parse(iban[^13..]);
            var balance = account % 10_000_000 * 1000m;
            var blocked = account % 1000 * 1000m;
            var deposit = new
            {
                ibanNumber = iban,
                depositNumber = account.ToString(),
                depositTitle = $"حساب شماره {account}",
                branchCode = iban[7..11],
                currency = "IRR",
                depositStatus = "OPEN",
                balance,
                blockedAmount = blocked,
                availableBalance = balance - blocked,
                inaugurationDate = new DateTime(2000, 1, 1).AddDays(account % 7000)
            };
            return Results.Json(new { statusCode = 200, result = new { depositBeans = new[] { deposit }, totalRecord = 1 } });
        });
    }
}
