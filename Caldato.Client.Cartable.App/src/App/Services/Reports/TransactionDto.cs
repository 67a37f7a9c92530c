/*
 * Flat report row for one transaction. It repeats fields found on Outbox and adds display fields
 * such as ClientName, Status text, PersianDate and Reason.
 */
using System;

namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    public class TransactionDto
    {
        public string Id { get; set; }

        public string OrderId { get; set; }

        public decimal Amount { get; set; }

        public string Description { get; set; }

        public string DestinationIban { get; set; }

        /// <summary>
        /// This IsSucceed is an int, whereas Outbox.IsSucceed is a bool?, so filling it from an
        /// Outbox needs an explicit conversion.
        /// </summary>
        public int IsSucceed { get; set; }

        public string SourceIban { get; set; }

        public string Processor { get; set; }

        /// <summary>
        /// DateTime is non-nullable and defaults to DateTime.MinValue, while LastUpdate stays null
        /// when unset.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Numeric StatusCode is kept alongside the string Status.
        /// </summary>
        public int StatusCode { get; set; }

        public string Status { get; set; }

        public string ReferenceNumber { get; set; }

        public string Message { get; set; }

        public string ReasonCode { get; set; }

        public string ReasonDescription { get; set; }

        public string PaymentNumber { get; set; }

        public string Reason { get; set; }

        public string DestinationAccountOwner { get; set; }

        public string ClientId { get; set; }

        public string ClientName { get; set; }

        public string PersianDate { get; set; }

        public string TrackingId { get; set; }

        public DateTime? LastUpdate { get; set; }

    }
}
