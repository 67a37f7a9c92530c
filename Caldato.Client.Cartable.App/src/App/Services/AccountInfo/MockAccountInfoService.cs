/*
 * Returns a deposit built from the IBAN alone, with no HTTP call.
 */
using Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo;

public class MockAccountInfoService : IAccountInfoService
{
    public Task<DepositBean> GetAccountInfoByIban(string ibanNumber)
    {
        var deposit = new DepositBean()
        {
            DepositTitle = "حساب شماره "  + ibanNumber.Substring(Math.Max(0, ibanNumber.Length - 13)),
            DepositNumber = ibanNumber.Substring(Math.Max(0, ibanNumber.Length - 13))
        };

        return Task.FromResult(deposit);
    }
}
