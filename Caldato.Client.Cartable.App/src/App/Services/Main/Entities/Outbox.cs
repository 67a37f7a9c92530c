/*
 * Plain data holder for one outgoing transfer row, linked to an order by OrderId and TrackingId,
 * with processing outcome, reason and processor details.
 */
using System;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class Outbox
{
    public string Id { get; set; }

    public string OrderId { get; set; }

    public string TrackingId { get; set; }

    public string SourceIban { get; set; }

    public string DestinationIban { get; set; }

    public string DestinationAccountOwner { get; set; }

    /// <summary>
    /// Unlike Order.Amount, this Amount is non-nullable, so an unset value reads as 0.
    /// </summary>
    public decimal Amount { get; set; }

    public string Description { get; set; }

    public int Status { get; set; }

    public long Timestamp { get; set; }

    /// <summary>
    /// Nullable, so it has three states: null while unset, then true or false.
    /// </summary>
    public bool? IsSucceed { get; set; }

    public DateTime? LastUpdate { get; set; }

    public string Message { get; set; }

    public string ReferenceNumber { get; set; }

    public string Processor { get; set; }

    public string PaymentNumber { get; set; }

    public string ReasonCode { get; set; }

    public string ReasonDescription { get; set; }

    public string PaymentType { get; set; }

    public string ProcessorVersion { get; set; }

    public string ClientId { get; set; }

    public long? Wage { get; set; }
}
