/*
 * Defines the event codes used by reports. They serialize to JSON by member name instead of by
 * number.
 */
using App.Notification;
using Newtonsoft.Json;
using Persian.Plus;
using Caldato.Client.Cartable.App.App.Models;
using Caldato.Client.Cartable.App.App.Services.Identity.Entities;

namespace Caldato.Client.Cartable.App.App.Services.Reports
{
    /// <summary>
    /// StringEnumConverter reads and writes names, so renaming a member changes the JSON even when
    /// its number stays the same.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum EventType
    {
        UNKNOWN = -1,
        ORDER_CREATED = 0,
        ORDER_BULKING = 1,
        ORDER_BULKED = 2,
        ORDER_CONFIRM_REQUESTED = 3,
        ORDER_VALIDATION_FAILED = 4,
        ORDER_VALIDATION_PASSED = 5,
        /// <summary>
        /// This code exists only in this enum. The Models EventType has no member with value 6.
        /// </summary>
        ORDER_BULKING_FAILED = 6,
        ORDER_CONFIRMATION_FAILED = 9,
        ORDER_CONFIRMED = 10,
        CARTABLE_CREATION_FAILED = 11,
        CARTABLE_CREATED = 12,
        CARTABLE_ASSIGNED = 13,
        CARTABLE_ASSIGNMENT_FAILED = 14,
        CARTABLE_PARTIALLY_APPROVED = 15,
        CARTABLE_APPROVED = 16,
        CARTABLE_CANCELLED = 17,
        CARTABLE_DENIED = 18,
        CARTABLE_UNSUCCESSFUL = 19,
        CARTABLE_EXPIRED = 20,
        CARTABLE_IN_PROGRESS = 21,
        CARTABLE_EXECUTED_SUCCESSFULLY = 22,
        CARTABLE_DONE = 23,
        CARTABLE_EXECUTION_ORDERED = 24,
        ORDER_EVENT_PERSISTED = 25,
        ORDER_EVENT_NOT_PERSISTED = 26,
        /// <summary>
        /// Values 30 and 31 each have two names here, so converting either number back to a name
        /// may produce either one.
        /// </summary>
        TRANSACTION_RECEIVED = 30,
        TRANSACTION_READY_TO_PROCESS = 31,
        /// <summary>
        /// Names the receipt uses for the first two in-progress states (30 and 31), the same codes
        /// the in-progress transaction list shows.
        /// </summary>
        TRANSACTION_CREATED = TRANSACTION_RECEIVED,
        TRANSACTION_ACTIVATED = TRANSACTION_READY_TO_PROCESS,
        TRANSACTION_TRANSFERRED = 32,
        TRANSACTION_FAILED = 33,
        TRANSACTION_SUSPENDED = 34,
        TRANSACTION_SETTLED = 35,
        TRANSACTION_SETTLEMENT_FAILED = 36,
        TRANSACTION_REVERSED = 37,
        TRANSACTION_REJECTED = 38,
        TRANSACTION_FAILED_TO_QUEUED = 39,
        TRANSACTION_REVERSE_FAILED = 40,
        /// <summary>
        /// This enum goes straight from 46 to 50 and has no scheduling codes 47 to 49. A report
        /// that receives one of those numbers has no member name for it.
        /// </summary>
        ORDER_ACCOUNT_DEBITED_SUCCESSFULLY = 45,
        ORDER_ACCOUNT_DEBITED_FAILED = 46,
        ORDER_PROCESSING_STARTED = 50,
        ORDER_PROCESSING_STOPPED = 51,
        ORDER_PROCESSING_RESUMED = 52,
        ORDER_ENQUEUEING_MISSED = 53,
        ORDER_PROCESSING_TERMINATED = 55,
        ORDER_DELETED = 100,
        EVENT_DONE = 101,
    }
}
