/*
 * String constants for the three payment types that TransactionExtensions assigns to a transfer.
 */
namespace Caldato.Client.Cartable.App.App.Models;

public class PaymentTypes
{
    public const string Ach = "ach";
    public const string NormalTransfer = "normalTransfer";
    public const string Rtgs = "rtgs";
}
