/*
 * Payload of the deposit lookup: the list of matching deposits and a record count, as the server
 * sends them.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;

public class Result
{
    [JsonPropertyName("depositBeans")]
    [JsonProperty("depositBeans")]
    public List<DepositBean> DepositBeans { get; set; }
    [JsonPropertyName("totalRecord")]
    [JsonProperty("totalRecord")]
    public int TotalRecord { get; set; }
}
