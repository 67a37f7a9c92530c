/*
 * Top-level JSON envelope of the deposit lookup; the attributes map the same names for both
 * System.Text.Json and Newtonsoft.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;

public class AccountInfoResult
{
    [JsonPropertyName("statusCode")]
    [JsonProperty("statusCode")]
    public int StatusCode { get; set; }
    [JsonPropertyName("result")]
    [JsonProperty("result")]
    public Result Result { get; set; }
}
