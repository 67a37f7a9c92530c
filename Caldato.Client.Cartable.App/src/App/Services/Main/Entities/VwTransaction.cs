using System;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

/// <summary>
/// Holds one transaction of an order with its IBANs, destination owner, amount, status and
/// processing result. Amount is a non-nullable decimal, while IsSucceed is an int rather than a
/// bool. Reason code and description, processor and reference number are plain strings. Timestamp,
/// LastUpdate and Wage may be null.
/// </summary>
public class VwTransaction
{
    public string Id { get; set; }

    public string OrderId { get; set; }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string TrackingId { get; set; }

    public string SourceIban { get; set; }

    public string DestinationIban { get; set; }

    public string DestinationAccountOwner { get; set; }

    public decimal Amount { get; set; }

    public string Description { get; set; }

    public int StatusCode { get; set; }

    public string Status { get; set; }

    public DateTime? Timestamp { get; set; }

    public string PersianDate { get; set; }

    public int IsSucceed { get; set; }

    public string Message { get; set; }

    public string ReferenceNumber { get; set; }

    public string Processor { get; set; }

    public string ReasonCode { get; set; }

    public string ReasonDescription { get; set; }

    public string PaymentNumber { get; set; }

    public DateTime? LastUpdate { get; set; }

    public long? Wage { get; set; }
}
