/*
 * One deposit account record from the deposit lookup, read by GetFromJsonAsync through
 * System.Text.Json. Each property carries matching System.Text.Json and Newtonsoft names, so
 * either serializer maps the same camelCase JSON. AccountInfoService returns the first of these
 * from Result.DepositBeans. MockAccountInfoService builds one with only DepositTitle and
 * DepositNumber set, leaving the amounts at zero, the strings null and the dates at
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Caldato.Client.Cartable.App.App.Services.AccountInfo.Dto;

public class DepositBean
    {
        /// <summary>
        /// Amount properties are decimal, so numeric JSON values keep their exact decimal digits
        /// rather than binary floating-point approximations.
        /// </summary>
        [JsonPropertyName("availableBalance")]
        [JsonProperty("availableBalance")]
        public decimal AvailableBalance { get; set; }
        /// <summary>
        /// Balance, AvailableBalance and BlockedAmount are taken as sent; nothing here derives one
        /// from another.
        /// </summary>
        [JsonPropertyName("balance")]
        [JsonProperty("balance")]
        public decimal Balance { get; set; }
        [JsonPropertyName("blockedAmount")]
        [JsonProperty("blockedAmount")]
        public decimal BlockedAmount { get; set; }
        [JsonPropertyName("branchCode")]
        [JsonProperty("branchCode")]
        public string BranchCode { get; set; }
        [JsonPropertyName("creditLoanRemainAmount")]
        [JsonProperty("creditLoanRemainAmount")]
        public decimal CreditLoanRemainAmount { get; set; }
        [JsonPropertyName("creditRemainAmount")]
        [JsonProperty("creditRemainAmount")]
        public decimal CreditRemainAmount { get; set; }
        [JsonPropertyName("currency")]
        [JsonProperty("currency")]
        public string Currency { get; set; }
        [JsonPropertyName("depositNumber")]
        [JsonProperty("depositNumber")]
        public string DepositNumber { get; set; }
        [JsonPropertyName("depositStatus")]
        [JsonProperty("depositStatus")]
        public string DepositStatus { get; set; }
        [JsonPropertyName("depositTitle")]
        [JsonProperty("depositTitle")]
        public string DepositTitle { get; set; }
        /// <summary>
        /// ExpireDate and InaugurationDate are non-nullable, so under System.Text.Json a JSON null
        /// fails deserialization and an absent value leaves DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("expireDate")]
        [JsonProperty("expireDate")]
        public DateTime ExpireDate { get; set; }
        [JsonPropertyName("extraAvailableBalance")]
        [JsonProperty("extraAvailableBalance")]
        public decimal ExtraAvailableBalance { get; set; }
        [JsonPropertyName("group")]
        [JsonProperty("group")]
        public string Group { get; set; }
        [JsonPropertyName("ibanNumber")]
        [JsonProperty("ibanNumber")]
        public string IbanNumber { get; set; }
        [JsonPropertyName("inaugurationDate")]
        [JsonProperty("inaugurationDate")]
        public DateTime InaugurationDate { get; set; }
        [JsonPropertyName("maximumBalance")]
        [JsonProperty("maximumBalance")]
        public decimal MaximumBalance { get; set; }
        [JsonPropertyName("minAmountForInterestInclusion")]
        [JsonProperty("minAmountForInterestInclusion")]
        public decimal MinAmountForInterestInclusion { get; set; }
        [JsonPropertyName("minimumBalance")]
        [JsonProperty("minimumBalance")]
        public decimal MinimumBalance { get; set; }
        [JsonPropertyName("owner")]
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonPropertyName("personality")]
        [JsonProperty("personality")]
        public string Personality { get; set; }
        [JsonPropertyName("signature")]
        [JsonProperty("signature")]
        public string Signature { get; set; }
        [JsonPropertyName("supportDepositStatus")]
        [JsonProperty("supportDepositStatus")]
        public string SupportDepositStatus { get; set; }
        [JsonPropertyName("withdrawalOption")]
        [JsonProperty("withdrawalOption")]
        public string WithdrawalOption { get; set; }
    }
