/*
 * Looks up a deposit by IBAN over HTTP using the named "account-info" client, and returns the
 * first deposit record in the response.
 */
using Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;
using System.Net.Http.Json;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo;

public class AccountInfoService : IAccountInfoService
{
    private readonly IHttpClientFactory _httpClientFactory;

    public AccountInfoService(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }
    public async Task<DepositBean> GetAccountInfoByIban(string ibanNumber)
    {
        using var httpClient =  _httpClientFactory.CreateClient("account-info");

        var depositInfo =
            await httpClient.GetFromJsonAsync<AccountInfoResult>($"/api/v1/DepositApi/deposit/{ibanNumber}");

        // Returns null when DepositBeans is empty; any matches after the first are dropped.
        return depositInfo.Result.DepositBeans.FirstOrDefault();
    }
}
