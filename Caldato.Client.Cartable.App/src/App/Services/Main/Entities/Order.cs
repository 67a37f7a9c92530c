/*
 * Plain data holder for an order: identifiers, source and destination IBANs, amount, transaction
 * counts, status and several wage fields. It has no behaviour of its own, and almost every numeric
 * member is nullable so that an unset value stays null rather than 0.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;

namespace Caldato.Client.Cartable.App.App.Services.Main.Entities
{
    public class Order
    {
        public string Id { get; set; }

        public string TrackingId { get; set; }

        public string ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string SourceIban { get; set; }

        public string DestinationIban { get; set; }

        public decimal? Amount { get; set; }

        public int? NumberOfTransactions { get; set; }

        public long? RegistrationTime { get; set; }

        public int? KartableId { get; set; }

        public string AssignedUsers { get; set; }

        public string ExecutionResult { get; set; }

        /// <summary>
        /// StatusId and Timestamp are the only non-nullable numeric members, so they read as 0 when
        /// never assigned.
        /// </summary>
        public int StatusId { get; set; }

        public long Timestamp { get; set; }

        /// <summary>
        /// Wage and TariffWage are long?, while RtgsWage, AchWage and NormalWage are int?, so
        /// copying a long into those needs an explicit narrowing cast.
        /// </summary>
        public long? Wage { get; set; }

        public string ReferenceNumber { get; set; }

        public int? RtgsWage { get; set; }

        public int? AchWage { get; set; }

        public int? NormalWage { get; set; }

        public int? RtgsTrxCount { get; set; }

        public int? AchTrxCount { get; set; }

        public int? NormalTrxCount { get; set; }

        public string Device { get; set; }

        public long? TariffWage { get; set; }
    }
}
