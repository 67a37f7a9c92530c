using System;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

/// <summary>
/// Holds the totals for one order: the transaction count, amount, and wages split into Rtgs, Ach
/// and Normal, with matching transaction counts. Only Amount and RegistrationTime may be null.
/// PersianDateYear is kept as a string.
/// </summary>
public class VwOrdersStat
{
    public string Id { get; set; }

    public string Name { get; set; }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public int StatusId { get; set; }

    public string Status { get; set; }

    public string Description { get; set; }

    public string SourceIban { get; set; }

    public int NumberOfTransactions { get; set; }

    public decimal? Amount { get; set; }

    public long Wage { get; set; }

    public int RtgsWage { get; set; }

    public int AchWage { get; set; }

    public int NormalWage { get; set; }

    public int RtgsTrxCount { get; set; }

    public int AchTrxCount { get; set; }

    public int NormalTrxCount { get; set; }

    public DateTime? RegistrationTime { get; set; }

    public string PersianDateYear { get; set; }
}
