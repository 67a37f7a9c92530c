/*
 * Holds one order row: client, source and destination IBANs, the number of transactions, amount,
 * status, wage breakdown and run details. StatusId is the only non-nullable number, and Amount is
 * a decimal while the wage fields are whole numbers. Timestamp and PersianDate are kept side by
 * side as separate fields. AssignedUsers is held as a single string.
 */
using System;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities;

public class VwOrder
{
    public string Id { get; set; }

    public string TrackingId { get; set; }

    public string ClientId { get; set; }

    public string ClientName { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string SourceIban { get; set; }

    public string DestinationIban { get; set; }

    public int? NumberOfTransactions { get; set; }

    public decimal? Amount { get; set; }

    public DateTime? RegistrationTime { get; set; }

    public int? KartableId { get; set; }

    public string AssignedUsers { get; set; }

    public string ExecutionResult { get; set; }

    public int StatusId { get; set; }

    public string Status { get; set; }

    public DateTime? Timestamp { get; set; }

    public string PersianDate { get; set; }

    public long? Wage { get; set; }

    public long? TariffWage { get; set; }

    public int? RtgsWage { get; set; }

    public int? AchWage { get; set; }

    public int? NormalWage { get; set; }

    public string ReferenceNumber { get; set; }

    public string Device { get; set; }

    public DateTime? RunOn { get; set; }

    public string RunType { get; set; }
}
