/*
 * Holds a deposit's IBAN, its number and its title.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Dto;

public class DepositSummaryDto
{
    public string Iban { get; set; }
    public string DepositNumber { get; set; }

    public string DepositTitle { get; set; }
}
