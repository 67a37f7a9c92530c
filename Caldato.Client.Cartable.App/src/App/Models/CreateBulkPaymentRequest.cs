/*
 * Input for creating a bulk payment. Each instance gets its own Guid when it is built, whichever
 * constructor runs, and exposes it read-only as RequestId.
 */
using Api.Infrastructure.Extensions;
using System.Numerics;

namespace Caldato.Client.Cartable.App.App.Models;

public class CreateBulkPaymentRequest
{
    private readonly Guid _id;

    public CreateBulkPaymentRequest(string trackingId, string name, string description, string sourceIban, decimal amount, int numberOfTransactions)
    {
        _id = Guid.NewGuid();
        // When trackingId.HasValue() is false, TrackingId falls back to the text of the generated
        // Guid, so it matches RequestId; the parameterless constructor leaves TrackingId null
        // instead.
        TrackingId = trackingId.HasValue() ? trackingId : _id.ToString();
        Name = name;
        Description = description;
        SourceIban = sourceIban;
        Amount = amount;
        NumberOfTransactions = numberOfTransactions;
    }

    public CreateBulkPaymentRequest()
    {
        _id = Guid.NewGuid();
    }

    public Guid RequestId => _id;

    public string TrackingId { get; set; }

    public string Name { get; set; }
    public string Description { get; set; }
    public string SourceIban { get; set; }

    public decimal Amount { get; set; }
    public int NumberOfTransactions { get; set; }
    public DateTime? RunOn { get; set; }

}
