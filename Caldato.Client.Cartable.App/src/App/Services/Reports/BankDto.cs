namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    /// <summary>
    /// One entry of banks.json: the two-digit bank code an IBAN carries at characters 5-6, and the
    /// bank's name.
    /// </summary>
    public class BankDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
