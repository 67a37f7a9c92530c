/*
 * Links an order and a status to a transaction count, TrxCount.
 */
namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class VwOrdersDetailsStat
{
    public string OrderId { get; set; }

    public int StatusId { get; set; }

    public long TrxCount { get; set; }

    public string Status { get; set; }
}
