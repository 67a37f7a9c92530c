using Api.Infrastructure.Extensions;

namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    public static class BluAccountHelpers
    {
        /// <summary>
        /// True when the IBAN is of this bank: its bank code (after "IR" and the check digits) is
        /// "BankOptions:BankCode".
        /// </summary>
        public static bool IsBluIban(string iban)
        {
            return PropertyValidation.MatchBankCode(iban, Startup.StaticConfig["BankOptions:BankCode"]);
        }
    }
}
