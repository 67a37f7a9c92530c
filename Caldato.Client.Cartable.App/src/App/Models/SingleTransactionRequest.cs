/*
 * Body of one transfer inside a bulk request. SingleTransactionRequestValidator checks it, and
 * AutoMapper maps it to SingleTransaction so its payment type can be decided.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Caldato.Client.Cartable.App.App.Models
{
    public class SingleTransactionRequest
    {
        [JsonProperty("paymentNumber")]
        [JsonPropertyName("paymentNumber")]
        public string PaymentNumber { get; set; }

        /// <summary>
        /// Id is private, so outside code can't set it directly and reads it only through
        /// RequestId.
        /// </summary>
        private string Id { get; set; }
        public string RequestId => Id;

        public string TrackingId { get; set; }

        public string DestinationIban { get; set; }

        public string DestinationAccountOwner { get; set; }

        public string Description { get; set; }

        public decimal Amount { get; set; }

        public string ReasonCode { get; set; }
    }
}
