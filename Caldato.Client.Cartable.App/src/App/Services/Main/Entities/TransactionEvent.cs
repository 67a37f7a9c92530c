/*
 * Carries the same event fields as OrderEvent, plus OrderId, which links each event to an order as
 * well as to its ReferenceId.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class TransactionEvent
{
    public string Id { get; set; }

    public string ReferenceId { get; set; }

    public string EventMessage { get; set; }

    public string EventType { get; set; }

    public string Handler { get; set; }

    public string EventData { get; set; }

    public long? EventTime { get; set; }

    public string Appendix { get; set; }

    public string OrderId { get; set; }
}
