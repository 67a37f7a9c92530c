/*
 * Result of creating a bulk payment: its id, tracking id, registration date and location.
 */
namespace Caldato.Client.Cartable.App.App.Models;

//ReSharper disable once UnusedType.Global
public class CreateBulkPaymentResponse
{
    public Guid Id { get; set; }
    public string TrackingId { get; set; }
    public string RegistrationDate { get; set; }
    public string Location { get; set; }
}
