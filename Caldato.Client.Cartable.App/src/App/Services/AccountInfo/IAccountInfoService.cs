/*
 * Fetches deposit account details for an IBAN, returning them asynchronously as a DepositBean.
 */
using System.Threading.Tasks;
using Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;


namespace Caldato.Client.Cartable.App.App.Services.AccountInfo
{
    public interface IAccountInfoService
    {
        Task<DepositBean> GetAccountInfoByIban(string ibanNumber);
    }
}
