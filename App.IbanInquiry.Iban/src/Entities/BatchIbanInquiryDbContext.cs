/*
 * EF Core context over the batch header and item tables; its provider, naming convention and
 * migration settings come from AddIbanInquiryService.
 */
using Microsoft.EntityFrameworkCore;

namespace App.IbanInquiry.Iban.Entities
{
    public class BatchIbanInquiryDbContext : DbContext
    {
        public BatchIbanInquiryDbContext(DbContextOptions<BatchIbanInquiryDbContext> options) : base(options)
        {

        }

        public DbSet<BatchIbanInquiryRequestItemEntity> BatchIbanInquiryRequestItems { get; set; }
        public DbSet<BatchIbanInquiryRequestEntity> BatchIbanInquiryRequests { get; set; }
    }


}
