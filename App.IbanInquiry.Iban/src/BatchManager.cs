/*
 * Stores a batch of IBAN inquiry requests as one header row plus one item row per request, and
 * hands back unexecuted queries over those rows. AddBatch builds the header, links every item to
 * it through the header's Id, and writes everything with a single save. It returns that Id as a
 * string, which callers can turn back into a Guid for GetBatchItemsAsQuery. The query methods only
 * build IQueryable objects over the injected context, so filtering, paging and execution happen in
 * the caller while that context is still alive.
 */
using App.IbanInquiry.Iban.Dto;
using App.IbanInquiry.Iban.Entities;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace App.IbanInquiry.Iban
{
    public class BatchManager
    {
        readonly BatchIbanInquiryDbContext _batchIbanInquiryDbContext;
        readonly ILogger<BatchManager> _logger;

        public BatchManager(BatchIbanInquiryDbContext batchIbanInquiryDbContext, ILogger<BatchManager> logger)
        {
            this._batchIbanInquiryDbContext = batchIbanInquiryDbContext;
            this._logger = logger;
        }

        public async Task<string> AddBatch(string clientId, string description, IbansInquiryRequestDto ibans)
        {
            // TotalCount is taken from the request count, so three requests give a header with
            // TotalCount 3 and three item rows in the loop below.
            BatchIbanInquiryRequestEntity batch = new()
            {
                Description = description,
                ClientId = clientId,
                TotalCount = ibans.Count,
                StatusCode = "REGISTERED", StatusTitle = "ثبت شده", CreationDateTime = DateTime.Now
            };

            _batchIbanInquiryDbContext.BatchIbanInquiryRequests.Add(batch);

            foreach (var request in ibans)
            {
                // batch.Id already holds a generated Guid from the entity initializer, so items
                // can carry it as BatchId before anything is saved.
                BatchIbanInquiryRequestItemEntity item = new()
                {
                    Description = request.Description, 
                    Iban = request.DestinationIban, 
                    BatchId = batch.Id, 
                    PaymentNumber = request.PaymentNumber, 
                    ReasonCode = request.ReasonCode,
                    Amount = request.Amount, 
                    TrackingId = request.TrackingId, 
                    Status = "REGISTERED",
                    CreationDateTime = DateTime.Now 
                };
                _batchIbanInquiryDbContext.BatchIbanInquiryRequestItems.Add(item);
            }
            // Header and items are written together by this one call; if it throws, the returned
            // Id is never produced.
            await _batchIbanInquiryDbContext.SaveChangesAsync();
            return batch.Id.ToString();
        }

        public async Task<IQueryable<BatchIbanInquiryRequestEntity>> GetClientBatchesAsQuery(string clientId)
        {
            // The query runs only when enumerated, so the scoped context must still be alive then.
            return _batchIbanInquiryDbContext.BatchIbanInquiryRequests.Where(x => x.ClientId == clientId);
        }

        public async Task<IQueryable<BatchIbanInquiryRequestEntity>> GetBatchesAsQuery()
        {
            return _batchIbanInquiryDbContext.BatchIbanInquiryRequests;
        }
        public async Task<IQueryable<BatchIbanInquiryRequestItemEntity>> GetBatchItemsAsQuery(Guid batchId)
        {
            return _batchIbanInquiryDbContext.BatchIbanInquiryRequestItems.Where(x => x.BatchId == batchId);
        }


    }
}
