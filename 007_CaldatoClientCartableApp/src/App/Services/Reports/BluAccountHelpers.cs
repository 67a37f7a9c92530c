namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    public static class BluAccountHelpers
    {
        /// <summary>
        /// True when the IBAN's account part (after "IR" and the check digits) starts with one of
        /// the prefixes in "BankOptions:BluAccountPrefixes"; with none configured, no IBAN is a Blu one.
        /// </summary>
        public static bool IsBluIban(string iban)
        {
            var prefixes = Startup.StaticConfig.GetSection("BankOptions:BluAccountPrefixes").Get<string[]>() ?? Array.Empty<string>();
            return iban?.Length > 4 && prefixes.Any(x => iban.Substring(4).StartsWith(x));
        }
    }
}
