/*
 * Holds one payment order's number, description, whole-number amount, account owner and IBAN.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

public class PaymentOrderDto
{
    public string PaymentNumber { get; set; }
    public string Description { get; set; }
    public long Amount { get; set; }
    public string AccountOwner { get; set; }
    public string IbanNumber { get; set; }
}
