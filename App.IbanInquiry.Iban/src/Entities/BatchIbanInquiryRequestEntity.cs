/*
 * Batch header row, one per AddBatch call, holding status, counts and timing for the whole batch.
 */
using SequentialGuid;
using System;
using System.ComponentModel.DataAnnotations;

namespace App.IbanInquiry.Iban.Entities
{
    /// <summary>
    /// BatchJobId must be unique across headers, while the ClientId index backs per-client batch
    /// listing.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Index(nameof(BatchJobId), IsUnique = true, Name = "UX_BatchId")]
    [Microsoft.EntityFrameworkCore.Index(nameof(ClientId), Name = "UX_ClientId")]
    public class BatchIbanInquiryRequestEntity
    {
        /// <summary>
        /// The Id is generated when the object is constructed, not by the database, so it is known
        /// before saving and items can reference it.
        /// </summary>
        public Guid Id { get; set; } = SequentialGuidGenerator.Instance.NewGuid();
        [MaxLength(50)]
        public string BatchJobId { get; set; }

        public bool IsCompleted { get; set; } = false;

        [MaxLength(30), Required]
        public string StatusCode { get; set; }
        [MaxLength(50), Required]
        public string StatusTitle { get; set; }

        [MaxLength(100)]
        public string? Description { get; set; } = null;
        public DateTime CreationDateTime { get; set; }
        public DateTime? CompletionDateTime { get; set; } = null;

        /// <summary>
        /// Set from the request count when the batch is added; ProcessedCount starts at zero and is
        /// never raised in this project.
        /// </summary>
        public int TotalCount { get; set; } = 0;

        public int ProcessedCount { get; set; } = 0;

        [Required, MaxLength(40)]
        public string ClientId { get; set; }
    }
}
