/*
 * Holds one transaction as mapped from a request and carried as an event payload.
 * TransactionExtensions reads its destination IBAN, amount, payment type and processor version to
 * decide its payment type, pick its provider and compute its wage.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Caldato.Client.Cartable.App.App.Models;

public class SingleTransaction : IEventPayload
{
    public string OrderId { get; set; }

    public string ClientId { get; set; }

    public string PaymentNumber;

    public string TrackingId { get; set; }

    /// <summary>
    /// With Newtonsoft this is serialized and read under the name Status, while code uses StatusId.
    /// </summary>
    [JsonProperty("Status")] public int StatusId { get; set; }

    public string SourceIban { get; set; }
    public string DestinationIban { get; set; }

    public string DestinationAccountOwner { get; set; }

    public string Description { get; set; }

    public decimal Amount { get; set; }

    public string ReasonCode { get; set; }

    public string PaymentType { get; set; }
    

    public string Processor { get; set; }
    public string ProcessorApiVersion { get; set; }

    public long Wage { get; set; }

    public string Id { get; set; }

    public DateTime? ScheduledDate { get; set; }
}
