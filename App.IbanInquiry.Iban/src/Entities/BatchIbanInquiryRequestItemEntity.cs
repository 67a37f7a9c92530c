/*
 * One row per IBAN in a batch, tied to its header only through a plain Guid rather than a
 * navigation property. AddBatch copies the request fields and sets the status to REGISTERED; the
 * account fields are not set there, so they start out null.
 */
using SequentialGuid;
using System;
using System.ComponentModel.DataAnnotations;

namespace App.IbanInquiry.Iban.Entities
{
    [Microsoft.EntityFrameworkCore.Index(nameof(BatchId), Name = "UX_BatchId")]
    public class BatchIbanInquiryRequestItemEntity
    {
        [Key]
        public Guid Id { get; set; } = SequentialGuidGenerator.Instance.NewGuid();
        /// <summary>
        /// Holds the header's Id; the index named UX_BatchId here is non-unique because many items
        /// share one batch.
        /// </summary>
        public Guid BatchId { get; set; }
        [MaxLength(50)]
        public string? JobId { get; set; } = null;

        /// <summary>
        /// At most 36 characters are stored, so a longer destination IBAN would fail on save.
        /// </summary>
        [MaxLength(36), Required]
        public string Iban { get; set; }

        [MaxLength(30), Required]
        public string Status { get; set; }

        public string? Description { get; set; } = null;

        public string? PaymentNumber { get; set; } = null;
        public string? ReasonCode { get; set; } = null;
        public string? TrackingId { get; set; } = null;

        /// <summary>
        /// definition date and time of inquiry
        /// </summary>
        public DateTime CreationDateTime { get; set; }
        /// <summary>
        /// date and time inquiry completed and response was returned.
        /// </summary>
        public DateTime? CompletionDateTime { get; set; } = null;

        [MaxLength(200)]
        public string? AccountOwner { get; set; }
        [MaxLength(150)]
        public string? AccountStatus { get; set; }
        [MaxLength(100)]
        public string? AccountComment { get; set; }

        [MaxLength(20)]
        public string? AccountNumber { get; set; }

        [MaxLength(30)]

        public string? BankName { get; set; }
        /// <summary>
        /// Null until an inquiry result sets it, so it is distinct from an inactive account
        /// (false).
        /// </summary>
        public bool? IsAccountActive { get; set; } = null;

        /// <summary>
        /// Copied from the request; null when no amount was given.
        /// </summary>
        public long? Amount { get; set; } = null;
    }
}
