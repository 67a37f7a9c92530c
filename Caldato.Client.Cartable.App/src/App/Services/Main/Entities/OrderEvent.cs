/*
 * Plain data holder for one event, tied to a record by ReferenceId, with a message, type, handler,
 * data, optional time and appendix.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class OrderEvent
{
    public string Id { get; set; }

    public string ReferenceId { get; set; }

    public string EventMessage { get; set; }

    public string EventType { get; set; }

    public string Handler { get; set; }

    public string EventData { get; set; }

    public long? EventTime { get; set; }

    public string Appendix { get; set; }
}
